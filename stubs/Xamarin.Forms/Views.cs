// Stand-in for Xamarin.Forms: the element tree, layouts, controls, cells and ListView (headless: no renderer, no layout pass).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Element : BindableObject
    {
        private Element _parent;

        public Element Parent
        {
            get => _parent;
            set
            {
                _parent = value;
                if (value != null)
                {
                    SetInheritedBindingContext(value.BindingContext);
                }
            }
        }

        // Names given by x:Name in the XAML whose root (or template content) this element is.
        internal IDictionary<string, object> NameScope { get; set; }

        internal virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        internal virtual ResourceDictionary LocalResources => null;

        public object FindByName(string name)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                if (element.NameScope != null)
                {
                    return element.NameScope.TryGetValue(name, out var found) ? found : null;
                }
            }
            return null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren.Where(c => c != null))
            {
                child.SetInheritedBindingContext(BindingContext);
            }
            base.OnBindingContextChanged();
        }

        internal void Adopt(Element child)
        {
            if (child != null)
            {
                child.Parent = this;
            }
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    // A list whose items become logical children of its owner.
    internal sealed class ElementCollection<T> : Collection<T> where T : Element
    {
        /// <summary>
        /// Only insertion and replacement set Parent, so a child removed from the list still has
        /// this owner as its Parent, whereas Xamarin's layouts clear the Parent of a removed child.
        /// </summary>
        private readonly Element _owner;

        public ElementCollection(Element owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _owner.Adopt(item);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            _owner.Adopt(item);
        }
    }

    public sealed class ResourceDictionary : Dictionary<string, object>
    {
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement));

        private ResourceDictionary _resources;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        /// <summary>
        /// Opacity, WidthRequest and HeightRequest are plain properties here, not bindable
        /// properties as in Xamarin, so SetBinding and GetValue cannot reach them.
        /// </summary>
        public double Opacity { get; set; } = 1;
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        internal override ResourceDictionary LocalResources => _resources;
    }

    public class View : VisualElement
    {
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
    }

    public abstract class Layout : View
    {
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout()
        {
            Children = new ElementCollection<T>(this);
        }

        public IList<T> Children { get; }

        internal override IEnumerable<Element> LogicalChildren => Children;
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;
    }

    public class Grid : Layout<View>
    {
        /// <summary>
        /// Xamarin's static helpers, such as Grid.SetRow and Grid.GetRow, have no counterpart in
        /// this stub; only these property fields exist.
        /// </summary>
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid));
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid));
        public static readonly BindableProperty RowSpanProperty = BindableProperty.Create("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Create("ColumnSpan", typeof(int), typeof(Grid), 1);

        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.Create("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout));
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.Create("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout));
    }

    public class RelativeLayout : Layout<View>
    {
        public static readonly BindableProperty WidthConstraintProperty = BindableProperty.Create("WidthConstraint", typeof(Constraint), typeof(RelativeLayout));
        public static readonly BindableProperty HeightConstraintProperty = BindableProperty.Create("HeightConstraint", typeof(Constraint), typeof(RelativeLayout));
    }

    [ContentProperty(nameof(Content))]
    public class Frame : View
    {
        private View _content;

        public View Content
        {
            get => _content;
            set => Adopt(_content = value);
        }

        internal override IEnumerable<Element> LogicalChildren => new[] { _content };
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }

        // Xamarin's older Font property: sets the attributes, and the size and family when given.
        public Font Font
        {
            get => new Font().WithFamily(FontFamily).WithSize(FontSize).WithAttributes(FontAttributes);
            set
            {
                FontAttributes = value.FontAttributes;
                FontSize = value.FontSize > 0 ? value.FontSize : FontSize;
                FontFamily = value.FontFamily ?? FontFamily;
            }
        }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button));

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        public Font Font { get; set; }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        // The platform's click: raises Clicked, then runs Command with CommandParameter.
        public void SendClicked()
        {
            if (!IsEnabled)
            {
                return;
            }
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay,
            (bindable, oldValue, newValue) => ((Entry)bindable).TextChanged?.Invoke(bindable, new TextChangedEventArgs((string)oldValue, (string)newValue)));

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get; set; }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get; set; }
        public bool IsOpaque { get; set; }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator));
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class WebView : View
    {
        public WebViewSource Source { get; set; }
    }

    public class ToolbarItem : Element
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(ToolbarItem));

        private readonly Action _activated;

        public ToolbarItem(string name, string icon, Action activated)
        {
            Text = name;
            Icon = icon;
            _activated = activated;
        }

        public string Text { get; set; }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }

        // The platform's tap on the toolbar item.
        public void Activate() => _activated?.Invoke();
    }

    public class Cell : Element
    {
        public double Height { get; set; } = -1;
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        private View _view;

        public View View
        {
            get => _view;
            set => Adopt(_view = value);
        }

        internal override IEnumerable<Element> LogicalChildren => new[] { _view };
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        private DataTemplate _itemTemplate;

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>),
            propertyChanged: (bindable, oldValue, newValue) => ((ItemsView<TVisual>)bindable).OnItemsChanged());

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        /// <summary>
        /// ItemTemplate is a plain property here, whereas in Xamarin it is bindable, so a binding
        /// cannot set it.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get => _itemTemplate;
            set
            {
                _itemTemplate = value;
                OnItemsChanged();
            }
        }

        internal abstract void OnItemsChanged();
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView));
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            (bindable, oldValue, newValue) => ((ListView)bindable).ItemSelected?.Invoke(bindable, new SelectedItemChangedEventArgs(newValue)));

        private List<Cell> _cells;
        private bool _isGroupingEnabled;
        private DataTemplate _groupHeaderTemplate;
        private readonly List<INotifyCollectionChanged> _observed = new List<INotifyCollectionChanged>();

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public BindingBase GroupDisplayBinding { get; set; }

        public bool IsGroupingEnabled
        {
            get => _isGroupingEnabled;
            set
            {
                _isGroupingEnabled = value;
                OnItemsChanged();
            }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => _groupHeaderTemplate;
            set
            {
                _groupHeaderTemplate = value;
                OnItemsChanged();
            }
        }

        public bool HasUnevenRows { get; set; }
        public SeparatorVisibility SeparatorVisibility { get; set; }
        public bool IsPullToRefreshEnabled { get; set; }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        // The cells a renderer would realize for the current ItemsSource, each with BindingContext = its item;
        // when grouped: each group's header cell (BindingContext = the group) followed by the group's item cells.
        public IReadOnlyList<Cell> TemplatedItems => _cells ?? (_cells = CreateCells());

        // A tap on row `index` of TemplatedItems (header rows of a grouped list cannot be tapped).
        public void NotifyRowTapped(int index, Cell cell = null)
        {
            if (!IsGroupingEnabled)
            {
                NotifyRowTapped(0, index, cell);
                return;
            }
            var groupIndex = 0;
            foreach (var group in ItemsSource ?? Enumerable.Empty<object>())
            {
                var count = Items(group).Count;
                if (index == 0)
                {
                    throw new ArgumentException("Row " + groupIndex + " is a group header.", nameof(index));
                }
                if (index <= count)
                {
                    NotifyRowTapped(groupIndex, index - 1, cell);
                    return;
                }
                index -= count + 1;
                groupIndex++;
            }
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        // A tap on item `inGroupIndex` of group `groupIndex` (a list without groups has one: the ItemsSource).
        public void NotifyRowTapped(int groupIndex, int inGroupIndex, Cell cell = null)
        {
            var group = IsGroupingEnabled ? Items(ItemsSource)[groupIndex] : null;
            var item = cell != null ? cell.BindingContext : Items(IsGroupingEnabled ? group : ItemsSource)[inGroupIndex];
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item));
        }

        /// <summary>
        /// Any change, including one raised by an observed collection or group, discards every
        /// cell, so cells read from TemplatedItems earlier are not the ones it returns next,
        /// whereas Xamarin updates its templated items one change at a time.
        /// </summary>
        internal override void OnItemsChanged()
        {
            _cells = null;
            foreach (var observed in _observed)
            {
                observed.CollectionChanged -= OnCollectionChanged;
            }
            _observed.Clear();
            Observe(ItemsSource);
        }

        private void Observe(object collection)
        {
            if (collection is INotifyCollectionChanged observed)
            {
                observed.CollectionChanged += OnCollectionChanged;
                _observed.Add(observed);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => OnItemsChanged();

        private static IList<object> Items(object collection) => (collection as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

        private List<Cell> CreateCells()
        {
            var cells = new List<Cell>();
            foreach (var item in ItemsSource ?? Enumerable.Empty<object>())
            {
                if (!IsGroupingEnabled)
                {
                    cells.Add(CreateCell(item, ItemTemplate, null));
                    continue;
                }
                cells.Add(CreateCell(item, GroupHeaderTemplate, GroupDisplayBinding));
                Observe(item);
                cells.AddRange(Items(item).Select(groupItem => CreateCell(groupItem, ItemTemplate, null)));
            }
            return cells;
        }

        private Cell CreateCell(object item, DataTemplate template, BindingBase display)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, this);
            }
            Cell cell;
            if (template != null)
            {
                cell = template.CreateContent() as Cell ?? throw new InvalidOperationException("A ListView template must create a Cell.");
            }
            else
            {
                // With no template, a ViewCell holding a Label bound to the item (or to
                // GroupDisplayBinding for a group header) is built, whereas Xamarin's ListView
                // creates a TextCell in this case.
                var label = new Label();
                label.SetBinding(Label.TextProperty, display ?? new Binding("."));
                cell = new ViewCell { View = label };
            }
            cell.BindingContext = item;
            cell.Parent = this;
            return cell;
        }
    }
}
