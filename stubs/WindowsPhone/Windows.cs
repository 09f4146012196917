// Stand-in for the Windows Phone 7.1 SDK (Silverlight for Windows Phone): the core of System.Windows,
// headless, with the members that the app's files use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// Has no sides here, and the XAML loader has no conversion to it, so a Margin written in XAML
    /// is dropped.
    /// </summary>
    public struct Thickness { }

    // What the phone hands to its host, the emulator or a test: questions and the tasks it opens.
    internal static class PhoneHost
    {
        internal static Func<string, string, MessageBoxButton, MessageBoxResult> Ask;
        internal static Action<object> Launch;
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        /// <summary>
        /// Nothing is shown: the host's Ask gives the answer, and with no Ask set this throws
        /// NullReferenceException.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button) =>
            PhoneHost.Ask(messageBoxText, caption, button);
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(object newValue) { NewValue = newValue; }
        public object NewValue { get; }
    }

    public class DependencyProperty
    {
        internal object DefaultValue;
        internal PropertyMetadata Metadata;

        /// <summary>
        /// Name and ownerType are ignored here; the default value is the property type's default.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) =>
            new DependencyProperty
            {
                DefaultValue = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null,
                Metadata = typeMetadata
            };
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get; } = Dispatcher.Current;

        public object GetValue(DependencyProperty dp) => values.TryGetValue(dp, out object value) ? value : dp.DefaultValue;

        /// <summary>
        /// No type check is made here, where the library throws ArgumentException for a value of
        /// the wrong type; the callback's args carry only NewValue, not OldValue or Property.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            if (!Equals(old, value))
                dp.Metadata?.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(value));
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public Geometry Clip { get; set; }

        public event EventHandler<Input.GestureEventArgs> Tap;
        public event EventHandler<Input.GestureEventArgs> Hold;
        /// <summary>
        /// Nothing in UIElement raises MouseLeftButtonDown, so it never fires here; Tap and Hold
        /// fire only through RaiseTap and RaiseHold.
        /// </summary>
        public event EventHandler<Input.MouseButtonEventArgs> MouseLeftButtonDown;

        internal void RaiseTap() => Tap?.Invoke(this, new Input.GestureEventArgs { OriginalSource = this });
        internal void RaiseHold() => Hold?.Invoke(this, new Input.GestureEventArgs { OriginalSource = this });
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        bool hasDataContext;
        internal readonly List<Binding> Bindings = new List<Binding>();
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public object Tag { get; set; }
        public Thickness Margin { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public DependencyObject Parent { get; internal set; }

        /// <summary>
        /// FrameworkElement has no raiser for SizeChanged, so it never fires, there being no
        /// layout.
        /// </summary>
        public event EventHandler<SizeChangedEventArgs> SizeChanged;

        // Inherited from the parent unless set here; a change updates the bindings below.
        public object DataContext
        {
            get { return hasDataContext ? dataContext : (Parent as FrameworkElement)?.DataContext; }
            set { dataContext = value; hasDataContext = true; UpdateBindings(); }
        }

        internal void UpdateBindings()
        {
            foreach (Binding binding in Bindings)
                binding.Update();
            foreach (UIElement child in LogicalChildren)
                (child as FrameworkElement)?.UpdateBindings();
        }

        internal virtual IEnumerable<UIElement> LogicalChildren => Array.Empty<UIElement>();

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent as FrameworkElement)
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out object found))
                    return found;
            return null;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }

    // Keeps its XAML; each item of an ItemsControl is made from it.
    public class DataTemplate : DependencyObject
    {
        internal Xml.Linq.XElement Content;
        internal object Owner;
        internal List<ResourceDictionary> Scope;

        internal FrameworkElement Load() => (FrameworkElement)XamlLoader.LoadTemplate(this);
    }

    public static class VisualStateManager
    {
        // Without an applied template there are no states to go to.
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (!control.TemplateApplied)
                return false;
            control.VisualState = stateName;
            return true;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        internal ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }
        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        // The phone theme, dark or light as the phone's PHONE_THEME setting says.
        public Application()
        {
            Current = this;
            bool light = Environment.GetEnvironmentVariable("PHONE_THEME") == "light";
            Color foreground = light ? Color.FromArgb(0xDE, 0, 0, 0) : Colors.White;
            // Only these four theme resources exist here; the phone's theme has many more, and its
            // accent follows the user's choice rather than one fixed colour.
            Resources["PhoneForegroundColor"] = foreground;
            Resources["PhoneForegroundBrush"] = new SolidColorBrush(foreground);
            Resources["PhoneBackgroundBrush"] = new SolidColorBrush(light ? Colors.White : Colors.Black);
            Resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2));
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) => XamlLoader.Load(component, resourceLocator);

        internal bool Handle(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }
}
