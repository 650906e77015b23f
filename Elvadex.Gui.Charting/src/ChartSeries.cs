/*
 * Holds a named list of ChartSeriesItem values and the settings used to draw them, which start as
 * an unfilled line of width 1 with point shapes and point lines drawn.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Elvadex.Gui.Charting
{
   public class ChartSeries : List<ChartSeriesItem>
   {
      public ChartSeries(string name)
      {
         Name = name;
         LineWidth = 1;
         Fill = false;
         DrawPointShapes = true;
         DrawPointLines = true;
      }

      /// <summary>
      /// Copies only the settings, not the items of other, so the new series starts empty.
      /// </summary>
      public ChartSeries(ChartSeries other)
      {
         Name = other.Name;
         Color = other.Color;
         Fill = other.Fill;
         LineWidth = other.LineWidth;
         DrawPointShapes = other.DrawPointShapes;
         DrawPointLines = other.DrawPointLines;
      }

      public string Name { get; set; }
      public Color Color { get; set; }
      public bool Fill { get; set; }
      public float LineWidth { get; set; }
      public bool DrawPointShapes { get; set; }
      public bool DrawPointLines { get; set; }

      public void SortByX()
      {
         // Sorts in place using ChartSeriesItemXComparer, so item indexes held by callers may
         // change.
         this.Sort(new ChartSeriesItemXComparer ());
      }
   }
}
