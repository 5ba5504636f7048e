/*
 * Turns incoming sync elements, grouped by project id, into create, update and delete batches plus
 * new category parameters, then saves them all in one accessor call. For each project it reads
 * categories and element mappings, assigns each element a document id and asks which ids already
 * exist. It then filters elements with CanSync and routes them by sync type. The batches
 * accumulate across all projects, but a failed category or mapping read returns at once and
 * nothing is saved.
 */
using LAYER.Common.Logger;
using LAYER.Contracts;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Layer.Common.DataContracts.Firestore;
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
        /// Set once by the constructor; every remote read and the final save go through it.
        /// </summary>
        private readonly IModelAccessor ModelAccessor;

        /// <summary>
        /// Returns whatever the base implementation returns for the input; this override changes
        /// nothing.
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
        /// Elements in the input are modified in place, since each gets its DocumentId assigned. An
        /// empty projects dictionary still reaches the save call, with empty arrays.
        /// </summary>
        public async Task<SyncResponse> SaveElements(UserContext userContext, Dictionary<string, SyncElement[]> projects)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<Element> createElements = new List<Element>();
            List<Element> updateElements = new List<Element>();
            List<Element> deleteElements = new List<Element>();
            List<SyncCategoryParameter> createCategoryParameters = new List<SyncCategoryParameter>();
            foreach (var project in projects)
            {
                string projectId = project.Key;
                SyncElement[] syncElements = project.Value;
                // Fetch the project categories
                ProjectCategoriesResponse categoriesResponse = await ModelAccessor.GetProjectCategories(userContext, projectId);
                // A failed read aborts the whole call with the accessor's response code,
                // discarding batches already built for earlier projects; the mapping read below
                // behaves the same way.
                if (categoriesResponse.ResponseCode != ResponseCodeType.Success)
                {
                    Logger.Log($"SaveElements failed to get project {projectId} categories.", System.Diagnostics.TraceEventType.Error);
                    Logger.IntercomLog($"SaveElements failed to get project {projectId} categories.", projectId, Layer.Common.DataContracts.Enums.IntercomEvent.SyncFailed);
                    return new SyncResponse()
                    {
                        ResponseCode = categoriesResponse.ResponseCode
                    };
                }
                // This combined list is used only for the new-parameter check; CanSync instead
                // receives only the Layer or only the Revit categories, depending on element type.
                Category[] categories = [.. categoriesResponse.RevitCategories, .. categoriesResponse.LayerCategories];

                // Get the mappings
                ElementMappingsResponse mappingsResponse = await ModelAccessor.GetProjectElementMappings(userContext, projectId);
                if (mappingsResponse.ResponseCode != ResponseCodeType.Success)
                {
                    Logger.Log($"{nameof(SaveElements)} failed to get project {projectId} mappings. {mappingsResponse.ResponseCode}", System.Diagnostics.TraceEventType.Error);
                    Logger.IntercomLog($"{nameof(SaveElements)} failed to get project {projectId} mappings. {mappingsResponse.ResponseCode}", 
                        projectId, 
                        Layer.Common.DataContracts.Enums.IntercomEvent.SyncFailed);
                    return new SyncResponse()
                    {
                        ResponseCode = mappingsResponse.ResponseCode
                    };
                }
                ElementMapping[] mappings = mappingsResponse.Mappings;

                // Generate the document Ids
                List<string> documentIds = [];
                // Every element gets an id here, even one CanSync later rejects, so the existence
                // query may include ids that are never saved.
                foreach (var element in syncElements)
                {
                    ElementMapping? mapped = mappings.FirstOrDefault(x =>
                        string.Equals(x.RevitId, element.RevitId)
                        && string.Equals(x.ModelRevitId, element.ModelRevitId));
                    // A mapping wins over any DocumentId already present; without one, an existing
                    // id is kept, else one is built. Example: no mapping, DocumentId null, RevitId
                    // "1234", ModelRevitId "m1" gives "1234-m1"; a mapping with ElementId "abc"
                    // gives "abc".
                    element.DocumentId = mapped == null ? element.DocumentId ?? element.RevitId + "-" + element.ModelRevitId : mapped.ElementId;
                    documentIds.Add(element.DocumentId);
                }

                // Check if elements exist
                ElementExistResponse[] existResponses = await ModelAccessor.ProjectElementsExist(userContext, projectId, documentIds.ToArray());
                // key is the category id, value is the collection of properties
                Dictionary<string, List<Param>> categoryParamMap = [];

                // The parameter map is rebuilt for each project, so a missing parameter is
                // proposed once per project whose category lacks it.
                foreach (var element in syncElements)
                {
                    // Reference elements are checked against Layer categories by DocumentId; all
                    // other types are checked against Revit categories by RevitId.
                    if (!CanSync(element, element.ElementType == ElementType.Reference ? categoriesResponse.LayerCategories : categoriesResponse.RevitCategories))
                    {
                        continue;
                    }

                    // When no existence result carries the element's document id, the mapping with
                    // the same RevitId and ModelRevitId is used to look one up by its ElementId;
                    // existResponse stays null if neither lookup matches.
                    ElementExistResponse? existResponse = existResponses.FirstOrDefault(a => element.DocumentId != null && a.DocumentId == element.DocumentId);
                    if (existResponse == null)
                    {
                        // Match based on revit Id
                        ElementMapping? mapped = mappings.FirstOrDefault(a => a.RevitId == element.RevitId && a.ModelRevitId == element.ModelRevitId);
                        if (mapped != null)
                        {
                            existResponse = existResponses.FirstOrDefault(a => a.DocumentId == mapped.ElementId);
                        }
                    }

                    // Check for new property
                    if (element.CategoryId != null)
                    {
                        // Matches on RevitId across both category lists; only a category flagged
                        // IsRevit collects new parameters.
                        Category? category = categories.FirstOrDefault(f => f.RevitId == element.CategoryId);
                        if (category?.IsRevit == true)
                        {
                            // See if we need to add properties
                            List<Param>? existingParams = null;
                            // Reuses the list already collected for this category in this project,
                            // so duplicates brought by different elements are caught.
                            if (categoryParamMap.ContainsKey(category.RevitId))
                            {
                                existingParams = categoryParamMap[category.RevitId];
                            }
                            else
                            {
                                existingParams = [];
                            }

                            // A parameter is added only when neither the stored category nor an
                            // earlier element has its Id, so the first element to bring an Id
                            // decides which Param is kept; null Parameters adds nothing.
                            foreach (var param in element.Parameters ?? [])
                            {
                                if (!category.Parameters.Any(x => x.Id == param.Id) 
                                    && !existingParams.Any(x=> x.Id == param.Id))
                                {
                                    existingParams.Add(param);
                                }
                            }

                            // When the key already exists, this stores the same list object back
                            // under it.
                            if (categoryParamMap.ContainsKey(category.RevitId))
                            {
                                categoryParamMap[category.RevitId] = existingParams;
                            }
                            else
                            {
                                categoryParamMap.Add(category.RevitId, existingParams);
                            }
                        }
                    }

                    // Parameters from an element skipped here have already been collected above.
                    if (string.IsNullOrWhiteSpace(element.DocumentId))
                    {
                        Logger.Log($"Element Id cannot be empty or null, skipping element for sync", TraceEventType.Error);
                        continue;
                    }

                    // Add builds the full record with Status "active"; Modify copies the same
                    // fields except Status and is queued whether or not the document exists.
                    if (element.SyncType == SyncType.Add)
                    {
                        createElements.Add(new Element()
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
                        });
                    }
                    else if (element.SyncType == SyncType.Modify)
                    {
                         // The stored name from the existence check takes precedence over the
                         // incoming name, which takes precedence over the generated one.
                         updateElements.Add(new Element()
                        {
                            Id = element.DocumentId,
                            ProjectId = projectId,
                            RevitId = element.RevitId,
                            CategoryId = element.CategoryId,
                            CategoryName = element.CategoryName,
                            CreatedPhaseId = element.CreatedPhaseId,
                            DesignOptionId = element.DesignOptionId,
                            Name = existResponse?.ElementName ?? element.ElementName ?? GetElementName(element),
                            TypeId = element.TypeId,
                            TypeName = element.TypeName,
                            FamilyName = element.FamilyName,
                            Parameters = element.Parameters,
                            ModelRevitId = element.ModelRevitId,
                            WorksetId = element.WorksetId,
                            RevitKind = GetElementTypeDisplay(element)
                        });
                    }
                    else if (element.SyncType == SyncType.Unattach)
                    {
                        // Unattach sends only Id and ProjectId, and only for documents reported as
                        // existing; otherwise the element is dropped.
                        if (existResponse != null && existResponse.Exists)
                        {
                            updateElements.Add(new Element()
                            {
                                Id = element.DocumentId,
                                ProjectId = projectId
                            });
                        }
                    }
                    else if (element.SyncType == SyncType.Delete)
                    {
                        // Delete is queued only for documents reported as existing, and it carries
                        // the element's parameters.
                        if (existResponse != null && existResponse.Exists)
                        {
                            deleteElements.Add(new Element()
                            {
                                Id = element.DocumentId,
                                ProjectId = projectId,
                                Parameters = element.Parameters
                            });
                        }
                    }
                }
                // Flattens the per-category lists into one record per new parameter, tagged with
                // its category and project.
                foreach (var categoryId in categoryParamMap.Keys)
                {
                    var categoryParams = categoryParamMap[categoryId];

                    createCategoryParameters.AddRange(categoryParams.Select(param => new SyncCategoryParameter()
                    {
                        CategoryId = categoryId,
                        ProjectId = projectId,
                        Parameter = param
                    }).ToList());
                }
            }

            // One save covers every project, and its response code becomes the result.
            SaveElementsResponse response = await ModelAccessor.SaveElements(userContext, createElements.ToArray(), updateElements.ToArray(), deleteElements.ToArray(), createCategoryParameters.ToArray());

            sw.Stop();
            // Elapsed time is logged only when the call reaches this point, not on the early
            // returns.
            Logger.Log($"{nameof(SaveElements)} took: {sw.Elapsed.TotalMilliseconds}ms to complete.", System.Diagnostics.TraceEventType.Information);

            return new SyncResponse()
            {
                ResponseCode = response.ResponseCode
            };
        }

        /// <summary>
        /// Both names are compared case-insensitively, with null treated as empty. Example: family
        /// "Door" with type "Single" gives "Door - Single"; family "Wall" with type "wall" gives
        /// "wall"; both null returns null.
        /// </summary>
        private string GetElementName(SyncElement element)
        {
            if ((element?.TypeName ?? string.Empty).Equals(element?.FamilyName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase))
            {
                return element.TypeName;
            }
            return $"{element.FamilyName} - {element.TypeName}";
        }

        /// <summary>
        /// Used to check the category approval status, desig options, worksets and phases
        /// </summary>
        /// <param name="element"></param>
        /// <param name="categories"></param>
        /// <returns></returns>
        private bool CanSync(SyncElement element, Category[] categories)
        {
            // Delete and Unattach skip every category and filter check, so removals are never
            // blocked by category or filter settings.
            if (element.SyncType == SyncType.Delete || element.SyncType == SyncType.Unattach)
            {
                return true;
            }

            // Reference elements need only a matching category, Type elements never sync, and any
            // other type goes through the model filters.
            if (element.ElementType == ElementType.Reference)
            {
                return CanSyncReference(element, categories);
            }
            else if (element.ElementType == ElementType.Type)
            {
                // Currently we do not sync types
                return false;
            }
            else
            {
                return CanSyncElement(element, categories);
            }
        }

        /// <summary>
        /// The categories passed here are the Layer list, matched on DocumentId rather than
        /// RevitId.
        /// </summary>
        private bool CanSyncReference(SyncElement element, Category[] categories)
        {
            // Can sync if the category is approved
            Category? category = categories.FirstOrDefault(cat => cat.DocumentId == element.CategoryId);
            if (category == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a category whose RevitId equals the element's CategoryId, and within it a model
        /// whose Id equals ModelRevitId. Then phase, workset and design-option groups must pass in
        /// that order, and the method returns false at the first failure.
        /// </summary>
        private bool CanSyncElement(SyncElement element, Category[] categories)
        {
            Category? category = categories.FirstOrDefault(cat => cat.RevitId == element.CategoryId);
            if (category == null)
            {
                return false;
            }

            // A category that has no model matching the element's ModelRevitId rejects the
            // element.
            CategoryModel? model = category?.Models.FirstOrDefault(m => m.Id == element.ModelRevitId);
            if (model == null)
            {
                return false;
            }

            bool failed = false;

            // Check Phase filte
            Filter[] phases = model?.Phases ?? [];
            // A group whose entries are all checked, or that is empty, lets every element through;
            // otherwise the element's id must match a checked entry. Example: phases {"1" checked,
            // "2" unchecked}: phase "1" passes, while "2" and an unlisted "3" fail.
            if (phases.Any(a => !a.Checked)
                && !(phases.FirstOrDefault(f => f.Id == element.CreatedPhaseId)?.Checked ?? false))
            {
                failed = true;
            }
            if (failed)
            {
                return false;
            }
            // Check Workset filter
            Filter[] worksets = model?.Worksets ?? [];
            // Same rule as the phase check, keyed on WorksetId.
            if (worksets.Any(a => !a.Checked)
                && !(worksets.FirstOrDefault(f => f.Id == element.WorksetId)?.Checked ?? false))
            {
                failed = true;
            }
            if (failed)
            {
                return false;
            }
            // Check Design option filter
            Filter[] designOptions = model?.DesignOptions ?? [];
            // Same all-checked shortcut as the other groups; only when some option is unchecked
            // does the element's design option decide.
            if (designOptions.Any(a => !a.Checked))
            {
                // An element with no design option passes only when the "Main Model" entry "0"
                // is checked.
                if (element.DesignOptionId == null)
                {
                    if (!(designOptions.FirstOrDefault(d => d.Id == "0")?.Checked ?? false))
                    {
                        failed = true;
                    }
                }
                // Any other element passes only when its design option is listed and checked.
                else if (!(designOptions.FirstOrDefault(f => f.Id == element.DesignOptionId)?.Checked ?? false))
                {
                    failed = true;
                }

            }
            if (failed)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ElementType values not listed here map to null, which leaves RevitKind null.
        /// </summary>
        private string GetElementTypeDisplay(SyncElement element) => element.ElementType switch
        {
            ElementType.Element => "Instance",
            ElementType.Reference => "Reference",
            ElementType.Type => "Type",
            _ => null
        };
    }
}
