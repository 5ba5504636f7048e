// Stand-in for the Revit UI API (RevitAPIUI.dll): ribbon tabs, panels and buttons. Tabs and panels
// are made in the ribbon library's ComponentManager too, where the add-in looks them up by name.
// Images are kept untyped so the classes load where WPF is missing; only their ImageSource accessors need it.
using System.Linq;
using System.Windows.Media;
using Autodesk.Windows;

namespace Autodesk.Revit.UI
{
    public abstract class RibbonItemData
    {
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
        }
    }

    public class PulldownButtonData : RibbonItemData
    {
        public PulldownButtonData(string name, string text)
        {
        }
    }

    public class RibbonItem
    {
        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public string ToolTip { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
        private object _image;
        private object _largeImage;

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

    public class PushButton : RibbonButton
    {
    }

    public class PulldownButton : RibbonButton
    {
        public PushButton AddPushButton(PushButtonData buttonData)
        {
            return new PushButton();
        }

        public void AddSeparator()
        {
        }
    }

    public class RibbonPanel
    {
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            return itemData is PulldownButtonData ? new PulldownButton() : new PushButton();
        }
    }

    internal static class Ribbon
    {
        public static void CreateTab(string tabName)
        {
            if (!ComponentManager.Ribbon.Tabs.Any(t => t.Name == tabName))
            {
                ComponentManager.Ribbon.Tabs.Add(new RibbonTab { Name = tabName });
            }
        }

        public static RibbonPanel CreatePanel(string tabName, string panelName)
        {
            var tab = ComponentManager.Ribbon.Tabs.First(t => t.Name == tabName);
            tab.Panels.Add(new Autodesk.Windows.RibbonPanel { Source = new RibbonPanelSource { Name = panelName } });
            return new RibbonPanel();
        }
    }
}
