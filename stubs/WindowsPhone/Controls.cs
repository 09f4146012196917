// Stand-in for the Windows Phone 7.1 SDK (Silverlight for Windows Phone): controls, shapes, media and
// input, headless, with the members that the app's files use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
        internal bool TemplateApplied;
        internal string VisualState;

        /// <summary>
        /// A plain flag here: disabling a container leaves the controls inside it enabled, unlike
        /// Silverlight, where IsEnabled false on a parent control disables its children.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        protected object DefaultStyleKey { get; set; }

        /// <summary>
        /// OnApplyTemplate runs at most once per control here, whether or not the control has a
        /// template.
        /// </summary>
        internal void ApplyTemplate()
        {
            if (TemplateApplied)
                return;
            TemplateApplied = true;
            OnApplyTemplate();
        }

        public virtual void OnApplyTemplate() { }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;
        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }

        /// <summary>
        /// An element that already has a parent is taken over here without a word, where
        /// Silverlight throws for an element that is already the child of another.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            if (item is FrameworkElement child)
                child.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] is FrameworkElement child)
                child.Parent = null;
            base.RemoveItem(index);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren => Children;
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }
    public class Canvas : Panel { }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get { return content; }
            set
            {
                if (content is FrameworkElement old)
                    old.Parent = null;
                content = value;
                if (value is FrameworkElement child)
                    child.Parent = this;
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren =>
            content is UIElement child ? new[] { child } : Array.Empty<UIElement>();
    }

    public class ScrollViewer : ContentControl { }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Slider : Control
    {
        public double Value { get; set; }
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList RemovedItems { get; }
        public IList AddedItems { get; }
    }

    public class ItemCollection : Collection<object>
    {
        readonly ItemsControl owner;
        internal ItemCollection(ItemsControl owner) { this.owner = owner; }

        /// <summary>
        /// Items may be changed while ItemsSource is set, which Silverlight refuses with an
        /// exception; the next change of the source then replaces them.
        /// </summary>
        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); owner.ItemsChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); owner.ItemsChanged(); }
        protected override void SetItem(int index, object item) { base.SetItem(index, item); owner.ItemsChanged(); }
        protected override void ClearItems() { base.ClearItems(); owner.ItemsChanged(); }
    }

    // Items reflects ItemsSource; each item is shown through ItemTemplate, or as its text.
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        IEnumerable itemsSource;
        bool syncing;
        internal readonly List<FrameworkElement> Containers = new List<FrameworkElement>();

        public ItemsControl() { Items = new ItemCollection(this); }

        public ItemCollection Items { get; }
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged source)
                    source.CollectionChanged += SourceChanged;
                SourceChanged(null, null);
            }
        }

        /// <summary>
        /// Every change, even one added item, rebuilds Items and all containers, so the elements in
        /// Containers are new after each change, unlike Silverlight, which updates only the
        /// affected items.
        /// </summary>
        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            syncing = true;
            Items.Clear();
            foreach (object item in itemsSource ?? Array.Empty<object>())
                Items.Add(item);
            syncing = false;
            ItemsChanged();
        }

        internal void ItemsChanged()
        {
            if (syncing)
                return;
            Containers.Clear();
            foreach (object item in Items)
                Containers.Add(Generate(item, ItemTemplate));
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged() { }

        internal FrameworkElement Generate(object item, DataTemplate template)
        {
            FrameworkElement root = template == null ? new TextBlock { Text = item?.ToString() } : template.Load();
            root.Parent = this;
            root.DataContext = item;
            return root;
        }

        internal override IEnumerable<UIElement> LogicalChildren => Containers;
    }

    public class ListBox : ItemsControl { }

    public class Page : ContentControl
    {
        public Navigation.NavigationService NavigationService { get; internal set; }
        protected internal virtual void OnNavigatedTo(Navigation.NavigationEventArgs e) { }
        protected internal virtual void OnNavigatingFrom(Navigation.NavigatingCancelEventArgs e) { }
    }

    public class Frame : ContentControl
    {
        readonly Stack<Page> backStack = new Stack<Page>();

        public event EventHandler<Navigation.NavigationEventArgs> Navigated;
        public event EventHandler<Navigation.NavigationFailedEventArgs> NavigationFailed;

        internal bool CanGoBack => backStack.Count > 0;

        // The page is the x:Class of the .xaml at the path.
        public bool Navigate(Uri source)
        {
            Page page;
            try
            {
                Type type = XamlLoader.ClassOf(source);
                Leave();
                page = (Page)Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                Exception error = e is Reflection.TargetInvocationException ? e.InnerException : e;
                var failed = new Navigation.NavigationFailedEventArgs();
                NavigationFailed?.Invoke(this, failed);
                if (failed.Handled)
                    return false;
                Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
                throw;
            }
            if (Content is Page from)
                backStack.Push(from);
            Show(page);
            return true;
        }

        // Back to the previous page; on the first page, the page is left and the app ends (false).
        internal bool GoBack()
        {
            Leave();
            if (backStack.Count == 0)
                return false;
            Show(backStack.Pop());
            return true;
        }

        void Leave() => (Content as Page)?.OnNavigatingFrom(new Navigation.NavigatingCancelEventArgs());

        void Show(Page page)
        {
            Content = page;
            page.NavigationService = new Navigation.NavigationService(this);
            var e = new Navigation.NavigationEventArgs();
            page.OnNavigatedTo(e);
            Navigated?.Invoke(this, e);
            // The templates are applied once the page is first laid out.
            page.Dispatcher.BeginInvoke(() =>
            {
                foreach (Control control in Tree(page).OfType<Control>())
                    control.ApplyTemplate();
            });
        }

        internal static IEnumerable<UIElement> Tree(UIElement element)
        {
            yield return element;
            if (element is FrameworkElement parent)
                foreach (UIElement child in parent.LogicalChildren.ToList())
                    foreach (UIElement e in Tree(child))
                        yield return e;
        }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public class Rectangle : Shape { }
}

namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public bool Equals(Color other) => A == other.A && R == other.R && G == other.G && B == other.B;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(0xFF, 0, 0, 0);
        public static Color White => Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
        public static Color Red => Color.FromArgb(0xFF, 0xFF, 0, 0);
        public static Color Transparent => Color.FromArgb(0, 0xFF, 0xFF, 0xFF);
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public class GradientStopCollection : Collection<GradientStop> { }

    public class LinearGradientBrush : Brush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public GradientStopCollection GradientStops { get; } = new GradientStopCollection();
    }

    public class Geometry : DependencyObject { }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Empty: a storyboard here has no Begin, Stop or children, so nothing animates.
    /// </summary>
    public class Storyboard { }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Documents
{
    public class LineBreak { }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
    public class MouseButtonEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Navigation
{
    public class NavigationService
    {
        readonly Controls.Frame frame;
        internal NavigationService(Controls.Frame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
    }

    public class NavigationEventArgs : EventArgs { }
    public class NavigatingCancelEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
