// Stand-in for the DotNetBrowser browser engine library: only the members the add-in's browser page calls. It renders nothing, and its engine refuses the licence key, so the licence check stays in force.
using System;
using DotNetBrowser.Browser;

namespace DotNetBrowser.Engine
{
    public static class EngineFactory
    {
        /// <summary>
        /// No licence service stands behind this stand-in, so no key is accepted.
        /// </summary>
        public static IEngine Create(EngineOptions options)
        {
            throw new InvalidOperationException("The licence key is not valid.");
        }
    }

    public interface IEngine : IDisposable
    {
        IBrowser CreateBrowser();
    }

    public enum RenderingMode
    {
        OffScreen
    }

    public class BinariesExtractionOptions
    {
        public BinariesExtractionOptions(bool extractionEnabled, string directory)
        {
        }

        public bool Chromium64BitPreferred { get; set; }
    }

    public class EngineOptions
    {
        private EngineOptions()
        {
        }

        public class Builder
        {
            public string LicenseKey { get; set; }

            public RenderingMode RenderingMode { get; set; }

            public string UserDataDirectory { get; set; }

            public BinariesExtractionOptions BinariesExtractionOptions { get; set; }

            public EngineOptions Build()
            {
                return new EngineOptions();
            }
        }
    }
}

namespace DotNetBrowser.Logging
{
    /// <summary>
    /// The browser page imports this namespace but calls nothing in it.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
