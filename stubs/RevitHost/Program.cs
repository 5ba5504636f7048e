// Stand-in for the Revit host: reads an add-in manifest, loads the add-in, starts it, opens one JSON
// model, raises the start-up events, runs the named ribbon commands and shuts the add-in down,
// printing what each step returned.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: mono RevitHost.exe <path to Layer.addin> <model.rvt> [CommandClass ...]");
                return 2;
            }

            // The manifest names the assembly (beside the manifest) and the application class.
            var manifestPath = Path.GetFullPath(args[0]);
            var addIn = XDocument.Load(manifestPath).Root.Elements("AddIn").First(a => (string)a.Attribute("Type") == "Application");
            var assemblyPath = Path.Combine(Path.GetDirectoryName(manifestPath), (string)addIn.Element("Assembly"));
            var className = (string)addIn.Element("FullClassName");
            Console.WriteLine($"Manifest {manifestPath}: {className} in {assemblyPath}");

            var assembly = Assembly.LoadFrom(assemblyPath);
            var externalApplication = (IExternalApplication)assembly.CreateInstance(className);

            // Add-ins run on the UI thread, which has a synchronization context.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var application = new Application();
            var uiApplication = new UIApplication(application);
            var controlledApplication = new UIControlledApplication(uiApplication);

            if (!(Step("OnStartup", () => externalApplication.OnStartup(controlledApplication)) is Result.Succeeded))
            {
                Console.WriteLine("The add-in did not start; stopping.");
                return 1;
            }

            Step("ApplicationInitialized", () =>
            {
                application.RaiseApplicationInitialized();
                return "raised";
            });
            Step("Open " + args[1], () => "opened " + uiApplication.OpenAndActivateDocument(args[1]).Document.PathName);
            Step("Idling", () =>
            {
                uiApplication.RaiseIdling();
                return "raised";
            });

            // Commands are named by class, with or without the namespace of the application class.
            var ns = className.Substring(0, className.LastIndexOf('.') + 1);
            foreach (var commandName in args.Skip(2))
            {
                Step(commandName, () =>
                {
                    var command = (IExternalCommand)(assembly.CreateInstance(commandName) ?? assembly.CreateInstance(ns + commandName)
                        ?? throw new TypeLoadException($"The add-in has no class {commandName}."));
                    var message = string.Empty;
                    var result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
                    return string.IsNullOrEmpty(message) ? result.ToString() : $"{result} ({message})";
                });
            }

            Step("OnShutdown", () => externalApplication.OnShutdown(controlledApplication));
            return 0;
        }

        /// <summary>
        /// Runs one step and prints its result, or the exception when it throws.
        /// </summary>
        private static object Step(string name, Func<object> action)
        {
            try
            {
                var result = action();
                Console.WriteLine($"{name}: {result}");
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine($"{name}: threw {e.GetType().Name}: {e.Message}");
                return null;
            }
        }
    }
}
