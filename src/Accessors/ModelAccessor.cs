/*
 * Reads and writes one user's project data in a Firestore database over its REST API, and also
 * calls a few cloud functions to look projects up or report sync events. Public methods list
 * projects, merge category documents, page through elements, mappings and parameter documents, run
 * structured queries over elements and logs, and commit element, mapping, parameter and log
 * changes. Request bodies are anonymous objects in Firestore's typed value format, built by
 * private builder methods and sent either as single calls or through BatchWrite. The paging
 * methods share one loop: rebuild the URL from a fixed base plus the last nextPageToken, and stop
 * when a page yields no token. The only instance state is the path helper given to the constructor
 * and the fixed batch size, so calls share nothing else and each opens its own HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Layer.Common.DataContracts.Firestore;
using LAYER.Common;
using LAYER.Common.Logger;
using LAYER.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LAYER.Accessors
{
    /// <summary>
    /// Reads and writes project, category, element, mapping and log documents through the Firestore
    /// REST API. Every call opens its own HttpClient and sends the user's token as a bearer header.
    /// </summary>
    public sealed class ModelAccessor : BaseAccessor, IModelAccessor
    {
        /// <summary>
        /// Set once by the constructor and read when building collection paths for projects,
        /// categories, elements, mappings, logs and parameters. Being internal and not readonly,
        /// other code in the assembly can replace it. Some methods below join "/projects/" into
        /// their URLs directly and do not ask the helper, so the two must agree on where projects
        /// live.
        /// </summary>
        internal IFirestorePaths PathHelper;

        /// <summary>
        /// Passes the input straight to the base class implementation and adds no behaviour of its
        /// own.
        /// </summary>
        public override string TestMe(string input)
        {
            return base.TestMe(input);
        }

        /// <summary>
        /// This is the most writes sent in one commit request. BatchWrite splits larger lists into
        /// pages of this size, so 250 writes become 3 commits of 100, 100 and 50.
        /// </summary>
        private readonly int BatchWriteThreshold = 100;

        /// <summary>
        /// The helper is stored without a null check, so a null helper only shows up later, as an
        /// exception from the first method that builds a path with it.
        /// </summary>
        public ModelAccessor(IFirestorePaths pathHelper)
        {
            PathHelper = pathHelper;
        }

        /// <summary>
        /// Returns the user's active projects, sorted by name. The project ids are collected from
        /// every page first, then each project is fetched one at a time. Projects that fail to load
        /// or come back empty are left out and do not cause an error.
        /// </summary>
        public async Task<Project[]> GetUserProjects(UserContext userContext)
        {
            // projects collects the loaded Project objects and projectIds the ids gathered from
            // every page; the two phases run one after the other, listing first and loading
            // second.
            var projects = new List<Project>();
            var projectIds = new List<string>();
            using (var client = new HttpClient())
            {
                // The fields parameter trims each returned document to its name and fields and
                // keeps nextPageToken in the envelope; %2C is an escaped comma. pageSize=300 caps
                // how many user-project link documents one page holds, so 650 links arrive as
                // pages of 300, 300 and 50.
                var url = Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/users/" + userContext.LocalId + "/projects" 
                          + "?pageSize=300&fields=documents(fields%2Cname)%2CnextPageToken";
                // DefaultRequestHeaders travel with every request sent on this client, so adding
                // the bearer header once covers every page of the loop below.
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                bool end = false;
                string pageToken = null;
                // Paging stops when a page comes back with no nextPageToken. UserPageList also
                // returns no token when the response is an error, so a failed page ends the loop
                // and does not retry it.
                while (!end)
                {
                    // The page URL is rebuilt from the unchanged base on each pass, so the query
                    // carries only the current pageToken and never an earlier one; the first pass
                    // sends the base URL with no token at all.
                    string listUrl = string.Copy(url);
                    if (!string.IsNullOrEmpty(pageToken))
                    {
                        listUrl += "&pageToken=" + pageToken;
                    }

                    // Item1 is the next page token, or null on the last or failed page, and Item2
                    // holds the project ids of the active links found on that page.
                    Tuple<string, string[]> response =
                        await this.UserPageList(client, new Uri(listUrl)).ConfigureAwait(false);
                    string newToken = response.Item1;
                    end = string.IsNullOrEmpty(newToken);
                    pageToken = newToken;
                    projectIds.AddRange(response.Item2);
                }
            }

            // Each project is loaded with its own request inside GetProjectById, one after
            // another, so 20 linked projects mean 20 further round trips after the listing is
            // done.
            foreach (string projectId in projectIds)
            {
                var resProject = await this.GetProjectById(userContext, projectId).ConfigureAwait(false);
                // A project that returns 401, 404 or any other non-200 status comes back with a
                // non-Success code and is dropped here rather than failing the whole list.
                if (resProject.ResponseCode == ResponseCodeType.Success &&
                    resProject.Project != null)
                {
                    projects.Add(resProject.Project);
                }
            }

            // OrderBy uses the default string comparer on Name, so a project whose Name is null is
            // placed before every project with a name.
            return projects.OrderBy(a => a.Name).ToArray();
        }

        /// <summary>
        /// Merges the model's categories into the project's category documents and writes them all
        /// in one batch. The batch holds three kinds of category: ones on both sides, which get
        /// this model's entry replaced or appended; ones only in the model, which are added; and
        /// server categories that no longer exist in the model, which get this model's entry
        /// stripped. Nothing is written if the first category list request does not return 200;
        /// that status, or the worst status of the commits, is returned.
        /// </summary>
        public async Task<ResponseCodeType> SaveCategories(UserContext userContext, string projectPath,
            Category[] modelCategories, string modelRevitId)
        {
            // This prefix makes each write's document name a full resource name, as a commit
            // needs: root + "/" + projectPath + "/categories/" + RevitId. Because projectPath is
            // joined right after the root, it must be the path below the root, not a full resource
            // name.
            string url = Configuration.FirestoreRootPath + "/";
            // projectId feeds PathHelper.CategoriesPath and the parameter write paths, while
            // projectPath names the category documents, so both values must refer to the same
            // project.
            string projectId = StringUtility.LastSplit(projectPath, '/');
            // One local timestamp is taken up front and reused for every category and parameter
            // write, so all documents touched by one call carry the same updatedAt or createdAt
            // value.
            var now = DateTime.Now;
            var projectCategories = new List<Category>();
            using (var client = new HttpClient())
            {
                // The list request sets no pageSize and follows no nextPageToken, so only the
                // categories on the first page returned are read and merged.
                var parentUrl = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" + PathHelper.CategoriesPath(projectId));
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                // A non-200 status here skips the merge and every write; control drops to the
                // HandleHttpResponseMessage call at the end of the using block.
                var parentResponse = await client.GetAsync(parentUrl).ContinueWithLogging(parentUrl);
                if (parentResponse.StatusCode == HttpStatusCode.OK)
                {
                    var parentContent = await parentResponse.Content.ReadAsStringAsync();
                    var parentDoc = JToken.Parse(parentContent);

                    // Categories without a revitId are left out of projectCategories. Because of
                    // that, the "only in model" test below treats them as absent, and a model
                    // category whose revitId matches one of them would be written as new.
                    if (parentDoc["documents"] != null)
                    {
                        foreach (var doc in parentDoc["documents"])
                        {
                            if (!string.IsNullOrWhiteSpace(doc.GetFieldValue<string>("revitId")))
                            {
                                // BuildCategroyFromToken reads Models from modelRevitIds, so each
                                // kept server category carries its current per-model entries for
                                // the merge below.
                                projectCategories.Add(BuildCategroyFromToken(doc));
                            }
                        }
                    }

                    // Keeps only the server categories that the model also has. Matching is by
                    // RevitId.
                    var serverCategories = projectCategories.Where(a => modelCategories.Any(b => b.RevitId == a.RevitId)).ToList();
                    // Collects the merged form of each category found on both sides. These keep
                    // the server's DocumentId, Name and RevitId, but take Parameters from the
                    // model category.
                    var addedCategories = new List<Category>();
                    // Example with modelRevitId B: a server category listing models [A, B] becomes
                    // [A, B'], where B' is the model's entry for B; if the server lists only [A],
                    // the result is [A, B'] with B' appended at the end.
                    foreach (var serverCat in serverCategories)
                    {
                        // FirstOrDefault takes the first model category with this RevitId, so
                        // later model categories sharing that RevitId do not take part in the
                        // merge.
                        var modelCategory = modelCategories.FirstOrDefault(a => a.RevitId == serverCat.RevitId);
                        // This is null when the model category has no entry for modelRevitId. In
                        // that case the null is stored or appended as it is.
                        var modelCat = modelCategory?.Models.FirstOrDefault(b => b.Id == modelRevitId);
                        // manipulate the list
                        var mCatList = serverCat?.Models?.ToList() ?? new List<CategoryModel>();

                        // if category exists in model model, modify
                        if (mCatList.FindIndex(m => m.Id == modelRevitId) > -1)
                        {
                            // manipulate list with new values
                            mCatList[mCatList.FindIndex(m => m.Id == modelRevitId)] = modelCat;
                        }
                        else
                        {
                            // add it to the array
                            mCatList.Add(modelCat);
                        }
                        
                        // add category to new array for serialization
                        addedCategories.Add(new Category()
                        {
                            DocumentId = serverCat.DocumentId,
                            Name = serverCat.Name,
                            RevitId = serverCat.RevitId,
                            Models = mCatList.ToArray(),
                            Parameters = modelCategory.Parameters,
                        });
                    }

                    // categories only in model
                    var missingCategories = modelCategories.Where(a => !projectCategories.Any(b => b.RevitId == a.RevitId)).Select(x => new Category()
                    {
                        DocumentId = null,
                        Models =  x.Models,
                        Name = x.Name,
                        RevitId = x.RevitId,
                        Parameters = x.Parameters
                    }).ToArray();

                    // Server categories that are missing from the model and that either have no
                    // Models list or still list this model. Those that still list the model are
                    // rewritten with its entry removed. The ones with no Models list are written
                    // with an empty one.
                    var existingUpdatedCategories =
                        projectCategories.Where(a => (a.Models == null || a.Models.Any(y => y.Id == modelRevitId)) && !modelCategories.Any(b => b.RevitId == a.RevitId)).Select(x =>
                        {
                            // A fresh Category is built so the filtered model list and copied
                            // fields form a new object; for example stored models [A, B] with
                            // modelRevitId B become [A].
                            var c = new Category()
                            {
                                DocumentId = x.DocumentId,
                                Name = x.Name,
                                RevitId = x.RevitId
                            };
                            // A null Models list becomes an empty array, so
                            // CreateCategoryModelsWriteObject receives a list it can enumerate and
                            // the stored modelRevitIds becomes an empty array.
                            c.Models = x.Models?.Where(y => y.Id != modelRevitId).ToArray() ?? new CategoryModel[0];
                            c.Parameters = x.Parameters;
                            return c;
                        }).ToArray();

                    // Parameter writes go right after the write for their category, so they land
                    // in the same commit page whenever the page boundary allows it.
                    var writes = new List<object>();

                    // The order is merged categories, then new ones, then stripped ones.
                    // BatchWrite pages the flat list in this order, so it decides which category
                    // writes share a commit.
                    foreach (var cat in addedCategories.Concat(missingCategories).Concat(existingUpdatedCategories))
                    {
                        // The document name is built from the category RevitId rather than from
                        // DocumentId. A category stored under some other id is therefore written
                        // to a second document.
                        var write = new
                        {
                            update = new
                            {
                                fields = new
                                {
                                    modelRevitIds = new
                                    {
                                        arrayValue = new
                                        {
                                            values = CreateCategoryModelsWriteObject(cat.Models)
                                            
                                        }
                                    },
                                    revitId = new { stringValue = cat.RevitId },
                                    name = new { stringValue = cat.Name },
                                    updatedAt = new { timestampValue = now },
                                    updatedBy = new { referenceValue = Configuration.FirestoreRootPath + "/users/" + userContext.LocalId },
                                },
                                name = url + projectPath + "/categories/" + cat.RevitId
                            },
                            updateMask = new
                            {
                                fieldPaths = new[]
                                {
                                    "modelRevitIds", "revitId", "name", "attached", "updatedAt", "updatedBy" 
                                },
                                
                            }
                        };

                        // The category write is added before its parameter writes, so if the
                        // 100-write page boundary falls between them the category goes out in the
                        // earlier commit.
                        writes.Add(write);
                        if (cat.Parameters != null)
                        {
                            // Each parameter becomes its own document under the category's
                            // parameters path. The category segment of that path is cat.RevitId,
                            // the same value that names the category document itself.
                            object[] projectCategoryParams = cat.Parameters.Select(p =>
                                CreateCategoryParamWriteObject(userContext.LocalId, now, projectId, cat.RevitId, p)).ToArray();
                            writes.AddRange(projectCategoryParams);
                        }
                    }

                    // All pages are sent even when an earlier one fails, and res holds one
                    // BatchResponse per page, for example three entries for 250 writes.
                    var res = await this.BatchWrite(userContext, writes.ToArray()); 
                    var resultCode = ResponseCodeType.Success;
                    if (res.Any(a => a.ResponseCode == ResponseCodeType.Unauthorized))
                    {
                        resultCode = ResponseCodeType.Unauthorized;
                    }

                    // Unauthorized is set first and Failed then overwrites it, so pages returning
                    // [Success, Unauthorized, Failed] give Failed, while [Success, Unauthorized]
                    // give Unauthorized.
                    if (res.Any(a => a.ResponseCode == ResponseCodeType.Failed))
                    {
                        resultCode = ResponseCodeType.Failed;
                    }

                    return resultCode;
                }

                // Maps the category list status: 401 gives Unauthorized and every other non-200
                // status, 403 included, gives Failed.
                return this.HandleHttpResponseMessage(parentResponse);
                    }
        }

        /// <summary>
        /// Uses the lookup cloud function to find the project linked to a Revit document id. 204
        /// counts as success with a null Project. 401 and 403 both map to Unauthorized. Any other
        /// status maps to Failed.
        /// </summary>
        public async Task<GetProjectResponse> GetProjectByRevitDocumentId(UserContext userContext, string documentId)
        {
            // No Authorization header is added, so the lookup function receives the user only
            // through the uid value in the query string.
            using (var client = new HttpClient())
            {
                // The query values are joined in without URL escaping, so ids that contain '&' or
                // '#' change the query.
                var projectIdLookupUrl = new Uri(Configuration.FirestoreCloudFunctions + "revitIdLookup?revitId=" + documentId + "&uid=" + userContext.LocalId);
                // GetAsync returns normally for error statuses, so every HTTP status reaches the
                // switch below; only transport failures throw here.
                var res = await client.GetAsync(projectIdLookupUrl).ConfigureAwait(false);
                switch (res.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                        return new GetProjectResponse
                        {
                            ResponseCode = ResponseCodeType.Unauthorized
                        };
                    // 204 means no project is linked to the document id. Callers get Success with
                    // Project left null and must check Project before using it.
                    case HttpStatusCode.NoContent:
                        return new GetProjectResponse()
                        {
                            ResponseCode = ResponseCodeType.Success
                        };
                    case HttpStatusCode.OK:

                        // parse response
                        dynamic content = JsonConvert.DeserializeObject(await res.Content.ReadAsStringAsync());
                        // The catch rethrows straight away, so an empty projects array or a
                        // failing GetProjectDocument (it calls EnsureSuccessStatusCode) reaches
                        // the caller as an exception.
                        try
                        {
                            // get the project
                            string returnedProjectId = content.projects[0].id;
                            // GetProjectDocument makes a second, field-masked request for the
                            // project and parses it. Only the first entry of projects is used, so
                            // further matches in the response are ignored.
                            return new GetProjectResponse()
                            {
                                Project = await this.GetProjectDocument(userContext, returnedProjectId),
                                ResponseCode = ResponseCodeType.Success
                            };
                        }
                        catch (Exception e)
                        {
                            throw;
                        }

                    // Statuses such as 400, 404 or 500 all end up here as Failed with no project
                    // attached.
                    default:
                        return new GetProjectResponse
                        {
                            ResponseCode = ResponseCodeType.Failed
                        };
                }
            }
        }

        /// <summary>
        /// Same lookup as GetProjectByRevitDocumentId, but by file name with version=2. It returns
        /// the raw project list instead of loading each project. Here 204 maps to NoContent, not
        /// Success.
        /// </summary>
        public async Task<GetProjectResponse> GetRelatedProjects(UserContext userContext, string fileName)
        {
            Logger.Log($"GetRelatedProjects called to get related projects", TraceEventType.Verbose);
            using (var client = new HttpClient())
            {
                // fileName passes through Uri.EscapeDataString, so reserved characters stay inside
                // the filename value; for example "A&B 1" is sent as "A%26B%201". The uid is
                // joined without escaping.
                var projectIdLookupUrl = new Uri(Configuration.FirestoreCloudFunctions + "revitIdLookup?uid=" + userContext.LocalId + "&filename=" + Uri.EscapeDataString(fileName) + "&version=2");
                Logger.Log($"GetRelatedProjects calling revitIdLookup function", TraceEventType.Verbose);
                // As with the lookup by document id, no bearer token is sent; the function sees
                // only the query string values.
                var res = await client.GetAsync(projectIdLookupUrl).ConfigureAwait(false);

                Logger.Log($"{nameof(GetRelatedProjects)} revitIdLookup status code {res.StatusCode}", TraceEventType.Verbose);
                switch (res.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                        return new GetProjectResponse
                        {
                            ResponseCode = ResponseCodeType.Unauthorized
                        };
                    // Returning NoContent here, instead of Success, lets callers tell "no related
                    // projects" apart from a list that was returned.
                    case HttpStatusCode.NoContent:
                        return new GetProjectResponse()
                        {
                            ResponseCode = ResponseCodeType.NoContent
                        };
                    case HttpStatusCode.OK:

                        // parse response
                        dynamic content = JsonConvert.DeserializeObject(await res.Content.ReadAsStringAsync());

                        // The dynamic projects value is turned back into JSON text and parsed into
                        // object[], so each entry stays a JSON token and is not bound to Project.
                        var projects = JsonConvert.DeserializeObject<object[]>(content.projects.ToString());
                        
                        // Only Projects is filled; Project stays null. Each entry is a JSON token,
                        // so callers must read its fields themselves rather than expect Project
                        // objects.
                        return new GetProjectResponse()
                        {
                            Projects = (object[])projects,
                            ResponseCode = ResponseCodeType.Success
                        };


                    default:
                        return new GetProjectResponse
                        {
                            ResponseCode = ResponseCodeType.Failed
                        };
                }
            }
        }
        /// <summary>
        /// Posts to the publish-completed function without an Authorization header, unlike
        /// PostModelDataOnlyAsync.
        /// </summary>
        public static async Task<HttpResponseMessage> PostRevitPublishCompletedAsync(string userId, string[] files, Guid uploadGroupId, string mainFileName)
        {
            // The anonymous object's property names become the JSON keys userId, files,
            // uploadGroupId and mainFileName. Json.NET writes the Guid as its hyphenated string
            // form.
            var body = new StringContent(JsonConvert.SerializeObject(new { userId, files, uploadGroupId, mainFileName }), Encoding.UTF8, "application/json");
            using (var client = new HttpClient())
            {
                var url = new Uri(Configuration.FirestoreCloudFunctions + "forge-revitPublishCompleted");
                // The response is returned without any status check. The client is disposed on
                // return, but the message stays readable because PostAsync buffers the response
                // content by default.
                return await client.PostAsync(url, body).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Serializes any data object as the JSON body, posts it with the user's bearer token to
        /// the data sync function, and hands back the raw response without checking its status.
        /// </summary>
        public static async Task<HttpResponseMessage> PostModelDataOnlyAsync(UserContext userContext, object data)
        {
            var body = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                var url = new Uri(Configuration.FirestoreCloudFunctions + "forge-revitDataSync");
                return await client.PostAsync(url, body).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Loads one project document. Anything other than 200 gives a null Project, with 401
        /// reported as Unauthorized and every other status as Failed.
        /// </summary>
        public async Task<GetProjectResponse> GetProjectById(UserContext userContext, string projectId)
        {
            using (var client = new HttpClient())
            {
                // The project document is read whole, with no field mask, so every stored field
                // comes back even though only six are mapped below.
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/projects/" +
                                  projectId);

                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                HttpResponseMessage response = await client.GetAsync(url).ContinueWithLogging(url).ConfigureAwait(false);
                // Only 200 counts as success, so an unknown project id, which Firestore answers
                // with 404, comes back as Failed.
                ResponseCodeType resultCode = this.HandleHttpResponseMessage(response);
                if (resultCode == ResponseCodeType.Success)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    // Two different "name" values meet here: Id comes from the document's resource
                    // name, while Name comes from the name field inside fields.
                    JToken document = JToken.Parse(content);
                    return
                        new GetProjectResponse
                        {
                            ResponseCode = ResponseCodeType.Success,
                            Project =  new Project()
                            {
                                Id = document["name"].ToString().LastSplit('/'),
                                Name = document.GetFieldValue<string>("name"),
                                DeprecatedRevitId = document.GetFieldValue<string>("revitId"),
                                ConnectedRevitModels = document.GetFieldValues<RevitModel>("connectedRevitModels")?.ToArray(),
                                ElementCount = document.GetFieldValue<int>("elementCount"),
                                Status = document.GetFieldValue<string>("status"),
                            }
                        };
                }

                return new GetProjectResponse
                {
                    Project = null,
                    ResponseCode = resultCode
                };
            }
        }
        
        /// <summary>
        /// Patches the project's connectedRevitModels map. The mask also lists revitId, but the
        /// body leaves it out, so Firestore deletes that field.
        /// </summary>
        public async Task<Project> UpdateProject(UserContext userContext, Project project)
        {
            // The mask limits the PATCH to these two fields, so name, status, elementCount and all
            // other project fields stay as stored.
            var updateMaskPathQueries = StringUtility.FieldUpdateMaskQueryParameter(new [] {"revitId", "connectedRevitModels"});
            // path is relative to the database root; SaveDocument prefixes it with the API base
            // URL and root path.
            var path = "projects/" + project.Id + "?" + updateMaskPathQueries;
            // connectedRevitModels is written as a map keyed by model Id and replaces the whole
            // stored map, so a model missing from project.ConnectedRevitModels is removed from the
            // document.
            var model = new
            {
                fields = new 
                {
                    connectedRevitModels = new 
                    {
                        mapValue = new
                        {
                            fields = CreateConnectedRevitModelMapWriteObject(project.ConnectedRevitModels)
                        }
                    },
                }
            };
            // The id returned by SaveDocument is not used and the caller's own project object is
            // handed back, so the result shows what was sent, not what the server holds. A 403
            // throws UnauthorizedAccessException from SaveDocument.
            await this.SaveDocument(userContext, path, model);
            return project;
        }

        /// <summary>
        /// Splits the project's categories into Revit categories, which have a revitId and at least
        /// one model, and other categories. Only the Revit ones get their parameter list loaded.
        /// </summary>
        public async Task<ProjectCategoriesResponse> GetProjectCategories(UserContext userContext, string projectId)
        {
            using (var client = new HttpClient())
            {
                //get categores
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/projects/" + 
                              projectId + 
                              "/categories?pageSize=500");

                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                // Only one page is requested and no nextPageToken is followed, so at most 500
                // category documents are read per call.
                var response = await client.GetAsync(url).ContinueWithLogging(url).ConfigureAwait(false);
                var code = this.HandleHttpResponseMessage(response);
                if (code == ResponseCodeType.Success)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var doc = JObject.Parse(content);

                    // RevitCategories is the list GetProjectElements uses to decide which elements
                    // to keep; every other category is returned in LayerCategories.
                    var revitCategories = new List<Category>();
                    var layerCategories = new List<Category>();
    
                    if (doc["documents"] != null)
                    {
                        var categoryDocuments = doc["documents"].ToArray();
                        foreach (var categoryDocument in categoryDocuments)
                        {   
                            var cat = this.BuildCategroyFromToken(categoryDocument);
                            // Example: revitId "123" with models [A] goes to revitCategories.
                            // revitId "123" with an empty or missing modelRevitIds array, or a
                            // document with no revitId, goes to layerCategories.
                            if (!string.IsNullOrWhiteSpace(cat.RevitId) && (cat.Models != null && cat.Models.Any()))
                            {
                                // This is one extra paged request per Revit category, made one
                                // after another.
                                cat.Parameters = await GetCategoryRevitParameters(userContext, projectId, cat.DocumentId);
                                revitCategories.Add(cat);
                            }
                            else
                            {
                                layerCategories.Add(cat);
                            }
                        }
                    }
                    // With no documents both arrays are empty rather than null; they are left null
                    // only when the list request failed.
                    return new ProjectCategoriesResponse
                    {
                        RevitCategories = revitCategories.ToArray(),
                        LayerCategories = layerCategories.ToArray(),
                        ResponseCode = code
                    };
                }

                return new ProjectCategoriesResponse
                {
                    ResponseCode = code
                };
            }
        }

        /// <summary>
        /// Reads the project's element mappings, following nextPageToken through every page. When
        /// a call fails, Mappings is null.
        /// </summary>
        public async Task<ElementMappingsResponse> GetProjectElementMappings(UserContext userContext, string projectId)
        {
            var resultCode = ResponseCodeType.Success;
            using (var client = new HttpClient())
            {
                var mappings = new List<ElementMapping>();
                string pageToken = null;
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                do
                {
                    // The URL is rebuilt each pass. With no token there is no "?" at all, because
                    // pageToken is the only query parameter, so the first page asks for the
                    // default page size.
                    var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" + 
                                      PathHelper.ProjectsPath() + "/" +
                                      projectId + 
                                      "/mappings" +
                                      (string.IsNullOrEmpty(pageToken) ? string.Empty : "?pageToken=" + pageToken));
                    var response =  await client.GetAsync(url).ContinueWithLogging(url);
                    // The body is read before the status is checked, so that error responses also get
                    // consumed.
                    var content = await response.Content.ReadAsStringAsync();
                    // A failure on any page ends the loop, and the mappings gathered from earlier
                    // pages are thrown away, since only the final code decides what is returned.
                    resultCode = this.HandleHttpResponseMessage(response);
                    if (resultCode == ResponseCodeType.Success)
                    {
                        var doc = JToken.Parse(content);
                        if (doc["documents"] != null)
                        {
                            foreach (var document in doc["documents"])
                            {
                                mappings.Add(new ElementMapping()
                                {
                                    ElementId = document.GetFieldValue<string>("elementId"),
                                    RevitId = document.GetFieldValue<string>("revitId"),
                                    ModelRevitId = document.GetFieldValue<string>("modelRevitId")
                                });
                            }
                        }

                        // Casting a missing nextPageToken to string yields null, which ends the
                        // do-while after the last page.
                        pageToken = (string)doc["nextPageToken"];
                    }
                } while (resultCode == ResponseCodeType.Success && !string.IsNullOrEmpty(pageToken));

                if (resultCode == ResponseCodeType.Success)
                {
                    return new ElementMappingsResponse()
                    {
                        ResponseCode = ResponseCodeType.Success,
                        Mappings = mappings.ToArray()
                    };
                }
            }
            
            return new ElementMappingsResponse()
            {
                ResponseCode = resultCode
            };
        }

        /// <summary>
        /// Builds every element create, update and delete write, plus the category parameter
        /// writes, and commits them as one batched set. With no writes it returns Success without
        /// making any request.
        /// </summary>
        public async Task<SaveElementsResponse> SaveElements(UserContext userContext, Element[] createElements, Element[] updateElements, Element[] deleteElements, SyncCategoryParameter[] createCategoryParams)
        {
            // A local timestamp shared by every write built in this call, so created and updated
            // stamps match across all elements, parameters and category parameters saved together.
            var date = DateTime.Now;
            var writes = new List<object>();
            if (createElements != null)
            {
                foreach (var element in createElements)
                {
                    // Each element write is followed by its parameter-values write, so the two sit
                    // next to each other in the flat list. They can still land in different
                    // commits: an element at index 99 and its values at index 100 go to commits 1
                    // and 2.
                    writes.Add(this.CreateNewElement(userContext.LocalId, date, element));
                    if (element.Parameters != null)
                    {
                        // The values document is named by element id under the parameter values
                        // path for element.CategoryId, so the element's CategoryId must be set for
                        // the values to land under the right category.
                        writes.Add(this.CreateParamsWriteObject(userContext.LocalId, element.ProjectId, element.Id, element.CategoryId, element.Parameters, date));
                    }
                }
            }

            if (updateElements != null)
            {
                foreach (var element in updateElements)
                {
                    writes.Add(this.CreateUpdateElement(userContext.LocalId, date, element));
                    if (element.Parameters != null)
                    {
                        writes.Add(this.CreateParamsWriteObject(userContext.LocalId, element.ProjectId, element.Id, element.CategoryId, element.Parameters, date));
                    }
                }
            }

            if (deleteElements != null)
            {
                foreach (var element in deleteElements)
                {
                    // Deleted elements still get their parameter-values write, so the values
                    // document is replaced in the same call that marks the element deleted.
                    writes.Add(this.CreateDeleteElement(userContext.LocalId, date, element));
                    if (element.Parameters != null)
                    {
                        writes.Add(this.CreateParamsWriteObject(userContext.LocalId, element.ProjectId, element.Id, element.CategoryId, element.Parameters, date));
                    }
                }
            }

            if (createCategoryParams != null)
            {
                foreach (var param in createCategoryParams)
                {
                    // Category parameter writes come last, after every element write, so with many
                    // elements they may go out in a later commit than the elements that use them.
                    writes.Add(this.CreateCategoryParamWriteObject(
                        userContext.LocalId, 
                        date, 
                        param.ProjectId, 
                        param.CategoryId,
                        param.Parameter));
                }
            }

            ResponseCodeType resultCode = ResponseCodeType.Success;
            // With nothing to write BatchWrite is skipped, which avoids its log line and keeps
            // resultCode at Success.
            if (writes.Count > 0)
            {
                BatchResponse[] batchResponses = await this.BatchWrite(userContext, writes.ToArray());
                if (batchResponses.Any(a => a.ResponseCode == ResponseCodeType.Unauthorized))
                {
                    resultCode = ResponseCodeType.Unauthorized;
                }

                // When both kinds of failure happen, Failed wins over Unauthorized because it is
                // checked second.
                if (batchResponses.Any(a => a.ResponseCode == ResponseCodeType.Failed))
                {
                    resultCode = ResponseCodeType.Failed;
                }
            }
            
            return new SaveElementsResponse()
            {
                ResponseCode = resultCode
            };
        }

        /// <summary>
        /// Returns the ids of project elements whose revitId equals the one given. Only revitId is
        /// selected, to keep the response small. Any exception, including one from a non-array
        /// error body, becomes Failed.
        /// </summary>
        public async Task<ElementQueryResponse> GetProjectElementsWithRevitId(UserContext userContext, string projectId, string revitId)
        {
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                List<string> elementIds = new List<string>();

                using (var client = new HttpClient())
                {
                    // The structured query reads the elements collection, keeps documents whose
                    // revitId equals the given value, and projects only revitId, so each result
                    // carries its document name and one field.
                    var query = new
                    {
                        structuredQuery = new
                        {
                            from = new object[] { new { collectionId = "elements" } },
                            where = new
                            {
                                fieldFilter = new
                                {
                                    field = new
                                    {
                                        fieldPath = "revitId"
                                    },
                                    op = "EQUAL",
                                    value = new
                                    {
                                        stringValue = revitId
                                    }
                                }
                            },
                            select = new
                            {
                                fields = new []
                                {
                                    new
                                    {
                                        fieldPath = "revitId",
                                    }
                                }.ToArray()
                            }
                        }
                    };
                    var requestBody = JsonConvert.SerializeObject(query);
                    // Running the query under the project path ":runQuery" limits the elements
                    // collection to that project.
                    var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" + this.PathHelper.ProjectsPath() + "/" + projectId + ":runQuery");
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                    // The request goes to runQuery as a POST with the query as JSON; the HTTP
                    // status is not checked before the body is parsed.
                    var response = await client.PostAsync(
                            url,
                            new StringContent(requestBody, Encoding.UTF8, "application/json"))
                        .ContinueWithLogging(url, query);

                    var content = await response.Content.ReadAsStringAsync();
                    var docList = JArray.Parse(content);

                    foreach (var doc in docList)
                    {
                        // runQuery can return entries without a document, for example a trailing
                        // result with only readTime, and those are skipped.
                        if (doc["document"] != null)
                        {
                            var name = doc["document"]["name"].Value<string>();
                            if (name != null)
                            {
                                // The element id is the last path segment of the document name;
                                // for example ".../projects/p1/elements/e42" gives "e42".
                                var id = name.Split('/').Last();
                                elementIds.Add(id);
                            }
                        }
                    }

                    stopwatch.Stop();
                    // Success with an empty ElementIds array means the query ran and matched no
                    // element.
                    return new ElementQueryResponse
                    {
                        ResponseCode = ResponseCodeType.Success,
                        ElementIds = elementIds.ToArray()
                    };
                }
            }
            catch (Exception e)
            {
                // The error is logged twice, once to the general log and once as an exception
                // event tagged with the project id; both messages carry the project id and
                // revitId.
                Logger.Log("Fetching all elements for project " + projectId + " with revitId " + revitId + " threw an error.", TraceEventType.Error, e);
                Logger.IntercomLog("Fetching all elements for project " + projectId + " with revitId " + revitId + " threw an error.", projectId, IntercomEvent.Exception, e);
                return new ElementQueryResponse()
                {
                    ResponseCode = ResponseCodeType.Failed
                };
            }
        }

        /// <summary>
        /// Loads every element of the project in pages of 5000. It then keeps only the elements
        /// whose CategoryId belongs to one of the project's Revit categories.
        /// </summary>
        public async Task<ElementsResponse> GetProjectElements(UserContext userContext, string projectId)
        {
            try
            {
                // Categories are loaded first. That call makes one extra request per Revit
                // category for its parameters before any element page is fetched.
                var categories = await this.GetProjectCategories(userContext, projectId);
                // If the category call fails, RevitCategories is null. This line then throws, and
                // the catch returns Failed.
                var catIds = categories.RevitCategories.Select(a => a.RevitId).ToList();
                var elements = new List<Element>();
                Element[] filteredElements = null;
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                using (var client = new HttpClient())
                {
                    //get elements
                    string query = StringUtility.FieldMaskQueryParameter(new[] { "revitId", "modelRevitId", "category",  "categoryId", "categoryLabel", "name" });
                    // The field mask keeps only the six listed fields of each element, and the
                    // fields parameter trims the envelope to documents and nextPageToken.
                    // pageSize=5000 asks for up to 5000 elements per page.
                    var url = Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" +
                                      PathHelper.ProjectsPath() + "/" +
                                      projectId + 
                                      "/elements?" + 
                                      query + 
                                      "&pageSize=5000" +
                                      "&fields=documents(fields%2Cname)%2CnextPageToken";


                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                    Boolean end = false;
                    String pageToken = null;
                    while (!end)
                    {
                        string iterationurl = String.Copy(url);
                        if (!String.IsNullOrEmpty(pageToken))
                        {
                            iterationurl += "&pageToken=" + pageToken;
                        }

                        // Every page is fetched on the same client, so the bearer header added
                        // once applies to each request.
                        Tuple<string, Element[]> response = await this.PageList(client, new Uri(iterationurl), projectId);
                        string newToken = response.Item1;
                        end = string.IsNullOrEmpty(newToken);
                        pageToken = newToken;
                        // All pages are held in memory before filtering; for example 12000
                        // elements arrive as pages of 5000, 5000 and 2000.
                        elements.AddRange(response.Item2);
                    }

                    // Elements with a null CategoryId, or whose category is not a Revit category,
                    // are dropped.
                    filteredElements = elements.Where(a => catIds.Contains(a.CategoryId)).ToArray();
                }
                stopwatch.Stop();
                
                // Filtering compared each element's CategoryId with the Revit categories' RevitId
                // values, not their DocumentIds, so an element whose CategoryId holds a category
                // document id is left out of Elements.
                return new ElementsResponse()
                {
                    ResponseCode = ResponseCodeType.Success,
                    Elements = filteredElements
                };
            }
            catch (Exception e)
            {
                Logger.Log("Fetching all elements for project " + projectId + " threw an error.", TraceEventType.Error, e);
                Logger.IntercomLog("Fetching all elements for project " + projectId + " threw an error.", projectId, IntercomEvent.Exception, e);
                return new ElementsResponse()
                {
                    ResponseCode = ResponseCodeType.Failed
                };
            }
        }

        /// <summary>
        /// Sets the user's revitLocation for the given project and element. The mask names only
        /// revitLocation, so only that field is changed.
        /// </summary>
        public async Task UpdateUserLinkPath(UserContext userContext, string projectId, string elementId, string elementExternalId, string modelRevitId)
        {
            using (var client = new HttpClient())
            {
                // The query names only revitLocation as the mask, so the rest of the user document
                // is untouched while the whole revitLocation map is replaced by the body.
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/users/" + 
                                  userContext.LocalId +
                                  "?updateMask.fieldPaths=revitLocation");

                object body = null;
                // With no elementId, revitLocation keeps only the project, with null element ids.
                if (string.IsNullOrEmpty(elementId))
                {
                    // This map holds only projectId, elementId and externalId, so any
                    // modelRevitId, clientType, havePlatformOpened or updatedAt entries stored
                    // earlier are dropped from revitLocation.
                    body = new
                    {
                        fields = new
                        {
                            revitLocation = new
                            {
                                mapValue = new
                                {
                                    fields = new
                                    {
                                        projectId = new
                                        {
                                            stringValue = projectId,
                                        },
                                        elementId = new
                                        {
                                            nullValue = (object)null
                                        },
                                        externalId = new 
                                        {
                                            nullValue = (object)null
                                        }
                                    }
                                }
                            }
                        }
                    };
                }
                else
                {
                    // Here the timestamp is DateTime.UtcNow, unlike the local DateTime.Now used by
                    // the batch writers. havePlatformOpened is set to false on each such update.
                    body = new
                    {
                        fields = new
                        {
                            revitLocation = new
                            {
                                mapValue = new
                                {
                                    fields = new
                                    {
                                        projectId = new
                                        {
                                            stringValue = projectId,
                                        },
                                        elementId = new
                                        {
                                            stringValue = elementId
                                        },
                                        externalId = new 
                                        {
                                            stringValue = elementExternalId
                                        },
                                        modelRevitId = new 
                                        {
                                            stringValue = modelRevitId
                                        },
                                        clientType = new
                                        {
                                            stringValue = "revit",

                                        },
                                        havePlatformOpened = new
                                        {
                                            booleanValue = false,
                                        },
                                        updatedAt = new
                                        {
                                            timestampValue = DateTime.UtcNow,
                                        }
                                    }   
                                }
                            },
                        }
                    };
                }
                
                // The body object is serialized once here and the same object is passed to
                // ContinueWithLogging below.
                StringContent content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                var response = await client.PatchAsync(url, content).ContinueWithLogging(url, body);
                // Only 403 raises an exception. Other failure statuses are ignored without notice.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new UnauthorizedAccessException();
                }
            }
        }

        /// <summary>
        /// Reads the includedCategories list from config/dev without an auth header. The indexer
        /// chain throws if any of those fields is missing.
        /// </summary>
        public async Task<string[]> GetCategories(UserContext userContext)
        {
            using (var client = new HttpClient())
            {
                // No Authorization header is added, so this read depends on the config document
                // being readable without a token.
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/config/dev");
                var content = await (await client.GetAsync(url)).Content.ReadAsStringAsync();
                var cats = (JArray)JToken.Parse(content)["fields"]["includedCategories"]["arrayValue"]["values"];
                var result = new List<string>();
                // Names come back in the order the stored array holds them.
                foreach (var item in cats)
                {
                    result.Add(item["stringValue"].Value<string>());
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Checks, with a single batchGet, which of the given element ids exist in the project. The
        /// result comes in the order of the response entries, one for each id.
        /// </summary>
        public async Task<ElementExistResponse[]> ProjectElementsExist(UserContext userContext, string projectId, string[] elementIds)
        {
            // batchGet is posted to the database root. The fields mask keeps each found document's
            // name and fields, plus the names listed as missing.
            var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + ":batchGet?fields=found(fields%2Cname)%2Cmissing");

            using (var client = new HttpClient())
            {
                //batch to check
                List<string> documentPaths = new List<string>();
                // Each path is a resource name below the root, such as
                // root/projects/p1/elements/e1, as batchGet expects. The projects segment is fixed
                // here and not taken from PathHelper.
                foreach (var elementId in elementIds)
                {
                    documentPaths.Add(
                        Configuration.FirestoreRootPath + "/projects/" +
                        projectId +
                        "/elements/" +
                        elementId);
                }

                // Serializes as {"documents": [...]} with one path per requested id.
                var documents = new
                {
                    documents = documentPaths
                };

                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                var response = await client.PostAsync(url, new StringContent(
                        JsonConvert.SerializeObject(documents), Encoding.UTF8, "application/json"))
                    .ContinueWithLogging(url, documents);

                var content = await response.Content.ReadAsStringAsync();
                var docList = JArray.Parse(content);
                var result = new List<ElementExistResponse>();

                // Each entry of the response array holds either found or missing; an entry with
                // neither is skipped and adds nothing to the result.
                foreach (var doc in docList)
                {
                    if (doc["found"] != null)
                    {
                        var foundDocument = doc["found"];

                        // categoryId stays null when the element has no category field, or when
                        // that field is neither a reference nor a map.
                        string categoryId = null;
                        var categoryField = foundDocument["fields"]?["category"];
                        // Older elements keep category as a reference, with the id in categoryId.
                        // Newer ones keep it as a map with an id field.
                        if (categoryField != null)
                        {
                            if (categoryField["referenceValue"] != null)
                            {
                                categoryId = foundDocument.GetFieldValue<string>("categoryId");
                            }
                            else if (categoryField["mapValue"] != null)
                            {
                                categoryField = categoryField["mapValue"];
                            categoryId = categoryField.GetFieldValue<string>("id");
                            }
                        }

                        // DocumentId is the last segment of the found document's resource name,
                        // while ElementName reads the name field stored inside fields.
                        var item = new ElementExistResponse()
                        {
                            DocumentId = foundDocument["name"].ToString().LastSplit('/'),
                            Exists = true,
                            RevitId = foundDocument.GetFieldValue<string>("revitId"),
                            ModelRevitId = foundDocument.GetFieldValue<string>("modelRevitId"),
                            CategoryId = categoryId,
                            ElementName = foundDocument.GetFieldValue<string>("name")
                        };
                        result.Add(item);
                    }
                    else if (doc["missing"] != null)
                    {
                        // For a missing document the value of missing is the full resource name,
                        // so only its last segment, the element id, is kept; all other fields stay
                        // at their defaults.
                        var item = new ElementExistResponse()
                        {
                            DocumentId = doc["missing"].ToString().LastSplit('/'),
                            Exists = false,
                        };
                        result.Add(item);
                    }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Upserts the mappings and deletes older mappings for the same RevitId and model in one
        /// batch set. The document id is "{ElementId}-{RevitId}".
        /// </summary>
        public async Task<SaveMappingsResponse> SaveElementMappings(UserContext userContext, string projectId, ElementMapping[] mappings)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);

                // 1. create mappings from results
                var writes = new List<object>();

                // get all mappings for the project, then check the ones in the list to see if we need to update the list, or add to it
                var projectMappings = await this.GetProjectElementMappings(userContext, projectId);
                // Every existing mapping is loaded first so stale ones can be found. If that read
                // fails nothing is written and its code is returned unchanged.
                if (projectMappings.ResponseCode != ResponseCodeType.Success)
                {
                    return new SaveMappingsResponse
                    {
                        ResponseCode = projectMappings.ResponseCode
                    };
                }

                foreach (var mapping in mappings)
                {
                    // Each write is an upsert: the document named {ElementId}-{RevitId} is created
                    // if absent or has its three fields replaced. For example element e7 with
                    // revitId 123 is stored at mappings/e7-123.
                    writes.Add(new
                    {
                        update = new
                        {
                            fields = new
                            {
                                revitId = new
                                {
                                    stringValue = mapping.RevitId
                                },
                                elementId = new
                                {
                                    stringValue = mapping.ElementId
                                },
                                modelRevitId = new
                                {
                                    stringValue = mapping.ModelRevitId
                                }

                            },
                            name = $"{Configuration.FirestoreRootPath}/{PathHelper.ProjectsPath()}/{projectId}/mappings/{mapping.ElementId}-{mapping.RevitId}",
                        },
                        updateMask = new
                        {
                            fieldPaths = new[]
                            {
                                "revitId",
                                "elementId",
                                "modelRevitId"
                            }
                        }
                    });

                    // other existing mappings for the same revit element and model are deleted
                    if (projectMappings.Mappings.Any(x => x.RevitId == mapping.RevitId && x.ModelRevitId == mapping.ModelRevitId && x.ElementId != mapping.ElementId))
                    {
                        // Example: stored mappings e1-123 and e2-123 for model A, and a new
                        // mapping e3-123 for model A. The batch upserts e3-123 and deletes e1-123
                        // and e2-123. A stored mapping for model B with the same revitId is kept.
                        var mappingsToDelete = projectMappings.Mappings.Where(x => x.RevitId == mapping.RevitId && x.ModelRevitId == mapping.ModelRevitId && x.ElementId != mapping.ElementId);

                        // Each delete names the stale document by the same {ElementId}-{RevitId}
                        // rule used when it was written. A delete of a document that no longer
                        // exists does not fail a Firestore commit.
                        foreach (var staleMapping in mappingsToDelete)
                        {
                            writes.Add(new
                            {
                                delete = $"{Configuration.FirestoreRootPath}/{PathHelper.ProjectsPath()}/{projectId}/mappings/{staleMapping.ElementId}-{staleMapping.RevitId}"
                            });
                        }
                    }
                }

                // 2. POST an upsert batch write
                var resultCode = ResponseCodeType.Success;

                // Deletes follow the upsert that caused them, so they share its commit unless a
                // 100-write boundary falls between them. With no mappings the list is empty,
                // nothing is sent and the result is Success.
                BatchResponse[] batchResponses = await this.BatchWrite(userContext, writes.ToArray());
                if (batchResponses.Any(a => a.ResponseCode == ResponseCodeType.Unauthorized))
                {
                    resultCode = ResponseCodeType.Unauthorized;
                }

                if (batchResponses.Any(a => a.ResponseCode == ResponseCodeType.Failed))
                {
                    resultCode = ResponseCodeType.Failed;
                }

                return new SaveMappingsResponse
                {
                    ResponseCode = resultCode
                };

            }
        }

        /// <summary>
        /// Loads the app configuration without auth by blocking on the request. Task.Run keeps the
        /// await from capturing the calling thread's context. Any status other than 200 returns
        /// null.
        /// </summary>
        public AppConfig GetAppConfig()
        {
            using (var client = new HttpClient())
            {
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/config/app");
                // Task.Run plus .Result blocks the calling thread until the response arrives. A
                // transport failure surfaces as an AggregateException thrown from .Result.
                HttpResponseMessage response =
                    Task.Run(() => client.GetAsync(url).ContinueWithLogging(url)).Result;

                ResponseCodeType resultCode = this.HandleHttpResponseMessage(response);
                if (resultCode == ResponseCodeType.Success)
                {
                    // Reading the body blocks the same way through .Result.
                    var content = response.Content.ReadAsStringAsync().Result;
                    var document = JToken.Parse(content);
                    // The add-in URL comes from the revit_addin_url field, which is spelled with
                    // underscores, unlike the other field names read here.
                    return new AppConfig()
                    {
                        AddinDownloadUrl = document.GetFieldValue<string>("revit_addin_url"),
                        AppName = document.GetFieldValue<string>("appName"),
                        AddinVersions = document.GetFieldValues<AppVersion>("revitAddinVersions")?.ToArray()
                    };
                }

                return null;
            }
        }

        /// <summary>
        /// Finds the log entries that match the method, model and stage given, and keeps only the
        /// newest one for each element, model and parameter.
        /// </summary>
        public async Task<ParameterChange[]> SearchProjectLogs(UserContext userContext, LogSearchCriteria searchCriteria)
        {
            using (var client = new HttpClient())
            {
                // Three equality filters are joined with AND on method, element.modelRevitId and
                // stage. The element.modelRevitId path reaches into the element map stored in each
                // log document.
                var query = new
                {
                    structuredQuery = new
                    {
                        from = new object[] { new { collectionId = "log" } },
                        where = new
                        {
                            // Filters are gathered in a List and turned into an array, so the JSON
                            // holds a plain filters array of three entries.
                            compositeFilter = new 
                            {
                                op = "AND",
                                filters = new List<object>()
                                {
                                    new
                                    {
                                        fieldFilter = new
                                        {
                                            field = new
                                            {
                                                fieldPath = "method"
                                            },
                                            op = "EQUAL",
                                            value = new
                                            {
                                                stringValue = searchCriteria.MethodType
                                            }
                                        }
                                    },
                                    new
                                    {
                                        fieldFilter = new
                                        {
                                            field = new
                                            {
                                                fieldPath = "element.modelRevitId"
                                            },
                                            op = "EQUAL",
                                            value = new
                                            {
                                                stringValue = searchCriteria.ModelRevitId
                                            }
                                        }
                                    },
                                    new
                                    {
                                        fieldFilter = new
                                        {
                                            field = new
                                            {
                                                fieldPath = "stage"
                                            },
                                            op = "EQUAL",
                                            value = new
                                            {
                                                stringValue = searchCriteria.StageType
                                            }
                                        }
                                    },
                                }.ToArray()
                            }
                        }
                    }
                };

                var requestBody = JsonConvert.SerializeObject(query);
                // The log collection is searched only beneath the given project's document.
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" + PathHelper.ProjectsPath() + "/" + searchCriteria.ProjectId + ":runQuery");
                
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                var response = await client.PostAsync(
                        url,
                        new StringContent(requestBody, Encoding.UTF8, "application/json"))
                    .ContinueWithLogging(url, query);

                var content = await response.Content.ReadAsStringAsync();
                // No status check comes before parsing. An error response is a JSON object, not an
                // array, so JArray.Parse throws and the exception reaches the caller.
                var docList = JArray.Parse(content);
                var result = new List<ParameterChange>();

                // Every matching log is parsed first; the grouping below runs in memory over the
                // full result.
                foreach (var doc in docList)
                {
                    if (doc["document"] != null)
                    {
                        result.Add(ParseParameterChangeDocument(doc["document"]));
                    }
                }

                // Example: two logs for element 5, model A, param p, created at 10:00 and 10:05.
                // Only the 10:05 one is kept.
                return result.GroupBy(g => new Tuple<string, string, string>(g.ElementId, g.ModelRevitId, g.ParamId))
                    .Select(grp => grp.OrderByDescending(x => x.CreatedAt).FirstOrDefault()).ToArray();
            }
        }

        /// <summary>
        /// Builds one stage update per log and commits them with BatchWrite. A null or empty array
        /// returns Success without a request; when commits fail in both ways, Failed wins over
        /// Unauthorized.
        /// </summary>
        public async Task<SaveLogsResponse> UpdateParameterLogs(UserContext userContext, string projectId, ParameterChange[] logs)
        {
            var date = DateTime.Now;
            var writes = new List<object>();
            if (logs != null)
            {
                foreach (var change in logs)
                {
                    // Each write targets an existing log document by change.DocumentId under the
                    // project's logs path, so DocumentId must come from an earlier read such as
                    // SearchProjectLogs.
                    writes.Add(this.CreateUpdateLog(userContext.LocalId, date, projectId, change));
                }
            }

            ResponseCodeType resultCode = ResponseCodeType.Success;
            if (writes.Count > 0)
            {
                BatchResponse[] batchResponses = await this.BatchWrite(userContext, writes.ToArray());
                if (batchResponses.Any(a => a.ResponseCode == ResponseCodeType.Unauthorized))
                {
                    resultCode = ResponseCodeType.Unauthorized;
                }

                if (batchResponses.Any(a => a.ResponseCode == ResponseCodeType.Failed))
                {
                    resultCode = ResponseCodeType.Failed;
                }
            }
            
            return new SaveLogsResponse()
            {
                ResponseCode = resultCode
            };
        }

        /// <summary>
        /// Maps a category document. IsRevit and RevitId both come from the revitId field. Models
        /// is null when the document has no modelRevitIds array.
        /// </summary>
        private Category BuildCategroyFromToken(JToken doc)
        {
            // A new Category is returned for each call. DocumentId is the document's own id, which
            // may differ from RevitId; SaveCategories names documents by RevitId.
            return new Category()
            {
                DocumentId = doc["name"].ToString().LastSplit('/'),
                IsRevit = !string.IsNullOrWhiteSpace(doc.GetFieldValue<string>("revitId")),
                Name = doc.GetFieldValue<string>("name"),
                RevitId = doc.GetFieldValue<string>("revitId"),
                Models = this.GetCategoryModels(doc),
                Mark = doc.GetFieldValue<string>("mark"),
                Instance = doc.GetFieldValue<string>("instance"),
                ElementCount = doc.GetFieldValue<int>("count")
            };
        }

        /// <summary>
        /// Pages through every project under the projects path. Any exception is logged and
        /// returned as Failed with no projects.
        /// </summary>
        private async Task<Layer.Common.DataContracts.Firestore.ProjectsResponse> GetAllProjects(UserContext userContext)
        {
            var resultCode = ResponseCodeType.Success;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                    // This lists the projects collection named by PathHelper, not the user's link
                    // documents, with the same 300-per-page mask used by GetUserProjects.
                    string url = Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" +
                                 PathHelper.ProjectsPath() +
                                 "?pageSize=300&fields=documents(fields%2Cname)%2CnextPageToken";

                    List<Project> projects = new List<Project>();
                    Boolean end = false;
                    String pageToken = null;
                    while (!end)
                    {
                        string listUrl = String.Copy(url);
                        if (!String.IsNullOrEmpty(pageToken))
                        {
                            listUrl += "&pageToken=" + pageToken;
                        }

                        // PageProjects maps only Id, Name and ConnectedRevitModels for each
                        // project, so the other Project fields stay at their defaults.
                        Tuple<string, Project[]> response =
                            await this.PageProjects(client, new Uri(listUrl)).ConfigureAwait(false);
                        string newToken = response.Item1;
                        end = string.IsNullOrEmpty(newToken);
                        pageToken = newToken;
                        projects.AddRange(response.Item2);
                    }

                    return new Layer.Common.DataContracts.Firestore.ProjectsResponse()
                    {
                        ResponseCode = ResponseCodeType.Success,
                        Projects = projects.ToArray()
                    };
                }
            }
            catch (Exception e)
            {
                // Any failure, including an unparsable page body, discards every project read so
                // far, and the method falls through to return Failed with no projects.
                Logger.Log($"GetAllProjects threw an exception", TraceEventType.Error, e);
                Logger.IntercomLog($"GetAllProjects threw an exception", null, IntercomEvent.Exception, e);
                resultCode = ResponseCodeType.Failed;
            }

            return new Layer.Common.DataContracts.Firestore.ProjectsResponse()
            {
                ResponseCode = resultCode
            };
        }

        /// <summary>
        /// Returns one page of projects together with the next page token. The token is only read
        /// when the page has documents, so an empty page ends the paging.
        /// </summary>
        private async Task<Tuple<string, Project[]>> PageProjects(HttpClient client, Uri url)
        {
            var projects = new List<Project>();
            string nextPageToken = null;
            // The status is not checked. A JSON error body has no documents, so it gives an empty
            // page and a null token; a body that is not JSON makes JToken.Parse throw.
            var response = await client.GetAsync(url).ContinueWithLogging(url).ConfigureAwait(false);

            var content = await response.Content.ReadAsStringAsync();
            var document = JToken.Parse(content);
            var docs = document["documents"];
            // The token is read only inside this block, so a page without documents ends the
            // caller's loop even if a token was present.
            if (docs != null)
            {
                foreach (var doc in docs)
                {
                    projects.Add(new Project()
                    {
                        Id = doc["name"].ToString().LastSplit('/'),
                        Name = doc.GetFieldValue<string>("name"),
                        ConnectedRevitModels = doc.GetFieldValues<RevitModel>("connectedRevitModels")?.ToArray(),
                    });
                }

                if (document["nextPageToken"] != null)
                {
                    nextPageToken = document["nextPageToken"].ToString();
                }
            }

            return Tuple.Create(nextPageToken, projects.ToArray());
        }

        /// <summary>
        /// Returns one page of elements with their category id and name, read from either the
        /// reference or the map form of the category field. The token follows the same empty-page
        /// rule as PageProjects.
        /// </summary>
        private async Task<Tuple<String, Element[]>> PageList(HttpClient client, Uri url, string projectId)
        {
            List<Element> elements = new List<Element>();
            String pageToken = null;
            // The status is not checked; a JSON error body gives no elements and a null token,
            // which ends the paging in GetProjectElements.
            var response = await client.GetAsync(url).ContinueWithLogging(url);

            var content = await response.Content.ReadAsStringAsync();
            var document = JToken.Parse(content);
            var documents = document["documents"];
            if (documents != null)
            {
                foreach (var elementDocument in documents)
                {
                    string catId = null;
                    string catName = null;
                    
                    // The ?. guards against a document with no fields object at all, which then
                    // gets null category id and name.
                    var categoryField = elementDocument["fields"]?["category"];
                    if (categoryField != null)
                    {
                        if (categoryField["referenceValue"] != null)
                        {
                            // In the reference form the id and label are kept in the separate
                            // top-level fields categoryId and categoryLabel.
                            catId = elementDocument.GetFieldValue<string>("categoryId");
                            catName = elementDocument.GetFieldValue<string>("categoryLabel");
                        }
                        else if (categoryField["mapValue"] != null)
                        {
                            // In the map form the id and name sit inside the category map itself,
                            // as CreateNewElement and CreateUpdateElement write them.
                            categoryField = categoryField["mapValue"];
                            catId = categoryField.GetFieldValue<string>("id");
                            catName = categoryField.GetFieldValue<string>("name");
                        }
                    }
                    
                    var el = new Element
                    {
                        Id = elementDocument["name"].ToString().LastSplit('/'),
                        Name = elementDocument.GetFieldValue<string>("name"),
                        RevitId = elementDocument.GetFieldValue<string>("revitId"),
                        ModelRevitId = elementDocument.GetFieldValue<string>("modelRevitId"),
                        CategoryId = catId,
                        CategoryName = catName
                    };
                    elements.Add(el);
                }

                if (document["nextPageToken"] != null)
                {
                    pageToken = document["nextPageToken"].ToString();
                }
            }

            return Tuple.Create(pageToken, elements.ToArray());
        }

        /// <summary>
        /// Returns the projectId of active user project links. An error body gives no ids and no
        /// token.
        /// </summary>
        private async Task<Tuple<string, string[]>> UserPageList(HttpClient client, Uri url)
        {
            var projectIds = new List<string>();
            string nextPageToken = null;
            var response = await client.GetAsync(url).ContinueWithLogging(url).ConfigureAwait(false);

            var content = await response.Content.ReadAsStringAsync();
            var document = JToken.Parse(content);
            // A Firestore error response is an object with an error key; then neither ids nor a
            // token are read, and the paging loop ends.
            if (document["error"] == null)
            {
                var docs = document["documents"];
                if (docs != null)
                {
                    foreach (var doc in docs)
                    {
                        // A link counts only with a projectId and a status of exactly "active",
                        // compared case-sensitively; "Active" or a missing status is skipped.
                        if (doc.GetFieldValue<string>("projectId") != null && doc.GetFieldValue<string>("status") == "active")
                        {
                            projectIds.Add(doc.GetFieldValue<string>("projectId"));
                        }
                    }

                    if (document["nextPageToken"] != null)
                    {
                        nextPageToken = document["nextPageToken"].ToString();
                    }
                }
            }

            return Tuple.Create(nextPageToken, projectIds.ToArray());
        }

        /// <summary>
        /// Patches the document at the given path and returns the last segment of its resource
        /// name. 403 throws. Other failures throw when the error body has no name.
        /// </summary>
        internal async Task<string> SaveDocument(UserContext userContext, string path, object model)
        {
            using (var client = new HttpClient())
            {
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" + path);
                var body = JsonConvert.SerializeObject(model);
                var content = new StringContent(body, Encoding.UTF8, "application/json");
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                // A PATCH without a precondition creates the document when it does not exist, so
                // this works as an upsert.
                HttpResponseMessage response = await client.PatchAsync(url, content).ContinueWithLogging(url, model);
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new UnauthorizedAccessException();
                }
                
                var resContent = await response.Content.ReadAsStringAsync();
                var document = JToken.Parse(resContent);
                // The returned id is the last segment of the resource name; for example
                // ".../projects/p1" gives "p1".
                var nameSegments = document["name"].ToString().Split('/');
                return nameSegments[nameSegments.Length - 1];
            }
        }

        /// <summary>
        /// Creates a document under the given collection path, which lets Firestore choose the id,
        /// and returns that id. With null fields the body is empty.
        /// </summary>
        internal async Task<string> CreateDocument(UserContext userContext, string path, object fields)
        {
            using (var client = new HttpClient())
            {
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" + path);
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                var body = string.Empty;
                if (fields != null)
                {
                    body = JsonConvert.SerializeObject(fields);
                }

                // POSTing to a collection path makes Firestore assign a new document id, which is
                // read back from the response below.
                HttpResponseMessage response = await client.PostAsync(url,
                                    new StringContent(body, Encoding.UTF8, "application/json")).ContinueWithLogging(url, fields);
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new UnauthorizedAccessException();
                }
                
                var content = await response.Content.ReadAsStringAsync();
                var document = JToken.Parse(content);
                // The last segment of the new document's resource name is the id Firestore
                // assigned.
                var nameSegments = document["name"].ToString().Split('/');
                return nameSegments[nameSegments.Length - 1];
            }
        }

        /// <summary>
        /// Only 200 counts as existing. 404 and every other status, auth failures included, return
        /// false.
        /// </summary>
        internal async Task<bool> DocumentExists(UserContext userContext, string path)
        {
            using (var client = new HttpClient())
            {
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" + path);
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                // The whole document is fetched just to read the status code; its body is not
                // read.
                var response = await client.GetAsync(url).ContinueWithLogging(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }

            return false;
        }

        internal async Task<bool> DeleteDocument(UserContext userContext, string path)
        {
            using (HttpClient client = new HttpClient())
            {
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" + path);
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                // Firestore answers 200 to a delete even when the document was absent, so true
                // does not show that a document existed.
                var response = await client.DeleteAsync(url).ContinueWithLogging(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Commits the writes in pages of BatchWriteThreshold and returns one response for each
        /// page. Each commit is atomic only within its own page, so earlier pages stay applied when
        /// a later one fails. Zero writes means zero pages and an empty result.
        /// </summary>
        private async Task<BatchResponse[]> BatchWrite(UserContext userContext, Object[] writes)
        {
            // Example: 0 writes give 0 pages, 100 give 1, and 101 give 2, with the second page
            // holding a single write.
            var pages = (int)Math.Ceiling(writes.Length / (double)this.BatchWriteThreshold);
            BatchResponse[] result = new BatchResponse[pages];
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                for (var i = 0; i < pages; i++)
                {
                    // Skip and Take select page i; for 250 writes page 2 takes items 200 to 249.
                    var batchWrite = new
                    {
                        writes = writes.Skip(i * this.BatchWriteThreshold).Take(this.BatchWriteThreshold).ToArray()
                    };

                    // The commit endpoint sits on the database root; every write carries its full
                    // document name, so no path is needed here.
                    var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + ":commit");
                    var batchCommit = JsonConvert.SerializeObject(batchWrite);
                    // Pages are posted one after another and each status is recorded; a failed
                    // page does not stop later pages.
                    HttpResponseMessage response =
                        await client.PostAsync(url, new StringContent(batchCommit, Encoding.UTF8, "application/json"));
                    result[i] = new BatchResponse()
                    {
                        ResponseCode = this.HandleHttpResponseMessage(response)
                    };
                }
            }

            stopwatch.Stop();
            
            // The log records elapsed milliseconds and the total write count, not the number of
            // pages.
            Logger.Log($"{nameof(BatchWrite)} took: {stopwatch.Elapsed.TotalMilliseconds}ms for {writes.Length}", TraceEventType.Information);
            return result;
        }

        /// <summary>
        /// Older category documents keep modelRevitIds as plain strings, with the filters left
        /// null. Newer ones keep them as maps with their phase, workset and design option filters.
        /// </summary>
        private CategoryModel[] GetCategoryModels(JToken categoryDocument)
        {
            var models = new List<CategoryModel>();
            var modelRevitIdsField = categoryDocument["fields"]?["modelRevitIds"];
            if (modelRevitIdsField != null)
            {
                // A modelRevitIds field that is not an array leaves modelValues null, and the
                // method returns null just as for a missing field.
                var modelValues = modelRevitIdsField["arrayValue"]?["values"];
                if (modelValues != null)
                {
                    foreach (var modelDocument in modelValues)
                    {
                        // Entries that are neither strings nor maps are skipped and add no model.
                        if (modelDocument["stringValue"] != null)
                        {
                            models.Add(new CategoryModel()
                            {
                                Id = modelDocument["stringValue"].ToString(),
                                DesignOptions = null,
                                Phases = null,
                                Worksets = null
                            });
                        }
                        else if (modelDocument["mapValue"] != null)
                        {
                            var mapValue = modelDocument["mapValue"];
                            models.Add(new CategoryModel()
                            {
                                Id = mapValue.GetFieldValue<string>("id"),
                                Phases = mapValue.GetFieldValues<Filter>("phases")?.ToArray(),
                                Worksets = mapValue.GetFieldValues<Filter>("worksets")?.ToArray(),
                                DesignOptions = mapValue.GetFieldValues<Filter>("designOptions")?.ToArray()
                            });
                        }
                    }

                    // Firestore sends an empty array as arrayValue {} with no values key, so an
                    // empty modelRevitIds also ends at the return null below, not with an empty
                    // array.
                    return models.ToArray();
                }
            }
            
            return null;
        }

        /// <summary>
        /// Writes a full element, including createdAt and createdBy. deletedAt and deletedBy are in
        /// the mask but not in the fields, so they are cleared, which makes a recreated element not
        /// deleted.
        /// </summary>
        private object CreateNewElement(string userId, DateTime timestamp, Element element)
        {
            // The write upserts the document named by PathHelper.ElementsPath and element.Id. The
            // category is written in map form with id, name and a reference to the category
            // document, the form PageList and ProjectElementsExist read through mapValue.
            return new
            {
                update = new
                {
                    fields = new
                    {
                        revitId = new
                        {
                            stringValue = element.RevitId
                        },
                        revitKind = new
                        {
                            stringValue = element.RevitKind
                        },
                        category = new
                        {
                            mapValue = new
                            {
                                fields = new
                                {
                                    id = new
                                    {
                                        stringValue = element.CategoryId
                                    },
                                    name = new
                                    {
                                        stringValue = element.CategoryName
                                    },
                                    reference = new
                                    {
                                        referenceValue = $"{Configuration.FirestoreRootPath}/{PathHelper.CategoriesPath(element.ProjectId)}/{element.CategoryId}"
                                    },
                                }
                            }
                        },                        
                        createdPhaseId = new
                        {
                            stringValue = element.CreatedPhaseId
                        },
                        designOptionId = new 
                        {
                            stringValue = element.DesignOptionId ?? string.Empty
                        },
                        modelRevitId = new
                        {
                            stringValue = element.ModelRevitId
                        },
                        name = new
                        {
                            stringValue = element.Name
                        },
                        family = new
                        {
                            stringValue = element.FamilyName
                        },
                        type = new
                        {
                            stringValue = element.TypeName
                        },
                        typeId = new
                        {
                            stringValue = element.TypeId ?? string.Empty
                        },
                        worksetId = new
                        {
                            stringValue = element.WorksetId
                        },
                        createdAt = new
                        {
                            timestampValue = timestamp
                        },
                        createdBy = new
                        {
                            referenceValue = Configuration.FirestoreRootPath + "/users/" + userId
                        },
                        updatedAt = new
                        {
                            timestampValue = timestamp
                        },
                        updatedBy = new
                        {
                            referenceValue = Configuration.FirestoreRootPath + "/users/" + userId
                        },
                        status = new 
                        {
                            stringValue = element.Status
                        }
                    },
                    name = $"{Configuration.FirestoreRootPath}/{PathHelper.ElementsPath(element.ProjectId)}/{element.Id}",
                },
                updateMask = new
                {
                    fieldPaths = new[] { "revitId", "revitKind", "category", "createdPhaseId", "designOptionId", "modelRevitId", "name", "status", "family", "type", "typeId", "worksetId", "createdAt", "createdBy", "updatedAt", "updatedBy", "deletedAt", "deletedBy"}
                }
            };
        }

        /// <summary>
        /// An element with a RevitId gets all its fields rewritten, with the deletion fields
        /// cleared. Without one, the write clears revitId and the deletion fields and only touches
        /// updatedAt and updatedBy.
        /// </summary>
        private object CreateUpdateElement(string userId, DateTime timestamp, Element element)
        {
            // The branch depends on RevitId being null; an empty string still takes the full
            // rewrite.
            if (element.RevitId != null)
            {
                // Unlike CreateNewElement, createdAt, createdBy and status are left out of this
                // mask, so their stored values are kept on update.
                return new
                {
                    update = new
                    {
                        fields = new
                        {
                            revitId = new
                            {
                                stringValue = element.RevitId
                            },
                            revitKind = new
                            {
                                stringValue = element.RevitKind
                            },
                            category = new
                            {
                                mapValue = new
                                {
                                    fields = new
                                    {
                                        id = new
                                        {
                                            stringValue = element.CategoryId
                                        },
                                        name = new
                                        {
                                            stringValue = element.CategoryName
                                        },
                                        reference = new
                                        {
                                            referenceValue = $"{Configuration.FirestoreRootPath}/{PathHelper.CategoriesPath(element.ProjectId)}/{element.CategoryId}"
                                        }
                                    }
                                }
                            },
                            createdPhaseId = new
                            {
                                stringValue = element.CreatedPhaseId
                            },
                            designOptionId = new 
                            {
                                stringValue = element.DesignOptionId ?? string.Empty,
                            },
                            modelRevitId = new
                            {
                                stringValue = element.ModelRevitId
                            },
                            name = new
                            {
                                stringValue = element.Name
                            },
                            family = new
                            {
                                stringValue = element.FamilyName
                            },
                            type = new
                            {
                                stringValue = element.TypeName ?? string.Empty
                            },
                            typeId = new
                            {
                                stringValue = element.TypeId ?? string.Empty
                            },
                            worksetId = new
                            {
                                stringValue = element.WorksetId
                            },
                            updatedAt = new
                            {
                                timestampValue = timestamp
                            },
                            updatedBy = new
                            {
                                referenceValue = Configuration.FirestoreRootPath + "/users/" +
                                                 userId
                            },
                        },
                        name = $"{Configuration.FirestoreRootPath}/{PathHelper.ElementsPath(element.ProjectId)}/{element.Id}",
                    },
                    updateMask = new
                    {
                        fieldPaths = new[] {
                            "revitId", "revitKind", "category", "createdPhaseId", "designOptionId",
                            "modelRevitId", "name", "family", "type", "typeId", "worksetId", "updatedAt", "updatedBy", "deletedAt", "deletedBy"
                        }
                    }
                };
            }
            else
            {
                // Category, name and the other element fields are not in this mask, so they keep
                // their stored values.
                return new
                {
                    update = new
                    {
                        fields = new
                        {                            
                            updatedAt = new
                            {
                                timestampValue = timestamp
                            },
                            updatedBy = new
                            {
                                referenceValue = Configuration.FirestoreRootPath + "/users/" +
                                                 userId
                            },
                           
                        },
                        name = $"{Configuration.FirestoreRootPath}/{PathHelper.ElementsPath(element.ProjectId)}/{element.Id}",
                    },
                    updateMask = new
                    {
                        fieldPaths = new[] {
                            "revitId", "updatedAt", "updatedBy", "deletedAt", "deletedBy"
                        }
                    }
                };
            }
   
        }
        
        /// <summary>
        /// Marks the element as deleted by setting deletedAt and deletedBy. The document itself
        /// stays in place.
        /// </summary>
        private object CreateDeleteElement(string userId, DateTime timestamp, Element element)
        {
            // Only the four audit fields change, so revitId, category and the rest stay readable.
            // GetProjectElements still returns such elements, because its field mask does not
            // include deletedAt and nothing filters on it.
            return new
            {
                update = new
                {
                    fields = new
                    {
                        updatedAt = new
                        {
                            timestampValue = timestamp
                        },
                        updatedBy = new
                        {
                            referenceValue = Configuration.FirestoreRootPath + "/users/" + userId
                        },
                        deletedAt = new
                        {
                            timestampValue = timestamp
                        },
                        deletedBy = new
                        {
                            referenceValue = Configuration.FirestoreRootPath + "/users/" + userId
                        },
                    },
                    name = $"{Configuration.FirestoreRootPath}/{PathHelper.ElementsPath(element.ProjectId)}/{element.Id}",
                },
                updateMask = new
                {
                    fieldPaths = new[] { "updatedAt", "updatedBy", "deletedAt", "deletedBy" }
                }
            };
        }

        /// <summary>
        /// Updates only the stage of an existing log document, together with who changed it and
        /// when.
        /// </summary>
        private object CreateUpdateLog(string userId, DateTime timestamp, string projectId, ParameterChange change)
        {
            // The log document is upserted by its id, so a DocumentId that does not exist creates
            // a new log holding only these three fields.
            return new
            {
                update = new
                {
                    fields = new
                    {
                        stage = new
                        {
                            stringValue = change.Stage
                        },
                        updatedAt = new
                        {
                            timestampValue = timestamp
                        },
                        updatedBy = new
                        {
                            referenceValue = Configuration.FirestoreRootPath + "/users/" + userId
                        },
                    },
                    name = $"{Configuration.FirestoreRootPath}/{PathHelper.LogsPath(projectId)}/{change.DocumentId}",
                },
                updateMask = new
                {
                    fieldPaths = new[] { "stage", "updatedAt", "updatedBy" }
                }
            };
        }

        /// <summary>
        /// Builds the connected-model map with one entry per model keyed by its Id; the
        /// ExpandoObject's keys serialize as JSON property names. A null array throws in the
        /// foreach, and a duplicate or null Id makes Add throw.
        /// </summary>
        private object CreateConnectedRevitModelMapWriteObject(RevitModel[] models)
        {
            IDictionary<string, object> modelsById = new ExpandoObject();
            foreach (RevitModel model in models)
            {
                var item = new
                {
                    mapValue = new
                    {
                        fields = new
                        {
                            id = new
                            {
                                stringValue = model.Id
                            },
                            forceSync = new
                            {
                                booleanValue = model.ForceSync
                            },
                            name = new 
                            {
                                stringValue = model.Name ?? string.Empty
                            },
                            unitType = new 
                            {
                                stringValue = model.UnitType ?? string.Empty
                            },
                            units = new
                            {
                                mapValue = new
                                {
                                    fields = CreateProjectUnitFields(model.Units)
                                }
                            }
                        }
                    }
                };

                modelsById.Add(model.Id, item);
            }

            return modelsById;
        }

        /// <summary>
        /// Turns each category model into a map of its id and three filter arrays. categoryModels
        /// must not be null, since Select throws on a null source; null filter lists inside a model
        /// become empty arrays.
        /// </summary>
        private object [] CreateCategoryModelsWriteObject(CategoryModel[] categoryModels)
        {
            return categoryModels.Select(x => new
            {
                mapValue = new
                {
                    fields = new
                    {
                        id = new
                        {
                            stringValue = x.Id
                        },
                        designOptions = new 
                        {
                            arrayValue = new
                            {
                                values = CreateFilterWriteObject(x.DesignOptions)
                            }
                        },
                        phases = new 
                        {
                            arrayValue = new
                            {
                                values = CreateFilterWriteObject(x.Phases)
                            }
                        },
                        worksets = new 
                        {
                            arrayValue = new
                            {
                                values = CreateFilterWriteObject(x.Worksets)
                            }
                        }
                    }
                }
            }).ToArray();
        }

        /// <summary>
        /// Null filters are written as an empty array, so the stored value is an empty arrayValue
        /// rather than a missing field.
        /// </summary>
        private object[] CreateFilterWriteObject(Filter[] filters)
        {
            if (filters == null)
            {
                return Array.Empty<object>();
            }

            // The @ prefix lets the C# keyword serve as a property name; Json.NET writes it as
            // "checked".
            return filters.Select(f => new
            {
                mapValue = new
                {
                    fields = new
                    {
                        id = new
                        {
                            stringValue = f.Id
                        },
                        name = new
                        {
                            stringValue = f.Name
                        },
                        @checked = new
                        {
                            booleanValue = f.Checked
                        }
                    }
                }
            }).ToArray();
        }

        /// <summary>
        /// Builds a single document that holds all parameter values of an element, keyed by field
        /// name. Room and space parameters are matched by name with case ignored and get fixed
        /// keys. All other parameters use their Id.
        /// </summary>
        private object CreateParamsWriteObject(string userId, string projectId, string elementId, string categoryId, Param[] parameters, DateTime writeDate)
        {
            // The keys added here become the field names of the values document, one per
            // parameter.
            IDictionary<string, object> valueFields = new ExpandoObject();
            foreach (Param param in parameters)
            {
                // NOIDFOUND is only a starting value; every branch of the switch below replaces
                // it.
                string writename = "NOIDFOUND";
                // param.Name must not be null, since ToUpperInvariant is called on it. Case is
                // ignored, so "to room" and "To Room" both map to toRoom.
                switch (param.Name.ToUpperInvariant())
                {
                    case "TO ROOM":
                        writename = "toRoom";
                        break;
                    case "FROM ROOM":
                        writename = "fromRoom";
                        break;
                    case "ROOM":
                        writename = "room";
                        break;
                    case "SPACE":
                        writename = "space";
                        break;
                    default:
                        // Any other parameter uses its Id as the key, so two parameters sharing an
                        // Id take the duplicate path below.
                        writename = param.Id;
                        break;
                }
                
                // A repeated key gets the parameter type added to it, for example "room" becomes
                // "room-TEXT". If that key repeats as well, the add throws, and the catch logs it
                // and drops the parameter.
                if (valueFields.ContainsKey(writename))
                {
                    // With a null Type the suffix is empty, so a repeated "room" becomes "room-".
                    writename = $"{writename}-{param.Type?.ToUpper()}";
                }
                
                // An empty or null value is written as a Firestore null, not as an empty string.
                if (string.IsNullOrEmpty(param.Value))
                {
                    // The null branch and the else branch build the same map and differ only in
                    // how value is written.
                    var item = new
                    {
                        mapValue = new
                        {
                            fields = new
                            {
                                name = new
                                {
                                    stringValue = param.Name
                                },
                                value = new
                                {
                                    nullValue = (object) null
                                },
                                revitId = new
                                {
                                    stringValue = param.Id
                                },
                                storageType = new
                                {
                                    stringValue = param.StorageType ?? string.Empty
                                },
                                discipline = new
                                {
                                    stringValue = param.Discipline ?? string.Empty
                                },
                                parameterType = new
                                {
                                    stringValue = param.ParameterType ?? string.Empty
                                },
                                parameterGroup = new
                                {
                                    stringValue = param.ParameterGroup ?? string.Empty
                                },
                                type = new
                                {
                                    stringValue = param.Type ?? string.Empty
                                },
                                updatedAt = new
                                {
                                    timestampValue = writeDate
                                },
                                updatedBy = new
                                {
                                    referenceValue =
                                        $"{Configuration.FirestoreRootPath}/users/{userId}"
                                },
                            }
                        }
                    };
                    try
                    {
                        valueFields.Add(writename, item);
                        
                    }
                    catch (Exception e)
                    {
                        // This log line is the only sign that a parameter was dropped; the method
                        // still returns a write with the remaining parameters.
                        Logger.Log("Expandos add error", TraceEventType.Critical, e);
                    }
                }
                else
                {
                    // Non-empty values are stored as strings whatever the parameter's storage
                    // type.
                    var item = new
                    {
                        mapValue = new
                        {
                            fields = new
                            {
                                name = new
                                {
                                    stringValue = param.Name
                                },
                                value = new
                                {
                                    stringValue = param.Value
                                },
                                revitId = new
                                {
                                    stringValue = param.Id
                                },
                                storageType = new
                                {
                                    stringValue = param.StorageType ?? string.Empty
                                },
                                discipline = new
                                {
                                    stringValue = param.Discipline ?? string.Empty
                                },
                                parameterType = new
                                {
                                    stringValue = param.ParameterType ?? string.Empty
                                },
                                parameterGroup = new
                                {
                                    stringValue = param.ParameterGroup ?? string.Empty
                                },
                                type = new
                                {
                                    stringValue = param.Type ?? string.Empty
                                },
                                updatedAt = new
                                {
                                    timestampValue = writeDate
                                },
                                updatedBy = new
                                {
                                    referenceValue =
                                        $"{Configuration.FirestoreRootPath}/users/{userId}"
                                },
                            }
                        }
                    };
                    try
                    {
                        valueFields.Add(writename, item);
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Expandos add error", TraceEventType.Critical, e);
                    }
                }
            }

            // This write has no update mask, so it replaces the whole values document.
            return new
            {
                update = new
                {
                    fields = valueFields,
                    name = $"{Configuration.FirestoreRootPath}/{PathHelper.CategoryParameterValuesPath(projectId, categoryId)}/{elementId}",
                }
            };
        }

        private object CreateCategoryModelRevitIdsObject()
        {
            return null;
        }

        /// <summary>
        /// Each unit is keyed by its Name. A null list writes an empty map.
        /// </summary>
        private object CreateProjectUnitFields(UnitInfo[] units)
        {
            // Each unit's Name becomes the key, so a duplicate or null Name makes Add throw.
            IDictionary<string, object> unitFields = new ExpandoObject();
            if (units == null)
            {
                units = Array.Empty<UnitInfo>();
            }
            
            foreach (UnitInfo unit in units)
            {
                // Every unit attribute is stored as a string, with null values written as empty
                // strings.
                var item = new
                {
                    mapValue = new
                    {
                        fields = new
                        {
                            unitName = new
                            {
                                stringValue = unit.Unit ?? string.Empty
                            },
                            unitSymbol = new
                            {
                                stringValue = unit.Symbol ?? string.Empty,
                            },
                            rounding = new
                            {
                                stringValue = unit.Rounding ?? string.Empty,
                            },
                            accuracy = new
                            {
                                stringValue = unit.Accuracy ?? string.Empty,
                            },
                        }
                    }                    
                };

                // Units are added in array order; the serialized map holds one entry per distinct
                // Name.
                unitFields.Add(unit.Name, item);

            }

            return unitFields;
        }

        /// <summary>
        /// Only 200 is Success. Codes such as 204 or 201 count as Failed.
        /// </summary>
        private ResponseCodeType HandleHttpResponseMessage(HttpResponseMessage response)
        {
            // 403 Forbidden is not mapped to Unauthorized here and falls through to Failed, unlike
            // the cloud function lookups, which map 403 to Unauthorized.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return ResponseCodeType.Success;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return ResponseCodeType.Unauthorized;
            }

            // 404, 429, 500 and every other non-200 status land here.
            return ResponseCodeType.Failed;
        }

        /// <summary>
        /// Reads four fields of a project through a field mask and parses them with
        /// ParseProjectDocument. A non-success status throws HttpRequestException from
        /// EnsureSuccessStatusCode instead of returning a code.
        /// </summary>
        private async Task<Project> GetProjectDocument(UserContext userContext, string projectId)
        {
            using (var client = new HttpClient())
            {
                // The mask limits the response to the listed fields; location is requested, but
                // ParseProjectDocument reads only the other three plus the resource name.
                var query = StringUtility.FieldMaskQueryParameter(new[] { "connectedRevitModels", "elementCount", "location", "name"});
                var url = new Uri(Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/projects/" +
                              projectId + "?" + query);

                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                var response = await client.GetAsync(url).ContinueWithLogging(url);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();

                return ParseProjectDocument(JToken.Parse(content));
            }
        }
        
        /// <summary>
        /// ElementCount is whatever GetFieldValue returns when the field is missing. A missing
        /// model list becomes an empty array.
        /// </summary>
        private Project ParseProjectDocument(JToken document)
        {
            var connectedRevitModels = document.GetFieldValues<RevitModel>("connectedRevitModels")?.ToArray() ??
                                       Array.Empty<RevitModel>();
            
            int elementCount = document.GetFieldValue<int>("elementCount");
            
            return new Project
            {
                Id = document["name"].Value<string>().LastSplit('/'),
                Name = document.GetFieldValue<string>("name"),
                ElementCount = elementCount,
                ConnectedRevitModels = connectedRevitModels
            };
        }

        /// <summary>
        /// Maps one log document. ElementId takes the element map's revitId and ElementExternalId
        /// takes its id; when the element map is absent every element-derived value is null.
        /// </summary>
        private ParameterChange ParseParameterChangeDocument(JToken document)
        {
            // The ?. chain yields null when fields, element or mapValue is missing from the
            // document.
            var element = document["fields"]?["element"]?["mapValue"];
            return new ParameterChange
            {
                DocumentId = document["name"].Value<string>().LastSplit('/'),
                CreatedAt = document.GetFieldValue<DateTime>("createdAt"),
                CurrentValue = document.GetFieldValue<string>("curState"),
                ElementExternalId = element?.GetFieldValue<string>("id"),
                ElementId = element?.GetFieldValue<string>("revitId"),
                ElementName = element?.GetFieldValue<string>("name"),
                ParamId = document.GetFieldValue<string>("paramId"),
                Method = document.GetFieldValue<string>("method"),
                ModelRevitId = element?.GetFieldValue<string>("modelRevitId"),
                Stage = document.GetFieldValue<string>("stage"),
            };
        }

        /// <summary>
        /// Uses the same room and space key mapping as CreateParamsWriteObject, without the step
        /// that avoids duplicate keys. Two parameters with the same key therefore write to one
        /// document, and the last one wins.
        /// </summary>
        private object CreateCategoryParamWriteObject(string userId, DateTime timestamp, string projectId, string categoryId, Param parameter)
        {
            // The key decides the document id: a parameter named "Room" is stored as .../room,
            // while any other parameter is stored under its Id.
            string writename = "NOIDFOUND";
            switch (parameter.Name.ToUpperInvariant())
            {
                case "TO ROOM":
                    writename = "toRoom";
                    break;
                case "FROM ROOM":
                    writename = "fromRoom";
                    break;
                case "ROOM":
                    writename = "room";
                    break;
                case "SPACE":
                    writename = "space";
                    break;
                default:
                    writename = parameter.Id;
                    break;
            }
            // createdAt and createdBy are in the mask, so each call sets them to this call's user
            // and time, even for a parameter document that already exists.
            return new
            {
                update = new
                {
                    fields = new
                    {
                        revitId = new
                        {
                            stringValue = parameter.Id
                        },
                        name = new
                        {
                            stringValue = parameter.Name
                        },
                        storageType = new
                        {
                            stringValue = parameter.StorageType ?? string.Empty
                        },
                        discipline = new
                        {
                            stringValue = parameter.Discipline ?? string.Empty
                        },
                        parameterType = new
                        {
                            stringValue = parameter.ParameterType ?? string.Empty
                        },
                        parameterGroup = new
                        {
                            stringValue = parameter.ParameterGroup ?? string.Empty
                        },
                        type = new
                        {
                            stringValue = parameter.Type ?? string.Empty
                        },
                        createdAt = new
                        {
                            timestampValue = timestamp
                        },
                        createdBy = new
                        {
                            referenceValue = Configuration.FirestoreRootPath + "/users/" + userId
                        },
                    },
                    name = $"{Configuration.FirestoreRootPath}/{PathHelper.CategoryParametersPath(projectId, categoryId)}/{writename}"
                },
                updateMask = new
                {
                    fieldPaths = new[] { "revitId", "name", "storageType", "discipline", "parameterType", "parameterGroup", "type", "createdAt", "createdBy" }
                }
            };
        }

        /// <summary>
        /// Reads the ids of the category's parameter documents, in pages of 5000, with each Param
        /// carrying only its Id.
        /// </summary>
        private async Task<Param[]> GetCategoryRevitParameters(UserContext userContext, string projectId, string categoryId)
        {
            List<Param> parameters = new List<Param>();
            using (var client = new HttpClient())
            {
                // Build Doc
                string query = StringUtility.FieldMaskQueryParameter(new[] { "revitId" });
                // The mask asks for revitId, but CreateCategoryParameters later reads only each
                // document's name.
                var url = Configuration.FirebaseApiBaseUrl + Configuration.FirestoreRootPath + "/" +
                                  PathHelper.CategoryParametersPath(projectId, categoryId) +
                                  "?" + 
                                  query +
                                  "&pageSize=5000" +                                  
                                  "&fields=documents(fields%2Cname)%2CnextPageToken";


                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userContext.Token);
                Boolean end = false;
                String pageToken = null;
                while (!end)
                {
                    string iterationurl = String.Copy(url);
                    if (!String.IsNullOrEmpty(pageToken))
                    {
                        iterationurl += "&pageToken=" + pageToken;
                    }

                    // The whole parsed page is passed on, and CreateCategoryParameters pulls its
                    // documents out.
                    var page = await GetPageList(client, new Uri(iterationurl));
                    string newToken = page.Item1;
                    end = string.IsNullOrEmpty(newToken);
                    pageToken = newToken;
                    parameters.AddRange(this.CreateCategoryParameters(page.Item2));
                }

                return parameters.ToArray();
            }
        }

        private async Task<Tuple<String, JToken>> GetPageList(HttpClient client, Uri url)
        {
            String pageToken = null;
            var response = await client.GetAsync(url).ContinueWithLogging(url);

            // The status is not checked; a body that is not JSON makes JToken.Parse throw, and the
            // exception reaches GetProjectCategories.
            var content = await response.Content.ReadAsStringAsync();
            var document = JToken.Parse(content);
            // The token is only taken when the page has documents, which stops the loop on an
            // empty or error page.
            if (document["documents"] != null && document["nextPageToken"] != null)
            {
                pageToken = document["nextPageToken"].ToString();
            }

            return Tuple.Create(pageToken, document);
        }

        private Param[] CreateCategoryParameters(JToken pageDocument)
        {
            List<Param> parameters = new List<Param>();
            var documents = pageDocument["documents"];
            if (documents != null)
            {
                foreach (var document in documents)
                {
                    // Each Param gets only Id, the last segment of the document name. That is the
                    // key chosen by CreateCategoryParamWriteObject, for example "room" for a
                    // parameter named Room, rather than the stored revitId.
                    var param = new Param
                    {
                        Id = document["name"].ToString().LastSplit('/'),
                    };
                    parameters.Add(param);
                }
            }
            
            return parameters.ToArray();
        }
    }
}
