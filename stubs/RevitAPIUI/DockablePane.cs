// Stand-in for the Revit UI API (RevitAPIUI.dll): dockable panes. The provider's set-up data holds
// the pane's WPF content; the pane itself only remembers whether it is shown.
using System;
using System.Windows;

namespace Autodesk.Revit.UI
{
    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePaneId
    {
        private readonly Guid _guid;

        public DockablePaneId(Guid guid)
        {
            _guid = guid;
        }

        public override bool Equals(object obj)
        {
            return obj is DockablePaneId other && other._guid == _guid;
        }

        public override int GetHashCode()
        {
            return _guid.GetHashCode();
        }
    }

    public enum DockPosition
    {
        Top,
        Left,
        Right,
        Bottom,
        Floating,
        Tabbed
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
    }

    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }

        public DockablePaneState InitialState { get; set; }

        public bool VisibleByDefault { get; set; }
    }

    public class DockablePane
    {
        private bool _shown;

        private DockablePane()
        {
        }

        /// <summary>
        /// Show and Hide only set the flag that IsShown reads, while Revit actually shows or hides
        /// the pane in its window.
        /// </summary>
        public void Show()
        {
            _shown = true;
        }

        public void Hide()
        {
            _shown = false;
        }

        public bool IsShown()
        {
            return _shown;
        }

        internal static DockablePane Register(IDockablePaneProvider provider)
        {
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            return new DockablePane { _shown = data.VisibleByDefault };
        }
    }
}
