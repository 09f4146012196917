// Stand-in for the Windows Phone 7.1 SDK: Microsoft.Phone (pages, frame, shell, tasks, network and
// device information), the phone toolkit's ListPicker and ToggleSwitch, and the Bing Maps control,
// headless, with the members that the app's files use. Device state comes from the PHONE_* settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Phone.Controls.Maps.Platform;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }
    }

    public class PhoneApplicationFrame : Frame { }

    /// <summary>
    /// Carries nothing here; the toolkit's GestureEventArgs also gives the touch position through
    /// GetPosition.
    /// </summary>
    public class GestureEventArgs : EventArgs { }

    // As the phone toolkit's: with items and nothing selected it selects item 0, without items -1;
    // every change of selection raises SelectionChanged; an index past its items throws.
    public class ListPicker : ItemsControl
    {
        int selectedIndex = -1;
        object selectedItem;

        public object Header { get; set; }
        public object FullModeHeader { get; set; }
        public DataTemplate FullModeItemTemplate { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count)
                    throw new InvalidOperationException("SelectedIndex " + value + " is not an index of the items.");
                Select(value);
            }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        void Select(int index)
        {
            object old = selectedItem;
            selectedIndex = index;
            selectedItem = index < 0 ? null : Items[index];
            if (Equals(old, selectedItem))
                return;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                old == null ? new object[0] : new[] { old }, selectedItem == null ? new object[0] : new[] { selectedItem }));
        }

        internal override void OnItemsChanged()
        {
            int index = selectedItem == null ? -1 : Items.IndexOf(selectedItem);
            Select(index < 0 && Items.Count > 0 ? 0 : index);
        }
    }

    // As the phone toolkit's: Checked and Unchecked are raised once the template is applied.
    public class ToggleSwitch : ContentControl
    {
        bool? isChecked = false;

        public object Header { get; set; }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (TemplateApplied)
                    Raise();
            }
        }

        void Raise() => (isChecked == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (isChecked == true)
                Raise();
        }
    }
}

namespace Microsoft.Phone.Controls.Maps.Platform
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Microsoft.Phone.Controls.Maps
{
    public class Map : Control
    {
        public Map() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        /// <summary>
        /// Center and ZoomLevel are internal fields here, set only through SetView; on the Bing
        /// Maps control both are public properties.
        /// </summary>
        internal Location Center;
        internal double ZoomLevel;

        public void SetView(Location center, double zoomLevel)
        {
            Center = center;
            ZoomLevel = zoomLevel;
        }

        internal override IEnumerable<UIElement> LogicalChildren => Children;
    }

    public class Pushpin : ContentControl
    {
        public Location Location { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }
        /// <summary>
        /// Only stored; setting it changes nothing here, while on the phone Disabled keeps the app
        /// running under the lock screen.
        /// </summary>
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        /// <summary>
        /// Only Launching and Closing have a raiser in this class, so Activated and Deactivated
        /// never fire here, unlike on the phone, where they follow tombstoning.
        /// </summary>
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void OnLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void OnClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum ConnectionSettingsType { WiFi, Bluetooth, Cellular, AirplaneMode }

    // Show() hands what the phone would open, with its fields, to the host.
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public void Show() => PhoneHost.Launch(this);
    }

    public class MarketplaceDetailTask
    {
        public void Show() => PhoneHost.Launch(this);
    }

    public class ShareStatusTask
    {
        public string Status { get; set; }
        public void Show() => PhoneHost.Launch(this);
    }

    public class ConnectionSettingsTask
    {
        public ConnectionSettingsType ConnectionSettingsType { get; set; }
        public void Show() => PhoneHost.Launch(this);
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None, Ethernet, Wireless80211, MobileBroadbandGsm }

    // PHONE_NETWORK: wifi (the default), ethernet, cellular:OPERATOR or none.
    public static class DeviceNetworkInformation
    {
        internal static string Network => Environment.GetEnvironmentVariable("PHONE_NETWORK") ?? "wifi";

        public static bool IsNetworkAvailable => Network != "none";

        public static string CellularMobileOperator =>
            Network.StartsWith("cellular:") ? Network.Substring("cellular:".Length) : null;
    }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                string network = DeviceNetworkInformation.Network;
                if (network == "none")
                    return NetworkInterfaceType.None;
                if (network == "ethernet")
                    return NetworkInterfaceType.Ethernet;
                return network.StartsWith("cellular:") ? NetworkInterfaceType.MobileBroadbandGsm : NetworkInterfaceType.Wireless80211;
            }
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            using Process process = Process.GetCurrentProcess();
            // The figures come from the host: the GC's available memory and this process's working
            // sets. Only these three names are known, and any other, such as DeviceName, throws
            // here.
            switch (propertyName)
            {
                case "DeviceTotalMemory": return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
                case "ApplicationCurrentMemoryUsage": return process.WorkingSet64;
                case "ApplicationPeakMemoryUsage": return process.PeakWorkingSet64;
                default: throw new ArgumentOutOfRangeException(nameof(propertyName));
            }
        }
    }
}
