/*
 * Hosts a vertical list of entry rows, one per EntryActionHandler, under a first panel child that
 * is never moved or removed. AddControl builds a row, subscribes to its editing and right-click
 * events, and raises EntryAdded. A right-click records the clicked row in contextMenu, and the
 * Delete, Up and Down menu handlers act on that row. The shared context menu is detached until an
 * ActionHandlerFactory is set, and Add creates its new entry through that factory.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Elvadex.Common;

namespace Elvadex.MeasurementModules.Gui.Settings
{
  /// <summary>
  /// Interaction logic for EntryOpenControl.xaml
  /// </summary> 
  public partial class EntryOpenControl : UserControl
	{
		#region Private Fields

		/// <summary>
		/// Context menu taken from ControlsGrid at construction, so it can be attached and detached
		/// later without being rebuilt.
		/// </summary>
		private readonly ContextMenu ContextMenuItem;
		private IEntryActionHandlerFactory handlerFactory;
		private object contextMenu;

		#endregion

		#region Constructors

		public EntryOpenControl()
	  {
      this.InitializeComponent();
      ContextMenuItem = (ContextMenu)ControlsGrid.ContextMenu;
      // Detaching the menu here keeps it hidden until ActionHandlerFactory is given a non-null
      // value.
      ControlsGrid.ContextMenu = null;
      this.AddResourceDictionary("GuiResources.xaml");
	  }

  	#endregion
  
  	#region Public Properties
	
	  public string Title 
    { 
      get=>TitleLabel.Text;
	    set
	    {
				// An empty title only collapses the label and leaves the previous Text in place.
				if (string.IsNullOrEmpty(value))
		    {
			    TitleLabel.Visibility = Visibility.Collapsed;
				  return;
			  }

		    TitleLabel.Visibility = Visibility.Visible;
		    TitleLabel.Text = value;
	    }
    }

    public SettingControlTitle TitleLabelControl => TitleLabel;
    public IEntryActionHandlerFactory ActionHandlerFactory
    {
	    get => handlerFactory;
	    set 
	    {
			handlerFactory = value;

		    if (value is null)
			    return;

		    ControlsGrid.ContextMenu = ContextMenuItem;
	    }
    }

    public bool ContextMenuEnabled
    {
	    get => ControlsGrid.ContextMenu != null;
	    set
	    {
		    // Enabling only reattaches the menu when a factory exists; otherwise the menu is
		    // always removed.
		    if (ActionHandlerFactory != null && value)
			    ControlsGrid.ContextMenu = ContextMenuItem;
		    else
			    ControlsGrid.ContextMenu = null;
      }
    }
		#endregion

	  #region Public Events

	  public event DataChangedHandler<EntryActionHandler> EntryEditingFinished;

	  public event DataChangedHandler<EntryActionHandler> EntryRemoved;

	  public event DataChangedHandler<EntryActionHandler> EntryMovedUp;

	  public event DataChangedHandler<EntryActionHandler> EntryMovedDown;

	  public event DataChangedHandler<EntryActionHandler> EntryAdded;

	  #endregion

	  #region Public Methods
		public void RemoveControls()
	  {
		  // Index 0 is kept, so only the entry rows added after it are cleared.
		  FileOpenControlsPanel.Children.RemoveRange(1, FileOpenControlsPanel.Children.Count - 1);
	  }

	  public void AddControl(EntryActionHandler action)
    {
      EntryOpenElement elem;

			elem = new EntryOpenElement(action);
			elem.EntryEditingFinished += this.EntrOEdEntryEditingFinished;
			elem.MouseRightButtonDown += this.EntryOpenElement_MouseRightButtonDown;

      elem.InputControl.Text = action.GetEntryName();
      this.FileOpenControlsPanel.Children.Add(elem);

      if (this.EntryAdded != null)
        this.EntryAdded(elem.EntryHandler);
    }

    #endregion

    #region Private MethodsPrivate 

    private void EntrOEdEntryEditingFinished(EntryActionHandler h)
    {
      if (this.EntryEditingFinished != null)
        this.EntryEditingFinished(h);
    }

    private void EntryOpenElement_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
	    // The menu lives in the resources, so its items get no fields.
	    ((MenuItem)LogicalTreeHelper.FindLogicalNode(ContextMenuItem, "AddMenuItem")).IsEnabled = ActionHandlerFactory != null;
      // The right-clicked row is remembered here because the menu item handlers have no other way
      // to find their target.
      this.contextMenu = sender;
    }

    private void AddMenuItem_Click(object sender, RoutedEventArgs e)
    {
	    if (ActionHandlerFactory!=null)
	      AddControl(ActionHandlerFactory.CreateHandler());
    }

    private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
    {
      EntryOpenElement elem = this.contextMenu as EntryOpenElement;

      // More than two children means at least two entry rows besides the fixed first child, so the
      // row itself can go.
      if (this.FileOpenControlsPanel.Children.Count > 2)
      {
        if (elem != null)
        {
          elem.EntryHandler.DeleteEntry();

          this.FileOpenControlsPanel.Children.Remove(elem);

          if (this.EntryRemoved != null)
            this.EntryRemoved(elem.EntryHandler);
        }
      }
      else if (elem != null && this.FileOpenControlsPanel.Children.Count == 2)
      {
        elem.EntryHandler.DeleteEntry();
        elem.InputControl.Text = null;

        if (this.EntryRemoved != null)
          this.EntryRemoved(elem.EntryHandler);
      }
    }

    private void UpMenuItem_Click(object sender, RoutedEventArgs e)
    {
      EntryOpenElement elem = this.contextMenu as EntryOpenElement;

      if (elem != null)
      {
        elem.EntryHandler.MoveEntryUp();
        int ix = this.FileOpenControlsPanel.Children.IndexOf(elem);
        if (ix > -1)
        {
          this.FileOpenControlsPanel.Children.Remove(elem);
          // The index is clamped to 1 so the row never moves above the fixed first child; for
          // example, a row at 1 is reinserted at 1, and one at 3 moves to 2. MoveEntryUp and
          // EntryMovedUp still run when the position does not change.
          this.FileOpenControlsPanel.Children.Insert(Math.Max(ix - 1, 1), elem);
        }

        if (this.EntryMovedUp != null)
          this.EntryMovedUp(elem.EntryHandler);
      }

    }

    private void DownMenuItem_Click(object sender, RoutedEventArgs e)
    {
      EntryOpenElement elem = this.contextMenu as EntryOpenElement;

      if (elem != null)
      {
        elem.EntryHandler.MoveEntryDown();
        int ix = this.FileOpenControlsPanel.Children.IndexOf(elem);
        if (ix > -1)
        {
          this.FileOpenControlsPanel.Children.Remove(elem);
          // Count has already dropped by one after Remove, so the clamp keeps the last row in
          // place. For example, with four children, a row at 3 is reinserted at min(4, 3) = 3.
          this.FileOpenControlsPanel.Children.Insert(Math.Min(ix + 1, this.FileOpenControlsPanel.Children.Count), elem);
        }

        if (this.EntryMovedDown != null)
          this.EntryMovedDown(elem.EntryHandler);
      }
    }

	  #endregion
	}
}
