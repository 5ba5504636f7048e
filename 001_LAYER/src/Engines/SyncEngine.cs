/*
 * Turns per-project batches of SyncElement records into create, update, delete and
 * category-parameter lists, and saves them through the model accessor in one call at the end. For
 * each project it loads categories and element mappings, gives every element a document id and
 * asks which ids already exist. It then filters each element through CanSync and sorts it by sync
 * type. Revit-category parameters not yet on their category are gathered per category as a side
 * list. A failed category or mapping read ends the whole call before anything is saved, including
 * projects already processed.
 */
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Layer.Common.DataContracts.Firestore;
using LAYER.Common.Logger;
using LAYER.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace LAYER.Engines
{
    public class SyncEngine : BaseEngine, ISyncEngine
    {
        /// <summary>
        /// Set only by the constructor; every cloud read and the final write in SaveElements go
        /// through it.
        /// </summary>
        private IModelAccessor ModelAccessor;

        /// <summary>
        /// Returns whatever the base engine makes of the input, unchanged.
        /// </summary>
        public override string TestMe(string input)
        {
            input = base.TestMe(input);
            return input;
        }

        public SyncEngine(IModelAccessor modelAccessor)
        {
            ModelAccessor = modelAccessor;
        }

        /// <summary>
        /// Returns only the accessor's response code, with nothing about which elements were
        /// skipped. The lists declared here span all projects, so elements from several projects go
        /// out in the single save at the end.
        /// </summary>
        public async Task<SyncResponse> SaveElements(UserContext userContext, Dictionary<string, SyncElement[]> projects)
        {
            var sw = new Stopwatch();
            sw.Start();
            var createElements = new List<Element>();
            var updateElements = new List<Element>();
            var deleteElements = new List<Element>();
            var createCategoryParameters = new List<SyncCategoryParameter>();
            foreach (var project in projects)
            {
                //Get Project Categories
                var projectId = project.Key;
                var syncElements = project.Value;
                // Categories are read again for each project key; an empty dictionary skips the
                // loop and still calls the save with empty arrays.
                var categoriesResponse = await ModelAccessor.GetProjectCategories(userContext, projectId);
                // Returning here discards everything built for earlier projects, since the save
                // only runs after the loop.
                if (categoriesResponse.ResponseCode != ResponseCode.Success)
                {
                    Logger.Log($"SaveElements failed to get project {projectId} categories.", TraceEventType.Error);
                    Logger.IntercomLog($"SaveElements failed to get project {projectId} categories.", projectId, IntercomEvent.SyncFailed);
                    return new SyncResponse 
                    { 
                        ResponseCode = categoriesResponse.ResponseCode
                    };
                }

                //Add all categories to one list
                var categories = categoriesResponse.RevitCategories.Concat(categoriesResponse.LayerCategories).ToArray();

                //Get Project Mappings
                var mappingsResponse = await ModelAccessor.GetProjectElementMappings(userContext, projectId);
                if (mappingsResponse.ResponseCode != ResponseCode.Success)
                {
                    Logger.Log($"SaveElements failed to get project {projectId} mappings. {mappingsResponse.ResponseCode}", TraceEventType.Error);
                    Logger.IntercomLog($"SaveElements failed to get project {projectId} mappings. {mappingsResponse.ResponseCode}", projectId, IntercomEvent.SyncFailed);
                    return new SyncResponse
                    {
                        ResponseCode = mappingsResponse.ResponseCode
                    };
                }

                var mappings = mappingsResponse.Mappings;

                // Check that each element has an Id
                var documentIds = new List<string>();
                // Runs over every incoming element, including ones CanSync later drops, so each
                // has a DocumentId before the existence query.
                foreach (var element in syncElements)
                {
                    var mapped = mappings.FirstOrDefault(x => string.Equals(x.RevitId, element.RevitId) && string.Equals(x.ModelRevitId, element.ModelRevitId));

                    // Id priority is the mapping's ElementId, then the id the element arrived
                    // with, then RevitId and ModelRevitId joined by a dash. For example, RevitId
                    // "123" and ModelRevitId "m1", with no mapping and no id, give "123-m1".
                    element.DocumentId = mapped == null ? (element.DocumentId ?? element.RevitId + "-" + element.ModelRevitId) : mapped.ElementId;
                    documentIds.Add(element.DocumentId);
                }

                //Check which elements already exists on the cloud
                var elementsExist = await ModelAccessor.ProjectElementsExist(userContext, projectId, documentIds.ToArray());

                // Keyed by category RevitId; each list keeps parameters in the order they are
                // first met across this project's elements.
                var categoryParameters = new Dictionary<string, List<Param>>();
                // Sync come up with parameters per category to add.
                // To maintain param order per category at least
               
                foreach (var element in syncElements)
                {
                    // Reference elements are checked against the Layer categories and all other
                    // kinds against the Revit ones.
                    if(!CanSync(element, element.ElementType == ElementType.Reference ? categoriesResponse.LayerCategories : categoriesResponse.RevitCategories))
                        continue;

                    // exist stays null when the cloud has no matching record; the unattach and
                    // delete branches treat null and Exists false alike.
                    var exist = elementsExist.FirstOrDefault(a => element.DocumentId != null && a.DocumentId == element.DocumentId);
                    if (exist is null)
                    {
                        // Fallback lookup through the mapping's ElementId when no record matched
                        // the element's DocumentId.
                        var mapped = mappings.FirstOrDefault(a => a.RevitId == element.RevitId && a.ModelRevitId == element.ModelRevitId);
                        if (mapped != null)
                        {
                            exist = elementsExist.FirstOrDefault(a => a.DocumentId == mapped.ElementId);
                        }
                    }
                    
                    // Parameter gathering runs before the blank-id check and for every sync type,
                    // so elements later skipped for a blank id, or sent for delete, still
                    // contribute parameters.
                    if (element.CategoryId != null)
                    {
                        // The lookup uses the merged list, so a Layer category with a matching
                        // RevitId can be found too; only categories with IsRevit true get
                        // parameters collected.
                        var category = categories.FirstOrDefault(f => f.RevitId == element.CategoryId);
                        if (category?.IsRevit == true)
                        {
                            List<Param> parameters = null;
                            if (categoryParameters.ContainsKey(category.RevitId))
                            {
                                parameters = categoryParameters[category.RevitId];
                            }
                            else
                            {
                                parameters = new List<Param>();
                            }

                            // A parameter is queued only when its Id is neither on the category
                            // already nor queued earlier. For example, two walls that both carry a
                            // new parameter "p9" add it once.
                            foreach (var param in element.Parameters)
                            {
                                // Param was already found on the category. no need to add.
                                if (category.Parameters.Any(x => x.Id == param.Id))
                                    continue;

                                // Param was already added to the list. No need to add twice.
                                if (parameters.Any(x => x.Id == param.Id))
                                    continue;

                                parameters.Add(param);
                            }

                            if (categoryParameters.ContainsKey(category.RevitId))
                            {
                                categoryParameters[category.RevitId] = parameters;
                            }
                            else
                            {
                                categoryParameters.Add(category.RevitId, parameters);
                            }
                        }
                    }

                    // An id can still be blank when a mapping's ElementId, or the incoming
                    // DocumentId, is blank or whitespace.
                    if (string.IsNullOrWhiteSpace(element.DocumentId))
                    {
                        Logger.Log("Element Id cannot be empty or null, skipping element for sync", TraceEventType.Error);
                        continue;
                    }

                    // Sync types other than the four handled here add nothing.
                    if (element.SyncType == SyncType.Add)
                    {
                        // Only new records are stamped with Status "active"; Name falls back to a
                        // name built from the family and type names.
                        createElements.Add(
                            new Element
                            {
                                Id = element.DocumentId,                           
                                CategoryId = element.CategoryId,
                                CategoryName = element.CategoryName,
                                CreatedPhaseId = element.CreatedPhaseId,
                                DesignOptionId = element.DesignOptionId,
                                Name = element.ElementName ?? GetElementName(element),
                                TypeId = element.TypeId,
                                TypeName = element.TypeName,
                                FamilyName = element.FamilyName,
                                Parameters = element.Parameters,
                                ProjectId = projectId,
                                Status = "active",
                                RevitId = element.RevitId,
                                ModelRevitId = element.ModelRevitId,
                                WorksetId = element.WorksetId,
                                RevitKind = GetElementTypeDisplay(element)
                            }
                        );
                    }
                    else if (element.SyncType == SyncType.Modify)
                    {
                        // Updates prefer the name already stored in the cloud over the incoming
                        // one, so a stored name survives a modify; no Status is sent.
                        updateElements.Add(
                            new Element
                            {
                                Id = element.DocumentId,
                                ProjectId = projectId,
                                RevitId = element.RevitId,
                                CategoryId = element.CategoryId,
                                CategoryName = element.CategoryName,
                                CreatedPhaseId = element.CreatedPhaseId,
                                DesignOptionId = element.DesignOptionId,
                                Name = exist?.ElementName ?? element.ElementName ?? GetElementName(element),
                                TypeId = element.TypeId,
                                TypeName = element.TypeName,
                                FamilyName = element.FamilyName,
                                Parameters = element.Parameters,
                                ModelRevitId = element.ModelRevitId,
                                WorksetId = element.WorksetId,
                                RevitKind = GetElementTypeDisplay(element)
                            }
                        );
                    }
                    else if (element.SyncType == SyncType.Unattach)
                    {
                        // Unattach sends only Id and ProjectId, and only for records the cloud
                        // reports as existing; the accessor decides what such a bare update does.
                        if (exist != null && exist.Exists)
                        {
                            updateElements.Add(
                                new Element
                                {
                                    Id = element.DocumentId,
                                    ProjectId = projectId
                                }
                            );
                        }
                    }
                    else if (element.SyncType == SyncType.Delete)
                    {
                        // Deletes are sent only for existing records, and they carry the element's
                        // parameters along with the ids.
                        if (exist != null && exist.Exists)
                        {
                            deleteElements.Add(
                                new Element
                                {
                                    Id = element.DocumentId,
                                    ProjectId = projectId,
                                    Parameters = element.Parameters
                                }
                            );
                        }
                    }
                }

                // Flattens the per-category lists into one SyncCategoryParameter per parameter,
                // tagged with its category and project.
                foreach (var categoryId in categoryParameters.Keys)
                {
                    var parameters = categoryParameters[categoryId];
                    createCategoryParameters.AddRange(parameters
                        .Select(param => new SyncCategoryParameter
                        {
                            CategoryId = categoryId,
                            ProjectId = projectId,
                            Parameter = param
                        }));
                }
            }

            // One save covers all projects, and its response code becomes the result. The elapsed
            // time is logged only on this path, not on the early returns.
            var response = await ModelAccessor.SaveElements(userContext, createElements.ToArray(), updateElements.ToArray(), deleteElements.ToArray(), createCategoryParameters.ToArray());
            sw.Stop();
            Logger.Log($"{nameof(SaveElements)} took: {sw.Elapsed.TotalMilliseconds}ms to complete.", TraceEventType.Information);
            return new SyncResponse
            {
                ResponseCode = response.ResponseCode
            };
        }

        /// <summary>
        /// Uses the type name alone when it equals the family name, ignoring case; otherwise it
        /// returns family and type joined by " - ". For example, "Door" and "door" give "door",
        /// while "Basic Wall" and "Generic 200" give "Basic Wall - Generic 200". Null names compare
        /// as empty, so when both are null the result is null.
        /// </summary>
        private string GetElementName(SyncElement element)
        {
            var isSameName = (element?.TypeName ?? string.Empty).Equals(element?.FamilyName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
            if (isSameName)
            {
                return element.TypeName;
            }

            return element.FamilyName + " - " + element.TypeName;
        }

        /// <summary>
        /// Delete and unattach always pass and type elements never pass. References need a matching
        /// category, and anything else goes through the category, model and filter checks.
        /// </summary>
        private bool CanSync(SyncElement element, Category[] categories)
        {
            if (element.SyncType == SyncType.Delete || element.SyncType == SyncType.Unattach)
                return true;

            if (element.ElementType == ElementType.Reference)
            {
                return CanSyncReference(element, categories);
            }
            
            if (element.ElementType == ElementType.Type)
            {
                return false;
            }

            return CanSyncElement(element, categories);
        }

        /// <summary>
        /// References match on the category's DocumentId, unlike instances, which match on RevitId.
        /// </summary>
        private bool CanSyncReference(SyncElement element, Category[] categories)
        {
            var category = categories.FirstOrDefault(cat => cat.DocumentId == element.CategoryId);
            if (category == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The element needs a category with its CategoryId and, in that category, a model with its
        /// ModelRevitId. Phases, worksets and design options then each act as a filter that only
        /// applies when at least one entry is unchecked.
        /// </summary>
        private bool CanSyncElement(SyncElement element, Category[] categories)
        {
            var category = categories.FirstOrDefault(cat => cat.RevitId == element.CategoryId);
            if (category == null)
            {
                return false;
            }

            var model = category?.Models.FirstOrDefault(m => m.Id == element.ModelRevitId);
            if (model is null)
                return false;

            var failed = false;
            var phases = model?.Phases ?? Array.Empty<Filter>();
            if (phases.Any(a => !a.Checked))
            {
                // The element fails only when its own phase is listed and unchecked. A phase
                // missing from the list yields null, which ?? turns into false, so it passes. For
                // example, with phase A checked and B unchecked, an element created in B fails,
                // while one created in A or an unlisted C passes.
                if (!phases.FirstOrDefault(f => f.Id == element.CreatedPhaseId)?.Checked ?? false)
                {
                    failed = true;
                }
            }
            if (failed) return false;

            var worksets = model?.Worksets ?? Array.Empty<Filter>();
            if (worksets.Any(a => !a.Checked))
            {
                // Worksets follow the same rule: an unlisted workset id passes and a listed
                // unchecked one fails.
                if (!worksets.FirstOrDefault(f => f.Id == element.WorksetId)?.Checked ?? false)
                {
                    failed = true;
                }
            }
            if (failed) return false;

            var options = model?.DesignOptions ?? Array.Empty<Filter>();
            if (options.Any(a => !a.Checked))
            {
                // With no design option, the element is judged by the "Main Model" filter "0",
                // as an element with one is judged by its own filter.
                if (element.DesignOptionId == null)
                {
                    if (!options.FirstOrDefault(d => d.Id == "0")?.Checked ?? false)
                    {
                        failed = true;
                    }
                }
                else if (!options.FirstOrDefault(f => f.Id == element.DesignOptionId)?.Checked ?? false)
                {
                    failed = true;
                }
            }
            if (failed) return false;

            return true;
        }

        /// <summary>
        /// Label stored as RevitKind; an ElementType not matched below gives null.
        /// </summary>
        private string GetElementTypeDisplay(SyncElement element)
        {
            switch (element.ElementType)
            {
                case ElementType.Element:
                    return "Instance";
                case ElementType.Reference:
                    return  "Reference";
                case ElementType.Type:
                    return "Type";
                default:
                    return null;
            }
        }
    }
}
