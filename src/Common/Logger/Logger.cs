/*
 * Static logging facade that writes each message to System.Diagnostics Trace and to NLog, and
 * separately sends events to Intercom. The static constructor configures NLog once. The Set
 * methods store the user id, Intercom key and app version that IntercomLog later reads, so they
 * must be called before Intercom events can be sent.
 */
using Intercom.Clients;
using Intercom.Data;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Layer.Common.DataContracts.Enums.Helper;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Diagnostics;
using System.IO;

namespace LAYER.Common.Logger
{
    public static class Logger
    {
        /// <summary>
        /// Shared NLog logger whose targets are set by the static constructor below.
        /// </summary>
        private static readonly NLog.ILogger _logger;
        /// <summary>
        /// While this is null or empty, IntercomLog sends nothing.
        /// </summary>
        private static string _userId;
        private static string _intercomKey;
        private static string _appVersion;


        static Logger()
        {
            _logger = NLog.LogManager.GetCurrentClassLogger();
            try
            {
                // Setup logging
                var config = new LoggingConfiguration();
                // The log file sits in a Layer folder under the roaming application-data folder,
                // for example %APPDATA%\Layer\logs.txt.
                var logFilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Layer"), "logs.txt");

                var fileTarget = new FileTarget("logfile") { FileName = logFilePath };
                var consoleTarget = new ConsoleTarget("logconsole");

                // The console receives Info and above while the file also receives Debug, so
                // debug-level NLog messages only reach logs.txt.
                config.AddRule(LogLevel.Info, LogLevel.Fatal, consoleTarget, "*");
                config.AddRule(LogLevel.Debug, LogLevel.Fatal, fileTarget, "*");

                LogManager.Configuration = config;

                // Exposes the Windows user name to NLog layouts as the global "user" value.
                GlobalDiagnosticsContext.Set("user", Environment.UserName);
            }
            catch (Exception ex)
            {
                // Setup failures are only written to Trace and never escape the static
                // constructor.
                Trace.WriteLine("Failed to initialize logger: " + ex.Message);

            }
        }

        public static void SetUserId(string id)
        {
            _userId = id;
        }

        public static void SetIntercomKey(string key)
        {
            _intercomKey = key;
        }

        public static void SetAppVersion(string version)
        {
            _appVersion = version;
        }
        public static void Log(string message, TraceEventType severity = TraceEventType.Verbose, Exception exception = null)
        {
            try
            {
                // Only the Trace output gets the exception text appended; NLog receives the bare
                // message, with the exception passed separately.
                var logMessage = message;
                if (exception != null)
                {
                    logMessage += $" - {exception.Message}";
                    if (exception.InnerException != null)
                    {
                        logMessage += $" - {exception.InnerException.Message}";
                    }
                    logMessage += $" - {exception.StackTrace}";
                }

                // Verbose is mapped to Info rather than Debug, so verbose messages reach the
                // console as well as the file.
                switch (severity)
                {
                    case TraceEventType.Critical:
                        Trace.TraceError(logMessage);
                        _logger.Fatal(exception, message);
                        break;
                    case TraceEventType.Error:
                        Trace.TraceError(logMessage);
                        _logger.Error(exception, message);
                        break;
                    case TraceEventType.Information:
                    case TraceEventType.Verbose:
                        Trace.TraceInformation(logMessage);
                        _logger.Info(exception, message);
                        break;
                    case TraceEventType.Warning:
                        Trace.TraceWarning(logMessage);
                        _logger.Warn(exception, message);
                        break;
                    default:
                        Trace.TraceInformation(logMessage);
                        _logger.Info(exception, message);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logging never throws to the caller; its own failures go to Trace only.
                Trace.WriteLine(ex.Message);
            }
        }

        public static void IntercomLog(string message, string projectId = null, IntercomEvent intercomEvent = IntercomEvent.GeneralInformation, Exception exception = null)
        {
            try
            {
                // Without a user id nothing is sent, so SetUserId must run first.
                if (string.IsNullOrEmpty(_userId))
                {
                    Trace.WriteLine("UserId not set, cannot log to intercom");
                    return;
                }

                string exceptionMessage = String.Empty;
                if (exception != null)
                {
                    exceptionMessage += $"{exception.Message}";
                    if (exception.InnerException != null)
                    {
                        exceptionMessage += $" - {exception.InnerException.Message}";
                    }
                    exceptionMessage += $" - {exception.StackTrace}";
                }


                // A new Intercom client is built for every call, authenticated with the stored
                // key.
                var eventsClient = new EventsClient(new Intercom.Core.Authentication(_intercomKey));
                var metadata = new Metadata();
                metadata.Add("AppVersion", _appVersion);
                metadata.Add("ProjectId", projectId);
                metadata.Add("Message", message);
                // Trace metadata is added only when an exception was supplied, since the text is
                // otherwise empty.
                if (!string.IsNullOrWhiteSpace(exceptionMessage))
                {
                    metadata.Add("Trace", exceptionMessage);
                }
                // The event name gets a "Revit: " prefix plus the enum's description, and the
                // timestamp is Unix seconds from the local clock.
                var @event = new Event
                {
                    event_name = $"Revit: {intercomEvent.GetDescription()}",
                    created_at = DateTimeOffset.Now.ToUnixTimeSeconds(),
                    user_id = _userId,
                    metadata = metadata
                };
                eventsClient.Create(@event);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
