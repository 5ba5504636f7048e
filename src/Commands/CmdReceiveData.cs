using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LAYER.Contracts;
using LAYER.Forms;
using LAYER.Service;
using LAYER.ViewModels;
using Layer.Common.DataContracts.Enums;
using Unity;
using DialogResult = System.Windows.Forms.DialogResult;

namespace LAYER
{
    /// <summary>
    /// Lets the user accept the pending parameter changes for the bound model. Accepted changes
    /// are written to the Revit parameters in one transaction; the rest stay pending or are
    /// discarded as the user answers.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdReceiveData : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            var projectManager = App.Instance.Container.Resolve<IProjectManager>();
            // Blocks on a thread-pool task so the async call does not resume on the waiting Revit
            // thread.
            var changes = Task.Run(() => projectManager.GetParameterChanges(App.UserContext, App.Instance.ProjectId, App.Instance.ModelRevitId)).Result;

            // One row per element of this document; changes for elements not found here stay
            // pending.
            var rows = new List<SyncParameterViewModel>();
            var rowElements = new Dictionary<SyncParameterViewModel, Element>();
            // Anonymous-type keys compare both ids, so changes to the same element share one row.
            foreach (var group in changes.GroupBy(c => new { c.ElementExternalId, c.ElementId }))
            {
                var element = FindElement(doc, group.Key.ElementExternalId, group.Key.ElementId);
                if (element == null)
                {
                    continue;
                }

                var row = new SyncParameterViewModel
                {
                    Checked = true,
                    ElementName = element.Name,
                    CategoryName = element.Category?.Name,
                    Changes = group.ToArray()
                };
                rows.Add(row);
                // Keeps each row's element for the write below, so FindElement is not repeated.
                rowElements[row] = element;
            }

            // Changes can exist while no row does, when none of their elements is found in this
            // document.
            if (rows.Count == 0)
            {
                TaskDialog.Show("Info", "There are no parameter changes to receive.");
                return Result.Succeeded;
            }

            using (var receiveDataForm = new ReceiveDataForm(rows.ToArray()))
            {
                if (receiveDataForm.ShowDialog() != DialogResult.OK)
                {
                    return Result.Cancelled;
                }
            }

            // Yes keeps the unchecked changes pending, No discards them, Cancel saves nothing.
            var parameterChanges = rows.SelectMany(r => r.Changes).ToArray();
            var uncheckedCount = parameterChanges.Count(c => !c.Checked);
            // Defaults to Yes, so nothing is discarded when every change stays checked.
            var answer = DialogResult.Yes;
            if (uncheckedCount > 0)
            {
                using (var saveParameterChangesForm = new SaveParameterChangesForm(uncheckedCount))
                {
                    answer = saveParameterChangesForm.ShowDialog();
                }

                if (answer == DialogResult.Cancel)
                {
                    return Result.Cancelled;
                }
            }

            // All accepted values are written in one transaction. A value that cannot be set
            // unchecks its change instead of aborting.
            using (var transaction = new Transaction(doc, "Receive Data"))
            {
                transaction.Start();
                foreach (var row in rows)
                {
                    foreach (var change in row.Changes.Where(c => c.Checked))
                    {
                        var parameter = ParameterService.LookupParameter(change, rowElements[row]);
                        // Checked now reports success. A missing or unset parameter is saved as
                        // unchecked, like a change the user left out.
                        change.Checked = parameter != null && ParameterService.SetParamaterValue(change, parameter);
                    }
                }
                transaction.Commit();
            }

            // Every change is sent, checked or not. discardChanges is true only when the user
            // answered No.
            var response = Task.Run(() => projectManager.SaveParameterChanges(App.UserContext, App.Instance.ProjectId, parameterChanges, discardChanges: answer == DialogResult.No)).Result;
            if (response.ResponseCode != ResponseCodeType.Success)
            {
                TaskDialog.Show("Error", "Failed to save parameter changes.");
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Looks the element up by its external id first, then by its integer element id.
        /// </summary>
        private static Element FindElement(Document doc, string elementExternalId, string elementId)
        {
            // Tries the external id first. A null external id or an unparsable element id leaves
            // that lookup out, and null is returned when neither finds an element.
            var element = elementExternalId != null ? doc.GetElement(elementExternalId) : null;
            if (element == null && int.TryParse(elementId, out var id))
            {
                element = doc.GetElement(new ElementId(id));
            }

            return element;
        }
    }
}
