/*
 * Synchronizes a Revit document's elements with its attached Layer project. Sync looks up the
 * project, stores the document and ids in fields, then shows a loading dialog that runs DoSync.
 * DoSync compares elements in the project's categories against the project's stored elements and
 * sends deletes, adds and modifies in one request. The fields carry state between the two methods
 * because DoSync takes no parameters.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using LAYER.Common.Logger;
using Unity;
using LAYER.Contracts;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace LAYER.Common
{
    public class SyncUtility
    {
        /// <summary>
        /// Set by Sync before DoSync runs; DoSync reads all three fields.
        /// </summary>
        private Document _document;
        private string _projectId;
        private string _documentId;

        public Result Sync(string documentId, Document document)
        {
            // Reset on sync all
            _document = document;
            // Each call overwrites the fields left by the previous sync.
            _documentId = documentId;

            try
            {
                // Get the document project
                var projectResponse = App.Instance.Container.Resolve<IProjectManager>().GetProjectByRevitDocumentId(App.UserContext, documentId).Result;
                // A successful lookup that returns a project is the only path that opens the
                // dialog.
                if (projectResponse.ResponseCode == ResponseCodeType.Success && projectResponse.Project != null)
                {
                    // Sync elements
                    var project = projectResponse.Project;
                    _projectId = project.Id;
                    // The dialog runs DoSync, and the sync queue is cleared only when the dialog
                    // closes with OK.
                    using (var LoadingForm = new LoadingForm("Syncing...", DoSync))
                    {
                        LoadingForm.StartPosition = FormStartPosition.CenterParent;
                        if (LoadingForm.ShowDialog() != DialogResult.OK)
                        {
                            TaskDialog.Show("Error", "Failed to sync.");
                        }
                        else
                        {
                            // Clear the sync queue
                            App.Instance.ClearQueue();
                        }

                        // If this was forced sync we turn it off when done
                        var connectedModel = project.ConnectedRevitModels.FirstOrDefault(x => x.Id == _documentId);
                        // The forced-sync flag is cleared and the project saved whether or not the
                        // dialog reported OK.
                        if (connectedModel != null && connectedModel.ForceSync)
                        {
                            connectedModel.ForceSync = false;
                            App.Instance.Container.Resolve<IProjectManager>().UpdateProject(App.UserContext, project);
                        }
                    }

                    return Result.Succeeded;
                }

                // Success with no project means this document id is not attached to any project.
                if (projectResponse.ResponseCode == ResponseCodeType.Success && projectResponse.Project == null)
                {
                    TaskDialog.Show("Unattached", "Your model is not attached to Layer.");
                    return Result.Cancelled;
                }

                if (projectResponse.ResponseCode == ResponseCodeType.Unauthorized)
                {
                    TaskDialog.Show("Unauthorized", "You are unauthorized to perform this action. Please contact the owner of this Layer project.");
                    return Result.Cancelled;
                }

                // Any other response code is logged as an error and returned as Failed.
                Logger.Logger.Log($"SyncUtility failed to sync all. DocumentId: {documentId} ProjectId: {projectResponse?.Project?.Id}", TraceEventType.Error);
                return Result.Failed;
            }
            catch (Exception ex)
            {
                Logger.Logger.Log("SyncUtility threw an error", TraceEventType.Error, ex);
                return Result.Failed;
            }
        }

        private void DoSync()
        {
            // Both calls block on .Result, so DoSync runs synchronously inside the dialog.
            var categoryResponse = App.Instance.Container.Resolve<IProjectManager>().GetProjectCategories(App.UserContext, _projectId).Result;
            var elementResponse = App.Instance.Container.Resolve<IProjectManager>().GetProjectElements(App.UserContext, _projectId).Result;

            // Only stored elements belonging to this document take part in the comparison.
            var filteredProjectElements = elementResponse.Attached.Where(elm => elm.ModelRevitId == _documentId);

            // RevitId must be the integer value of a BuiltInCategory; a non-numeric value throws
            // here. With no categories no element is collected, so only deletes are sent.
            var projectCategories = categoryResponse.RevitCategories.Select(x => (BuiltInCategory)int.Parse(x.RevitId)).ToArray();
            var categoryFilters = new List<ElementFilter>();
            foreach (var category in projectCategories)
            {
                categoryFilters.Add(new ElementCategoryFilter(category));
            }
            LogicalOrFilter multicatFilter = categoryFilters.Any() ? new LogicalOrFilter(categoryFilters) : null;
            // The query is lazy, so each of the delete, add and modify passes re-runs the
            // collector.
            var allElements = multicatFilter == null ? Enumerable.Empty<Autodesk.Revit.DB.Element>() : new FilteredElementCollector(_document).WhereElementIsViewIndependent().WherePasses(multicatFilter).Cast<Autodesk.Revit.DB.Element>();

            var elements = new List<SyncElement>();

            // Deletes
            // Make sure there areno Project Elements in the local collection
            var deletes = filteredProjectElements.Where(p => !allElements.Any(p2 => p2.Id.ToString() == p.RevitId));
            // Deletes reuse the stored element's fields because the Revit element is no longer
            // among the collected elements.
            elements.AddRange(deletes.Select(elm => new SyncElement()
            {
                CategoryId = elm.CategoryId,
                CategoryName = elm.CategoryName,
                FamilyName = elm.FamilyName,
                TypeName = elm.TypeName,
                Parameters = elm.Parameters,
                RevitId = elm.RevitId,
                ModelRevitId = elm.ModelRevitId,
                SyncType = SyncType.Delete
            }));

            // Adds
            // Make sure all Local Data exists in projectElements Collection
            var adds = allElements.Where(p => !filteredProjectElements.Any(p2 => p2.RevitId == p.Id.ToString()));
            // Local elements without a stored match are sent as adds, and those with a match are
            // sent as modifies.
            foreach (var add in adds)
            {
                SyncElement elm = add.GetSyncElement(_documentId);
                elm.SyncType = SyncType.Add;
                elements.Add(elm);
            }

            // Modify
            var modify = allElements.Where(p => filteredProjectElements.Any(p2 => p2.RevitId == p.Id.ToString()));
            foreach (var mod in modify)
            {
                SyncElement elm = mod.GetSyncElement(_documentId);
                elm.SyncType = SyncType.Modify;
                elements.Add(elm);
            }

            // All changes go in a single request: deletes first, then adds, then modifies.
            var request = new SyncRequest()
            {
                Elements = elements.ToArray()
            };

            var response = App.Instance.Container.Resolve<IProjectManager>().SyncElements(App.UserContext, request).Result;
            if (response.ResponseCode != ResponseCodeType.Success)
            {
                // A non-success response ends DoSync with an exception.
                throw new Exception();
            }
        }

    }
}
