// Stand-in for the DotNetBrowser browser engine library: the browser, its navigation and profile, as the add-in's browser page calls them.
using System;
using System.Threading.Tasks;
using DotNetBrowser.Navigation;
using DotNetBrowser.Navigation.Events;
using DotNetBrowser.Net;

namespace DotNetBrowser.Browser
{
    public interface IBrowser : IDisposable
    {
        INavigation Navigation { get; }

        IProfile Profile { get; }
    }

    public interface IProfile
    {
        IHttpCache HttpCache { get; }

        ICookieStore CookieStore { get; }
    }
}

namespace DotNetBrowser.Navigation
{
    public interface INavigation
    {
        event EventHandler<NavigationRedirectedEventArgs> NavigationRedirected;

        void LoadUrl(string url);
    }
}

namespace DotNetBrowser.Navigation.Events
{
    public class NavigationRedirectedEventArgs : EventArgs
    {
        public NavigationRedirectedEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }
}

namespace DotNetBrowser.Net
{
    public interface IHttpCache
    {
        Task Clear();
    }

    public interface ICookieStore
    {
        Task DeleteAllCookies();
    }
}
