/*
 * Hands out chart colors by cycling through a fixed palette. The palette is built once in the
 * static constructor and shared by all instances, while each instance keeps its own position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Elvadex.Gui.Charting
{
    public class Colors
    {
        public static readonly List<Color> list;
        /// <summary>
        /// Index of the next palette entry to return; starts at zero for each new instance.
        /// </summary>
        int index;

        static Colors()
        {
            list = new List<Color>();

            list.Add(Color.Blue);
            list.Add(Color.ForestGreen);
            list.Add(Color.BlueViolet);
            list.Add(Color.DarkOrange);
            list.Add(Color.Brown);

            list.Add(Color.BurlyWood);
            list.Add(Color.CadetBlue);
            list.Add(Color.Coral);
            list.Add(Color.Crimson);
            list.Add(Color.DarkGreen);

            list.Add(Color.CornflowerBlue);
            list.Add(Color.DarkSlateBlue);
            list.Add(Color.DeepPink);
            list.Add(Color.GreenYellow);
            list.Add(Color.Chartreuse);

            list.Add(Color.Yellow);
            list.Add(Color.AliceBlue);
            list.Add(Color.Aqua);
            list.Add(Color.Aquamarine);
            list.Add(Color.Bisque);

            list.Add(Color.Cyan);
            list.Add(Color.DarkBlue);
        }

        /// <summary>
        /// Wraps to the start after the last entry: with 22 colors, the 23rd call returns Blue
        /// again.
        /// </summary>
        public Color GetNextColor()
        {
            // Using >= also resets the index if entries were removed from the public list.
            if (index >= list.Count)
                index = 0;
            return list[index++];
        }
    }
}
