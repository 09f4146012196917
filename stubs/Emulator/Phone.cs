// Stand-in for the Windows Phone 7.1 device and its shell: starts the app as the phone does, runs
// typed commands against the page on show and prints the page. The tests start the app through it.
using System;
using System.Collections;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;

namespace Emulator
{
    public class Phone
    {
        readonly TextWriter output;
        readonly Func<string, bool> answer;

        // answer: the person's reply to a question, true for OK.
        public Phone(TextWriter output, Func<string, bool> answer)
        {
            this.output = output;
            this.answer = answer;
        }

        public BandWidth.App App { get; private set; }
        public bool Closed { get; private set; }
        public PhoneApplicationPage Page => (PhoneApplicationPage)App.RootFrame.Content;

        // From the app's install folder: reads the stored settings, creates App, raises Launching
        // and navigates to the DefaultTask page of WMAppManifest.xml.
        public void Start()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Dispatcher.Reset();
            IsolatedStorageSettings.ApplicationSettings.Load();
            PhoneHost.Ask = Ask;
            PhoneHost.Launch = task => output.WriteLine("task: " + task.GetType().Name + string.Concat(
                task.GetType().GetProperties().Select(p => " " + p.Name + "=" + p.GetValue(task))));
            App = new BandWidth.App();
            PhoneApplicationService.Current.OnLaunching();
            XElement task = XDocument.Load("Properties/WMAppManifest.xml").Descendants().First(e => e.Name.LocalName == "DefaultTask");
            App.RootFrame.Navigate(new Uri("/" + (string)task.Attribute("NavigationPage"), UriKind.Relative));
            Wait(5, true);
            Print();
        }

        // Lets the app run for the seconds given, with idle at most until nothing is left to do.
        public void Wait(double seconds, bool idle) => Dispatcher.Current.Run(DateTime.Now.AddSeconds(seconds), idle);

        /// <summary>
        /// Unlike the phone's MessageBox, which waits for a tap, a message with only an OK button
        /// is printed and answered OK at once; otherwise the answer callback decides between OK and
        /// Cancel.
        /// </summary>
        MessageBoxResult Ask(string text, string caption, MessageBoxButton button)
        {
            output.WriteLine("message: " + (caption == "" ? "" : caption + ": ") + text);
            if (button == MessageBoxButton.OK)
                return MessageBoxResult.OK;
            return answer(text) ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }

        // tap NAME [N], pick NAME N, hold NAME N, appbar N, menu N, back, wait SECONDS, quit.
        public void Run(string command)
        {
            string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            int n = words.Length > 2 ? int.Parse(words[2]) : words.Length > 1 && int.TryParse(words[1], out int first) ? first : 0;
            object named = words.Length > 1 ? Page.FindName(words[1]) : null;
            switch (words[0])
            {
                case "tap":
                    Tap(named, n);
                    break;
                // The picker takes the index at once, with no full-screen list as on the phone; a
                // disabled picker or an index past the end falls through to default and is printed
                // as refused.
                case "pick" when named is ListPicker picker && Usable(picker) && n < picker.Items.Count:
                    picker.SelectedIndex = n;
                    break;
                case "hold" when named is ItemsControl list:
                    list.Containers[n].RaiseHold();
                    break;
                case "appbar":
                    Click(Page.ApplicationBar.Buttons, n);
                    break;
                case "menu":
                    Click(Page.ApplicationBar.MenuItems, n);
                    break;
                case "back":
                    if (!App.RootFrame.GoBack())
                        Close();
                    break;
                case "wait":
                    Wait(double.Parse(words[1]), false);
                    break;
                case "quit":
                    Close();
                    break;
                default:
                    output.WriteLine("refused: " + command);
                    break;
            }
            if (Closed)
                return;
            // A test may still be running after five seconds: the page is printed as it is then.
            Wait(5, true);
            Print();
        }

        void Close()
        {
            PhoneApplicationService.Current.OnClosing();
            Closed = true;
        }

        static bool Usable(Control control) => control.IsEnabled && control.IsHitTestVisible;

        void Tap(object named, int n)
        {
            switch (named)
            {
                // A disabled or hit-test-invisible control prints refused here, where the phone
                // ignores the tap without a word.
                case Button button when Usable(button):
                    button.OnClick();
                    break;
                case ToggleSwitch toggle when Usable(toggle):
                    toggle.IsChecked = toggle.IsChecked != true;
                    break;
                case TextBlock text:
                    text.RaiseTap();
                    break;
                case Map map:
                    map.Children[n].RaiseTap();
                    break;
                default:
                    output.WriteLine("refused: tap");
                    break;
            }
        }

        void Click(IList items, int n)
        {
            var item = (ApplicationBarMenuItem)items[n];
            if (item.IsEnabled)
                item.RaiseClick();
            else
                output.WriteLine("refused: " + item.Text + " is disabled");
        }

        // The visible page: texts, buttons, pickers, switches, lists, images, map pins, app bar.
        public void Print()
        {
            output.WriteLine("== " + Page.GetType().Name);
            Print(Page);
            if (Page.ApplicationBar != null)
                output.WriteLine("appbar:" + string.Concat(Page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Select(Item))
                    + " | menu:" + string.Concat(Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Select(Item)));
        }

        static string Item(ApplicationBarMenuItem item, int i) => " " + i + "[" + item.Text + (item.IsEnabled ? "]" : " (disabled)]");

        static string Off(Control control) => Usable(control) ? "" : " (disabled)";

        static string Texts(UIElement element) => string.Join(" ", Frame.Tree(element)
            .Where(e => e.Visibility == Visibility.Visible).OfType<TextBlock>().Select(t => t.Text).Where(t => t != ""));

        void Print(UIElement element)
        {
            if (element.Visibility == Visibility.Collapsed)
                return;
            switch (element)
            {
                case TextBlock text:
                    if (text.Text != "")
                        output.WriteLine(text.Text);
                    return;
                case Button button:
                    output.WriteLine("[" + button.Content + "]" + Off(button));
                    return;
                case ToggleSwitch toggle:
                    output.WriteLine(toggle.Header + ": " + (toggle.IsChecked == true ? "on" : "off") + Off(toggle));
                    return;
                case ListPicker picker:
                    output.WriteLine((picker.Header ?? picker.Name) + ":" + Off(picker));
                    for (int i = 0; i < picker.Items.Count; i++)
                        output.WriteLine((i == picker.SelectedIndex ? " > " : "   ") + i + " "
                            + Texts(picker.FullModeItemTemplate == null ? picker.Containers[i] : picker.Generate(picker.Items[i], picker.FullModeItemTemplate)));
                    return;
                case ItemsControl list:
                    for (int i = 0; i < list.Containers.Count; i++)
                        output.WriteLine(" - " + i + " " + Texts(list.Containers[i]));
                    return;
                case Image image:
                    output.WriteLine("image: " + (image.Source as BitmapImage)?.UriSource);
                    return;
                case Map map:
                    for (int i = 0; i < map.Children.Count; i++)
                    {
                        var pin = (Pushpin)map.Children[i];
                        output.WriteLine("pin " + i + " " + ((SolidColorBrush)pin.Background).Color + ": " + pin.Content.ToString().Replace(Environment.NewLine, " / "));
                    }
                    return;
            }
            if (element is FrameworkElement parent)
                foreach (UIElement child in parent.LogicalChildren)
                    Print(child);
        }
    }
}
