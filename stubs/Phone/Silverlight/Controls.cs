// Stand-in for Silverlight's System.Windows.Controls and System.Windows.Shapes: the elements the views use. They
// keep their properties and raise their events; the host taps, selects and sets them.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get { return Get(true); } set { Set(value); } }
    }

    /// <summary>
    /// Children added here take their parent, so that they inherit its DataContext.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;

        public UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Any element is re-parented without complaint, where Silverlight refuses one that is
        /// already another element's child.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            var element = item as FrameworkElement;
            if (element != null)
                element.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get { return Get<Brush>(); } set { Set(value); } }
    }

    /// <summary>
    /// No row or column definitions exist, so this Grid is a plain panel and row or column settings
    /// on its children have nothing to act on.
    /// </summary>
    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get { return Get<Orientation>(); } set { Set(value); } }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content
        {
            get { return Get<object>(); }
            set
            {
                var old = Content;
                if (value is FrameworkElement)
                    ((FrameworkElement)value).Parent = this;
                Set(value);
                OnContentChanged(old, value);
            }
        }

        public DataTemplate ContentTemplate { get { return Get<DataTemplate>(); } set { Set(value); } }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content
        {
            get { return Get<UIElement>(); }
            set
            {
                if (value is FrameworkElement)
                    ((FrameworkElement)value).Parent = this;
                Set(value);
            }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        public ICommand Command { get { return Get<ICommand>(); } set { Set(value); } }
        public object CommandParameter { get { return Get<object>(); } set { Set(value); } }

        /// <summary>
        /// A tap: Click, then the command where it can run.
        /// </summary>
        internal void RaiseClick()
        {
            // IsEnabled is not checked, so a disabled button still raises Click and runs its
            // command here, which a disabled Silverlight button does not.
            if (Click != null)
                Click(this, new RoutedEventArgs());
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get { return Get<string>(""); } set { Set(value); } }
        public TextWrapping TextWrapping { get { return Get<TextWrapping>(); } set { Set(value); } }
    }

    public class TextBox : Control
    {
        public string Text { get { return Get<string>(""); } set { Set(value); } }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get { return Get<ImageSource>(); } set { Set(value); } }
    }

    public class ProgressBar : Control
    {
        public double Value { get { return Get<double>(); } set { Set(value); } }
        public double Maximum { get { return Get(100.0); } set { Set(value); } }
        public bool IsIndeterminate { get { return Get<bool>(); } set { Set(value); } }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new List<object>();
        }

        public IList Items { get; private set; }
        public IEnumerable ItemsSource { get { return Get<IEnumerable>(); } set { Set(value); } }
        public DataTemplate ItemTemplate { get { return Get<DataTemplate>(); } set { Set(value); } }

        internal List<object> CurrentItems
        {
            // ItemsSource simply wins once set and Items is then ignored, where Silverlight
            // refuses an ItemsSource while Items has entries.
            get { return (ItemsSource ?? Items).Cast<object>().ToList(); }
        }

        /// <summary>
        /// Each item as the template shows it, the item its DataContext.
        /// </summary>
        internal IEnumerable<object> ItemViews()
        {
            foreach (var item in CurrentItems)
            {
                if (item is UIElement)
                {
                    yield return item;
                    continue;
                }
                if (ItemTemplate == null)
                {
                    yield return new TextBlock { Text = item.ToString(), Parent = this };
                    continue;
                }
                var view = ItemTemplate.LoadContent() as FrameworkElement;
                view.Parent = this;
                view.DataContext = item;
                yield return view;
            }
        }
    }

    /// <summary>
    /// The selection is one item, reached by index or by item; a two-way binding on either keeps its source.
    /// </summary>
    public class Selector : ItemsControl
    {
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return IsBound("SelectedIndex") ? Get(-1) : CurrentItems.IndexOf(SelectedItem); }
            set
            {
                var old = SelectedItem;
                var items = CurrentItems;
                var item = value >= 0 && value < items.Count ? items[value] : null;
                if (IsBound("SelectedIndex"))
                    Set(value);
                SetNamed("SelectedItem", item);
                if (!Equals(old, item) && SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item }));
            }
        }

        public object SelectedItem
        {
            get
            {
                if (!IsBound("SelectedItem") && IsBound("SelectedIndex"))
                {
                    var items = CurrentItems;
                    var index = SelectedIndex;
                    return index >= 0 && index < items.Count ? items[index] : null;
                }
                return Get<object>();
            }
            set { SelectedIndex = CurrentItems.IndexOf(value); }
        }
    }

    public class ListBox : Selector
    {
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get { return Get<Brush>(); } set { Set(value); } }
        public Brush Stroke { get { return Get<Brush>(); } set { Set(value); } }
    }

    public class Rectangle : Shape
    {
    }
}
