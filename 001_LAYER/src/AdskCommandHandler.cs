/*
 * Wraps a Revit external command as a WPF ICommand. The constructor keeps an assembly path and a
 * class name, and each Execute loads that assembly, creates the named class and runs it as an
 * IExternalCommand. CanExecute returns true for any parameter, and this class never raises
 * CanExecuteChanged.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LAYER
{
    public class AdskCommandHandler : ICommand
    {
        private string AssemblyPath { get; set; }
        private string ClassName { get; set; }

        public AdskCommandHandler(string assemblyPath, string className)
        {
            this.AssemblyPath = assemblyPath;
            this.ClassName = className;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            var assembly = Assembly.LoadFrom(AssemblyPath);
            var typeInstance = assembly.CreateInstance(ClassName);

            var command = typeInstance as IExternalCommand;

            // The command gets default (null) command data, a null element set and an empty
            // message, and any message it sets is not read back.
            var commandData = default(ExternalCommandData);
            var message = string.Empty;
            var elements = default(ElementSet);

            command.Execute(commandData, ref message, elements);
        }
    }
}
