// Stand-in for the layout model of Xceed AvalonDock (namespace Xceed.Wpf.AvalonDock.Layout): root, panels, panes and
// their contents, as the parts declare them in XAML. A pane keeps its selected content and reports changes through
// PropertyChanged ("SelectedContentIndex", "SelectedContent"); its view is a TabControl with one tab per content.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutElement : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Width in a horizontal panel, height in a vertical one; a star size when not given.
        /// </summary>
        public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);

        public GridLength DockHeight { get; set; } = new GridLength(1, GridUnitType.Star);

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal virtual UIElement CreateView()
        {
            return null;
        }
    }

    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement
    {
        public LayoutPanel RootPanel { get; set; }
    }

    [ContentProperty("Children")]
    public class LayoutPanel : LayoutElement
    {
        public Orientation Orientation { get; set; }

        public ObservableCollection<LayoutElement> Children { get; } = new ObservableCollection<LayoutElement>();

        /// <summary>
        /// The grid is built once from the children present at that moment and has no splitters, so
        /// panes cannot be resized by dragging and later changes to Children never show, unlike
        /// AvalonDock, whose panel control follows the layout and puts resizers between its
        /// children.
        /// </summary>
        internal override UIElement CreateView()
        {
            Grid grid = new Grid();
            foreach (LayoutElement child in Children)
            {
                UIElement view = child.CreateView();
                if (Orientation == Orientation.Horizontal)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = child.DockWidth });
                    Grid.SetColumn(view, grid.ColumnDefinitions.Count - 1);
                }
                else
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = child.DockHeight });
                    Grid.SetRow(view, grid.RowDefinitions.Count - 1);
                }
                grid.Children.Add(view);
            }
            return grid;
        }
    }

    [ContentProperty("Content")]
    public abstract class LayoutContent : LayoutElement
    {
        private string title;
        private object content;
        private TabItem tab;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                if (tab != null)
                    tab.Header = value;
                RaisePropertyChanged("Title");
            }
        }

        public string ContentId { get; set; }

        public bool CanClose { get; set; } = true;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                if (tab != null)
                    tab.Content = value;
                RaisePropertyChanged("Content");
            }
        }

        /// <summary>
        /// The one tab that shows this content, whichever pane holds it.
        /// </summary>
        internal TabItem Tab
        {
            get { return tab ?? (tab = new TabItem { Header = title, Content = content }); }
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }

    public class LayoutAnchorable : LayoutContent
    {
    }

    [ContentProperty("Children")]
    public abstract class LayoutPane : LayoutElement
    {
        private LayoutContent selected;
        private TabControl tabs;
        private bool fillingTabs;

        protected LayoutPane()
        {
            Children.CollectionChanged += OnChildrenChanged;
        }

        public ObservableCollection<LayoutContent> Children { get; } = new ObservableCollection<LayoutContent>();

        /// <summary>
        /// Count changes raise no PropertyChanged here, whereas AvalonDock's layout groups raise it
        /// for ChildrenCount.
        /// </summary>
        public int ChildrenCount
        {
            get { return Children.Count; }
        }

        public LayoutContent SelectedContent
        {
            get { return selected; }
        }

        public int SelectedContentIndex
        {
            get { return selected == null ? -1 : Children.IndexOf(selected); }
            set { Select(value >= 0 && value < Children.Count ? Children[value] : null); }
        }

        private void Select(LayoutContent content)
        {
            if (content == selected)
                return;

            selected = content;
            if (tabs != null && !fillingTabs)
                tabs.SelectedItem = content?.Tab;
            RaisePropertyChanged("SelectedContentIndex");
            RaisePropertyChanged("SelectedContent");
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (tabs != null)
                FillTabs();

            // As AvalonDock: a removed selection passes to the first content left.
            if (selected == null || !Children.Contains(selected))
                Select(Children.FirstOrDefault());
        }

        private void FillTabs()
        {
            fillingTabs = true;
            tabs.Items.Clear();
            foreach (LayoutContent content in Children)
                tabs.Items.Add(content.Tab);
            tabs.SelectedItem = selected?.Tab;
            fillingTabs = false;
        }

        internal override UIElement CreateView()
        {
            if (tabs != null)
            {
                fillingTabs = true;
                tabs.Items.Clear();
                fillingTabs = false;
            }

            tabs = new TabControl();
            FillTabs();
            tabs.SelectionChanged += (sender, e) =>
            {
                // Selection changes of controls inside the tabs bubble up to here as well.
                if (e.OriginalSource == tabs && !fillingTabs)
                    Select(Children.FirstOrDefault(content => content.Tab == tabs.SelectedItem));
            };
            return tabs;
        }
    }

    public class LayoutDocumentPane : LayoutPane
    {
    }

    public class LayoutAnchorablePane : LayoutPane
    {
    }
}
