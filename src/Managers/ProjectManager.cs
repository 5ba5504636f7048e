/*
 * Connects a Revit document with a project record. Projects are loaded and saved through the model
 * accessor, and the Revit engine reads categories, parameters and elements out of the document.
 * Batches of sync elements, keyed by project id, go to the sync engine. Most methods await one
 * accessor call and copy its response code into a new response, so a failure usually ends the
 * method with that code. SyncElements resolves each element's model id to a project through the
 * accessor and leaves out elements whose lookup yields no project.
 */
using LAYER.Common;
using LAYER.Common.Logger;
using LAYER.Contracts;
using Autodesk.Revit.DB;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LAYER.Managers
{
    /// <summary>
    /// Manager for managing user model
    /// </summary>
    public class ProjectManager : BaseManager, IProjectManager
    {
        /// <summary>
        /// These dependencies are injected. The sync engine receives element batches keyed by
        /// project id, the Revit engine reads parameters and elements from a document, and the
        /// model accessor loads and saves project data.
        /// </summary>
        private ISyncEngine SyncEngine;
        private IRevitEngine RevitEngine;
        private IModelAccessor ModelAccessor;        

        /// <summary>
        /// Passes the input through the base class, then the sync engine, then the model accessor,
        /// each step receiving the previous step's result.
        /// </summary>
        public override string TestMe(string input)
        {
            input = base.TestMe(input);
            input = SyncEngine.TestMe(input);
            input = ModelAccessor.TestMe(input);
            return input;
        }

        /// <summary>
        /// Only stores the three dependencies; none is checked here, and the other methods call
        /// into them directly.
        /// </summary>
        public ProjectManager
        (
            ISyncEngine syncEngine,
            IRevitEngine revitEngine,
            IModelAccessor modelAccessor
        ) : base()
        {
            this.SyncEngine = syncEngine;
            this.ModelAccessor = modelAccessor;
            this.RevitEngine = revitEngine;
            
        }

        /// <summary>
        /// Gets all projects availble to the user
        /// </summary>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public async Task<Project[]> GetProjects(UserContext userContext)
        {
            // The accessor's result is turned into an array before it is returned.
            var projects = await this.ModelAccessor.GetUserProjects(userContext);
            return projects.ToArray();
        }

        /// <summary>
        /// Attaches selected categories into the Layer project and fetches all elements attached to it
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="document"></param>
        /// <param name="documentId"></param>
        /// <param name="categories"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public async Task<SyncResponse> AttachCategoriesToProject(UserContext userContext, Autodesk.Revit.DB.Document document, string documentId, Layer.Common.DataContracts.Category[] categories, string projectId)
        {
            // These are the seven spec types whose document formatting is recorded; each becomes
            // one UnitInfo in this order, so unitsArray holds seven entries.
            ForgeTypeId[] CommonDisplayUnits = new ForgeTypeId[]
            {
                    SpecTypeId.Length,
                    SpecTypeId.Area,
                    SpecTypeId.Volume,
					SpecTypeId.Angle,
                    SpecTypeId.Slope,
					SpecTypeId.Currency,
					SpecTypeId.MassDensity
            };

            // Everything below depends on loading the project first; a non-success code from this
            // lookup is returned as is at the end, without reading the document.
            var projectResponse = await this.ModelAccessor.GetProjectById(userContext, projectId);
            if (projectResponse.ResponseCode == ResponseCodeType.Success)
            {
                var saveProject = false;
                var project = projectResponse.Project;
                // Works on a list made from the connected models, or on an empty list when the
                // project has none; changes reach the project only when it is reassigned and saved
                // below.
                var models = project.ConnectedRevitModels?.ToList() ?? new List<RevitModel>();

                var units = document.GetUnits();
                var unitInfos = new List<UnitInfo>();

                foreach (var displayUnitType in CommonDisplayUnits)
                {

                    // The document's own format options give the unit, accuracy and rounding. For
                    // Length, the entry gets the spec label as Name, the label of the document's
                    // length unit as Unit and its Accuracy value as text.
                    FormatOptions formatOptions = units.GetFormatOptions(displayUnitType);

                    string displayUnitSymbol = "";
                    string name = LabelUtils.GetLabelForSpec(displayUnitType);
                    var symbolType = formatOptions.GetSymbolTypeId();
                    ForgeTypeId EmptyUnitSymbolTypeId = new ForgeTypeId(String.Empty);
                    // A symbol label is taken only when the options accept the symbol and it
                    // differs from the id built just above; otherwise Symbol stays an empty
                    // string.
                    if (formatOptions.IsValidSymbol(symbolType) && symbolType != EmptyUnitSymbolTypeId)
                    {
                        displayUnitSymbol = LabelUtils.GetLabelForSymbol(symbolType);
                    }

                    unitInfos.Add(new UnitInfo
                    {
                        Name = name,
                        Unit = LabelUtils.GetLabelForUnit(formatOptions.GetUnitTypeId()),
                        Symbol = displayUnitSymbol,
                        Accuracy = formatOptions.Accuracy.ToString(),
                        Rounding = formatOptions.RoundingMethod.ToString()
                    });
                }

                var unitsArray = unitInfos.ToArray();


                // An existing entry for this document always has its name, display unit name and
                // units refreshed, and it marks the project for saving even when nothing differs.
                var refModel = models.FirstOrDefault(x => x.Id == documentId);
                if (refModel != null)
                {
					refModel.Name = document.GetModelName();
					refModel.UnitType = document.GetDisplayUnitName();
                    refModel.Units = unitsArray;
                    saveProject = true;
                }

                // The project's deprecated model id becomes a regular connected-model entry with
                // this document's name and units; the Any check keeps a later run from adding it
                // twice.
                if (!String.IsNullOrWhiteSpace(project.DeprecatedRevitId) && !models.Any(x => x.Id == project.DeprecatedRevitId))
                {
                    models.Add(new RevitModel
                    {
                        ForceSync = false,
                        Id = project.DeprecatedRevitId,
						Name = document.GetModelName(),
						UnitType = document.GetDisplayUnitName(),
                        Units = unitsArray
                    });
                    saveProject = true;
                }
                
                // The current document is added only when its id is non-blank and has no entry
                // yet, so with the refresh above a non-blank documentId is always in the list
                // before saving.
                if (!String.IsNullOrWhiteSpace(documentId) && !models.Any(x => x.Id == documentId))
                {
                    models.Add(new RevitModel
                    {
                        ForceSync = false,
                        Id = documentId,
						Name = document.GetModelName(),
						UnitType = document.GetDisplayUnitName(),
                        Units = unitsArray
                    });
                    saveProject = true;
                }

                // The project is written back only if an entry was refreshed or added, and the
                // returned project replaces the local one, so the membership check below sees the
                // saved state.
                if (saveProject == true)
                {
                    project.ConnectedRevitModels = models.ToArray();
                    project = await this.UpdateProject(userContext, project);
                }

                //Get Parameter within categories and save them to categories parameter list
                foreach (var category in categories)
                {
                    // RevitId is parsed as an integer category id, so a null or non-numeric value
                    // throws here; the parameters are stored on the same category objects that are
                    // later passed to SaveCategories.
                    category.Parameters = this.RevitEngine.GetParametersForCategory(document, Int32.Parse(category.RevitId));
                }

                
                // Element sync happens only when the saved project lists this document. Otherwise,
                // for example when documentId is blank, the method answers Unauthorized, even
                // though any project save above has already happened.
                if (project.ConnectedRevitModels != null && project.ConnectedRevitModels.ToList().Any(x => x.Id == documentId))
                {
                    // This query is lazy: the document's elements are read only when the loop
                    // below enumerates it, which comes after the categories were saved
                    // successfully.
                    var categoryElements = categories.ToList().SelectMany(cat => RevitEngine.GetElementsForCategory(document, Int32.Parse(cat.RevitId)));
                    // Categories are saved under the project path before any element is sent. A
                    // failed save returns its code and sends no elements, and the project update
                    // above stays in place.
                    var categoriesResponseCode = await this.ModelAccessor.SaveCategories(userContext, $"projects/{projectId}", categories, documentId);
                    if (categoriesResponseCode != ResponseCodeType.Success)
                    {
                        return new SyncResponse
                        {
                            ResponseCode = categoriesResponseCode
                        };
                    }

                    var allElements = new Dictionary<string, SyncElement[]>();
                    var syncElements = new List<SyncElement>();

                    foreach (var element in categoryElements)
                    {
                        // Every element of the chosen categories is sent as an Add tagged with
                        // this document's id.
                        var syncElement = element.GetSyncElement(documentId);
                        syncElement.SyncType = SyncType.Add;
                        syncElements.Add(syncElement);
                    }
                    // The whole set goes under the loaded project's id, not the projectId
                    // argument, as one batch to the sync engine.
                    allElements.Add(project.Id, syncElements.ToArray());

                    var sendResponse = await this.SyncEngine.SaveElements(userContext, allElements);

                    return new SyncResponse
                    {
                        ResponseCode = sendResponse.ResponseCode
                    };
                }
                else
                {
                    return new SyncResponse
                    {
                        ResponseCode = ResponseCodeType.Unauthorized
                    };
                }
            }

            return new SyncResponse
            {
                ResponseCode = projectResponse.ResponseCode
            };
        }

        /// <summary>
        /// Updates the project provided
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        public Task<Project> UpdateProject(UserContext userContext, Project project)
        {
            // AttachCategoriesToProject treats the project returned here as the saved state.
            return this.ModelAccessor.UpdateProject(userContext, project);
        }

        /// <summary>
        /// Gets all projects connected to the given revit model document id
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public Task<GetProjectResponse> GetProjectByRevitDocumentId(UserContext userContext, string documentId)
        {
            return this.ModelAccessor.GetProjectByRevitDocumentId(userContext, documentId);
        }

        /// <summary>
        /// Gets the second projects which you are connected to either a revit model or a datalink model
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public Task<GetProjectResponse> GetRelatedProjects(UserContext userContext, string fileName)
        {
            return this.ModelAccessor.GetRelatedProjects(userContext, fileName);
        }

        /// <summary>
        /// Updates a user document within the project's userlinkpath
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="projectId"></param>
        /// <param name="elementId"></param>
        /// <param name="elementExternalId"></param>
        /// <param name="modelRevitId"></param>
        /// <returns></returns>
        public async Task UpdateUserLinkPath(UserContext userContext, string projectId, string elementId, string elementExternalId, string modelRevitId)
        {
            // A null project id makes this call do nothing; an empty string is still passed on.
            if (projectId != null) 
            {
                await this.ModelAccessor.UpdateUserLinkPath(userContext, projectId, elementId, elementExternalId, modelRevitId);
            }
            
        }

        /// <summary>
        /// Gets all categories for the user
        /// </summary>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public Task<string[]> GetCategories(UserContext userContext)
        {
            return this.ModelAccessor.GetCategories(userContext);
        }

        /// <summary>
        /// Gets all categories attached to a project
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public Task<ProjectCategoriesResponse> GetProjectCategories(UserContext userContext, string projectId)
        {
            return this.ModelAccessor.GetProjectCategories(userContext, projectId);
        }

        /// <summary>
        /// Get project elements by project id
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public async Task<ProjectElementsResponse> GetProjectElements(UserContext userContext, string projectId)
        {
            var response = await this.ModelAccessor.GetProjectElements(userContext, projectId);
            if (response.ResponseCode == ResponseCodeType.Success)
            {
                // Elements with a non-empty RevitId go to Attached and the rest to NotAttached,
                // each ordered by Name. For example, A (RevitId 5), B (none) and C (RevitId 7)
                // give Attached [A, C] and NotAttached [B].
                var attached = response.Elements.Where(e => !String.IsNullOrEmpty(e.RevitId)).OrderBy(a => a.Name).ToArray();
                var notAttached = response.Elements.Where(e => String.IsNullOrEmpty(e.RevitId)).OrderBy(a => a.Name).ToArray();

                return new ProjectElementsResponse
                {
                    Attached = attached,
                    NotAttached = notAttached,
                    ResponseCode = ResponseCodeType.Success
                };
            }

            // On any other code, the response carries only that code, and both lists stay unset.
            return new ProjectElementsResponse
            {
                ResponseCode = response.ResponseCode
            };
        }

        /// <summary>
        /// Updates all project related to a revit model 
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<SyncResponse> SyncElements(UserContext userContext, SyncRequest request)
        {
            // A missing request or element list counts as nothing to sync: it reports Success
            // without calling the sync engine.
            if(request == null || request.Elements == null)
            {
                return new SyncResponse
                {
                    ResponseCode = ResponseCodeType.Success
                };
            }

            var projectDictionary = new Dictionary<string, SyncElement[]>();
            // Each distinct model id costs one project lookup, however many elements share it.
            var documentIds = request.Elements.Select(a => a.ModelRevitId).Distinct().ToArray();

            foreach (var documentId in documentIds)
            {
                var response = await this.ModelAccessor.GetProjectByRevitDocumentId(userContext, documentId);
                // Failed stops the whole sync before anything is sent, so elements already grouped
                // for earlier documents are dropped too. Any other non-success code only skips
                // this document's elements.
                switch (response.ResponseCode)
                {
                    case ResponseCodeType.Failed:
                        Logger.Log($"Failed to sync, document id {documentId} not attached to a project", System.Diagnostics.TraceEventType.Verbose);
                        Logger.IntercomLog($"Failed to sync, document id {documentId} not attached to a project", documentId, IntercomEvent.SyncFailed);
                        return new SyncResponse() { ResponseCode = ResponseCodeType.Failed };
                    case ResponseCodeType.Success:
                        break;
                    default:
                        continue;
                }

                var elements = request.Elements.Where(a => a.ModelRevitId == documentId).ToArray();

                // Elements of several documents that resolve to the same project are merged into
                // one array. For example, ids A and B both resolving to project P, with two and
                // one elements, give P three elements.
                if (response.Project != null)
                {
                    if (projectDictionary.ContainsKey(response.Project.Id))
                    {
                        var syncElements = projectDictionary[response.Project.Id].ToList();
                        syncElements.AddRange(elements);
                        projectDictionary[response.Project.Id] = syncElements.ToArray();
                    }
                    else
                    {
                        projectDictionary.Add(response.Project.Id, elements);
                    }
                }

            }

            // The batch is sent even when every document was skipped, in which case the dictionary
            // is empty.
            var sendResponse = await this.SyncEngine.SaveElements(userContext, projectDictionary);

            return new SyncResponse
            {
                ResponseCode = sendResponse.ResponseCode
            };
        }

        /// <summary>
        /// Attaches elements to the given Layer project
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="projectId"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public async Task<SyncResponse> AttachElementsToLayer(UserContext userContext, string projectId, LinkElement[] elements, string modelRevitId)
        {
            // A null array fails at once; an empty array still goes through both the mapping save
            // and the sync call with no entries.
            if (elements == null)
            {
                return new SyncResponse
                {
                    ResponseCode = ResponseCodeType.Failed
                };
            }

            // Each link element maps its MapId to its RevitId within the given model, and these
            // mappings are saved before any sync element is built.
            var mappings = elements.Select(e => new ElementMapping
            {
                ElementId = e.MapId,
                RevitId = e.RevitId,
                ModelRevitId = modelRevitId
            }).ToArray();

            var response = await this.ModelAccessor.SaveElementMappings(userContext, projectId, mappings);
            if (response.ResponseCode == ResponseCodeType.Success)
            {
                var projectDict = new Dictionary<string, SyncElement[]>();
                var syncElements = new List<SyncElement>();

                foreach (var element in elements)
                {
                    // One awaited lookup per element finds every project element already carrying
                    // the same RevitId; all but this element's own MapId get detached. For
                    // example, MapId m1 with RevitId 42, where m1 and m2 both carry 42, yields
                    // Modify for m1 and Unattach for m2.
                    var otherElements = (await this.ModelAccessor.GetProjectElementsWithRevitId(userContext, projectId, element.RevitId)).ElementIds
                                    .Where(x => x != element.MapId);

                    // The attached element is sent as a Modify with its full description, so the
                    // project entry takes this model's category, family, type, phase, option,
                    // workset and parameters.
                    syncElements.Add(new SyncElement
                    {
                        DocumentId = element.MapId,
                        CategoryId = element.CategoryId,
                        CategoryName = element.CategoryName,
                        TypeName = element.Name,
                        FamilyName = element.FamilyName,
                        RevitId = element.RevitId,
                        ModelRevitId = modelRevitId,
                        Parameters = element.Parameters,
                        CreatedPhaseId = element.CreatedPhaseId,
                        DesignOptionId = element.DesignOptionId,
                        WorksetId = element.WorksetId,
                        SyncType = SyncType.Modify
                    });


                    if (otherElements != null && otherElements.Any())
                    {
                        // Unattach entries carry only the document id and the sync type.
                        syncElements.AddRange(otherElements.Select(x => new SyncElement { DocumentId = x, SyncType = SyncType.Unattach }));
                    }
                }
                
                // All entries go to the sync engine in one batch under projectId; a failed mapping
                // save returns its code and sends nothing.
                projectDict.Add(projectId, syncElements.ToArray());

                var sendResponse = await this.SyncEngine.SaveElements(userContext, projectDict);
                return new SyncResponse
                {
                    ResponseCode = sendResponse.ResponseCode
                };
            }
            else
            {
                return new SyncResponse
                {
                    ResponseCode = response.ResponseCode
                };
            }
        }

        /// <summary>
        /// Returns AppConfig data
        /// </summary>
        /// <returns></returns>
        public AppConfig GetAppConfig()
        {
            return this.ModelAccessor.GetAppConfig();
        }

        /// <summary>
        /// Gets all parameter changes acceptable pending UI
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="projectId"></param>
        /// <param name="modelRevitId"></param>
        /// <returns></returns>
        public Task<ParameterChange[]> GetParameterChanges(
            UserContext userContext, 
            string projectId,
            string modelRevitId)
        {
            // Selects the pending Revit parameter-update log entries for this project and model;
            // SaveParameterChanges later sets the stage of the entries the caller checks or
            // discards.
            var logSearchCriteria = new LogSearchCriteria
            {
                MethodType = MethodType.RevitParamUpdated,
                StageType = StageType.Pending,
                ModelRevitId = modelRevitId,
                ProjectId = projectId
            };

            return this.ModelAccessor.SearchProjectLogs(userContext, logSearchCriteria);
        }

        /// <summary>
        /// Saves parameter logs into database
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="projectId"></param>
        /// <param name="parameterChanges"></param>
        /// <param name="discardChanges"></param>
        /// <returns></returns>
        public async Task<SyncResponse> SaveParameterChanges(
            UserContext userContext,
            string projectId,
            ParameterChange[] parameterChanges,
            bool discardChanges)
        {
            // Checked entries become Accepted. Entries not checked become Rejected only when
            // discardChanges is true, and otherwise keep their stage. Every entry, changed or not,
            // is sent to UpdateParameterLogs.
            foreach (var parameterChange in parameterChanges)
            {
                if (parameterChange.Checked != true && discardChanges == true)
                {
                    parameterChange.Stage = StageType.Rejected;
                }
                else if (parameterChange.Checked == true)
                {
                    parameterChange.Stage = StageType.Accepted;
                }
            }
            var response = await this.ModelAccessor.UpdateParameterLogs(userContext, projectId, parameterChanges);
            return new SyncResponse
            {
                ResponseCode = response.ResponseCode
            };
        }
    }
}
