// Stand-in for the DotNetBrowser WPF view: a WPF control that shows nothing.
using System.Windows.Controls;
using DotNetBrowser.Browser;

namespace DotNetBrowser.Wpf
{
    public class BrowserView : Control
    {
        public void InitializeFrom(IBrowser browser)
        {
        }
    }
}
