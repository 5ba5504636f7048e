// Stand-in for the ribbon library (AdWindows.dll): the ribbon's tabs, panels and items as plain objects.
// Images are kept untyped so the classes load where WPF is missing; only their ImageSource accessors need it.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>
        /// Here the ribbon is a new empty control with no tabs until code adds some, unlike the
        /// host's ribbon, which already holds the application's tabs.
        /// </summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Name { get; set; }

        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Name { get; set; }

        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonSubPanelSource : RibbonPanelSource
    {
    }

    public class RibbonItem
    {
        private object _image;
        private object _largeImage;

        public string Id { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }

        public bool ShowText { get; set; }

        public bool IsVisible { get; set; } = true;

        public ImageSource Image
        {
            get => (ImageSource)_image;
            set => _image = value;
        }

        public ImageSource LargeImage
        {
            get => (ImageSource)_largeImage;
            set => _largeImage = value;
        }
    }

    public class RibbonButton : RibbonItem
    {
        public ICommand CommandHandler { get; set; }
    }

    public class RibbonLabel : RibbonItem
    {
    }

    public class RibbonSeparator : RibbonItem
    {
    }

    public class RibbonRowBreak : RibbonItem
    {
    }

    public class RibbonRowPanel : RibbonItem
    {
        public RibbonSubPanelSource Source { get; set; }
    }

    public class RibbonPropertyChangedEventArgs : EventArgs
    {
        internal RibbonPropertyChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }

    /// <summary>
    /// Setting Current raises CurrentChanged when the item differs.
    /// </summary>
    public class RibbonCombo : RibbonItem
    {
        private object _current;

        public event EventHandler<RibbonPropertyChangedEventArgs> CurrentChanged;

        public List<object> Items { get; } = new List<object>();

        public object Current
        {
            get => _current;
            set
            {
                if (!Equals(_current, value))
                {
                    _current = value;
                    CurrentChanged?.Invoke(this, new RibbonPropertyChangedEventArgs(value));
                }
            }
        }
    }
}
