/*
 * Bridges a WPF command to a Revit external command: each Execute loads the assembly at
 * AssemblyPath, creates the class named by ClassName through reflection and calls its
 * IExternalCommand.Execute.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Reflection;
using System.Windows.Input;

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
            // Always true, and this class never raises CanExecuteChanged.
            return true;
        }

        public void Execute(object parameter)
        {
            var assembly = System.Reflection.Assembly.LoadFrom(this.AssemblyPath);
            IExternalCommand command = assembly.CreateInstance(this.ClassName) as IExternalCommand;

            ExternalCommandData revitCommandData = null;
            string message = string.Empty;
            ElementSet elements = null;

            // The command gets null command data and a null element set, and the result and
            // message it returns are not read.
            command.Execute(revitCommandData, ref message, elements);
        }
    }
}
