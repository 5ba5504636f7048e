using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Reflection;
using System.Windows.Input;

namespace LAYER
{
    /// <summary>
    /// A WPF command that loads a Revit external command by assembly path and class name when run.
    /// </summary>
    public class AdskCommandHandler : ICommand
    {
        private string AssemblyName { get; set; }
        private string ClassName { get; set; }

        public AdskCommandHandler(string assemblyName, string className)
        {
            this.AssemblyName = assemblyName;
            this.ClassName = className;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // LoadFrom loads the assembly from the given path.
            var myassembly = System.Reflection.Assembly.LoadFrom(this.AssemblyName);
            IExternalCommand buttonAction = myassembly.CreateInstance(this.ClassName) as IExternalCommand;

            // The command runs with null command data and elements, so it must not depend on
            // either.
            ExternalCommandData revitCommandData = null;
            string message = string.Empty;
            ElementSet elements = null;

            buttonAction.Execute(revitCommandData, ref message, elements);
        }
    }
}
