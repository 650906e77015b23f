/*
 * Shows a one-row grid whose row reads "New measurement..." and turns an edit of that row into a
 * PositionNameEntered event. When a cell editor opens it is prefilled with the current date and
 * time, and a value assigned to the row's Name is raised as the event rather than stored.
 */
using Elvadex.Common;
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using Elvadex.MeasurementLogic;

namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
 public partial class NewMeasurementRowPanel : UserControl
 {
  #region private class Item {...}

  private class Item
  {
   #region fields

   private object FName;
   private readonly object FPanel;

   #endregion fields



   #region construction

   public Item(string name, NewMeasurementRowPanel panel)
   {
    FName  = name;
    FPanel = panel;
   }

   #endregion construction



   #region properties

   public string Name
   {
    get { return (string)FName; }
    // The setter stores nothing, so Name keeps returning the placeholder after each edit and the
    // row stays ready for reuse.
    set { ((NewMeasurementRowPanel)FPanel).OnPositionNameEntered(value); }
   }

   #endregion properties
  }

  #endregion private class Item {...}



  #region fields

  private readonly List<Item> FItems;
  private DataChangedHandler<string> FPositionNameEntered;

  #endregion fields



  #region construction

  public NewMeasurementRowPanel()
  {
   FItems = new List<Item>();

   FItems.Add(new Item("New measurement...", this));

   // Must come before DataGrid is used, since the named grid is created here.
   InitializeComponent();

   DataGrid.ItemsSource = FItems;
   DataGrid.Items.Refresh();

   DataGrid.FontSize = 11;
  }

  #endregion construction



  #region public events

  public event DataChangedHandler<string> PositionNameEntered
  {
   add    { FPositionNameEntered += value; }
   remove { FPositionNameEntered -= value; }
  }

  #endregion public events



  #region private methods

  private void OnPositionNameEntered(string name)
  {
   // Copying the delegate first means a handler removed between the check and the call cannot
   // leave a null to invoke.
   DataChangedHandler<string> handler = FPositionNameEntered;
   if (handler != null) handler(name);
  }

  #endregion private methods



  #region event handlers

  private void DataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
  {
   TextBox text = (TextBox)e.EditingElement;

   text.Text = DateTime.Now.ToString();         // For entering position name manually.
  }

  #endregion event handlers
 }
}
