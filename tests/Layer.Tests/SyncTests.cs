/*
 * Exercises syncing between a Revit model and the server through the shared fixture: most tests
 * sign in, open the sample model, attach categories with phase, workset or design-option filters,
 * change the model in a transaction and read the server's documents back by path. Sync captures
 * that transaction's DocumentChanged arguments, turns the added, modified and deleted ids into
 * sync elements and sends them in one request. Fields and ParameterValue then look up the stored
 * fields, giving null when a document is absent. Other tests cover saving a mapping twice, a
 * refused token, an app's change handler and the queue file.
 */
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using LAYER;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Newtonsoft.Json.Linq;
using Xunit;
using Category = Layer.Common.DataContracts.Category;

namespace Layer.Tests
{
    public class SyncTests : IClassFixture<ServerFixture>
    {
        private const string ModelId = ServerFixture.SampleModelId;
        /// <summary>
        /// Category ids as the server keys them; they form part of the parameter-value document
        /// paths.
        /// </summary>
        private const string Walls = "-2000011", Doors = "-2000023", Rooms = "-2000160";
        /// <summary>
        /// Parameter ids used as field keys inside a parameter-value document.
        /// </summary>
        private const string Comments = "-1010106", Number = "-1006900";

        private readonly ServerFixture _server;

        public SyncTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ChangedNewAndDeletedElementsUpdateCreateAndSoftDeleteTheServersElements()
        {
            var user = _server.SignIn();
            var doc = ServerFixture.OpenModel();
            Attach(user, doc, AttachTests.Attachable(doc, BuiltInCategory.OST_Walls, ModelId));
            ElementId copy = null;

            // One transaction modifies 200, copies 201 and deletes 202, so a single sync carries
            // an add, a modify and a delete.
            var response = Sync(user, doc, () =>
            {
                doc.GetElement(new ElementId(200)).LookupParameter("Comments").Set("Changed");
                copy = ElementTransformUtils.CopyElement(doc, new ElementId(201), new XYZ(10, 0, 0)).Single();
                doc.Delete(new ElementId(202));
            });

            Assert.Equal(ResponseCodeType.Success, response.ResponseCode);
            Assert.Equal("Changed", ParameterValue(user, Walls, "200", Comments));
            // Elements are stored under their Revit id and the model id joined by a hyphen; the
            // copy's id is only known once the transaction has run.
            var created = Fields(user, $"projects/p1/elements/{copy}-{ModelId}");
            Assert.Equal((copy.ToString(), ModelId), ((string)created["revitId"]["stringValue"], (string)created["modelRevitId"]["stringValue"]));
            // Deletion is soft: the document stays and gains deletedAt, while 201, the source of
            // the copy, gets none.
            Assert.NotNull(Fields(user, $"projects/p1/elements/202-{ModelId}")["deletedAt"]);
            Assert.Null(Fields(user, $"projects/p1/elements/201-{ModelId}")["deletedAt"]);

            // A Delete as SyncUtility.DoSync builds it from the server's element: category set, no parameters.
            var delete = new SyncElement { CategoryId = Walls, RevitId = "203", ModelRevitId = ModelId, SyncType = SyncType.Delete };
            Assert.Equal(ResponseCodeType.Success, _server.ProjectManager.SyncElements(user, new SyncRequest { Elements = new[] { delete } }).Result.ResponseCode);
            Assert.NotNull(Fields(user, $"projects/p1/elements/203-{ModelId}")["deletedAt"]);
        }

        [Fact]
        public void OnlyElementsInCheckedPhasesWorksetsAndDesignOptionsAreSent()
        {
            var user = _server.SignIn();
            var doc = ServerFixture.OpenModel();
            Attach(user, doc,
                AttachTests.Attachable(doc, BuiltInCategory.OST_Walls, ModelId, worksetsOff: new[] { "0" }),
                AttachTests.Attachable(doc, BuiltInCategory.OST_Doors, ModelId, phasesOff: new[] { "10" }, optionsOff: new[] { "41" }),
                AttachTests.Attachable(doc, BuiltInCategory.OST_Rooms, ModelId, phasesOff: new[] { "10" }));

            // Every listed element is changed in the model whatever the filters, so any value
            // missing on the server was held back by its category's filters.
            Sync(user, doc, () =>
            {
                foreach (var id in new[] { 200, 300, 301, 302 })
                {
                    doc.GetElement(new ElementId(id)).LookupParameter("Comments").Set("Synced");
                }
                foreach (var id in new[] { 401, 402 })
                {
                    doc.GetElement(new ElementId(id)).LookupParameter("Number").Set("S");
                }
            });

            // Wall 200 is in an unchecked workset, door 301 and room 401 in an unchecked phase,
            // door 302 in an unchecked design option.
            Assert.NotEqual("Synced", ParameterValue(user, Walls, "200", Comments));
            Assert.NotEqual("Synced", ParameterValue(user, Doors, "301", Comments));
            Assert.NotEqual("Synced", ParameterValue(user, Doors, "302", Comments));
            Assert.NotEqual("S", ParameterValue(user, Rooms, "401", Number));
            // Door 300 is in the main model ("0" checked), room 402 in a checked phase.
            Assert.Equal("Synced", ParameterValue(user, Doors, "300", Comments));
            Assert.Equal("S", ParameterValue(user, Rooms, "402", Number));
        }

        [Fact]
        public void MappingSavedAgainIsKeptAndARefusedTokenIsReported()
        {
            var user = _server.SignIn();
            // Saving the same mapping twice and then asserting a single match shows the second
            // save does not add a duplicate.
            var mapping = new[] { new ElementMapping { ElementId = "layer-999", RevitId = "999", ModelRevitId = ModelId } };

            Assert.Equal(ResponseCodeType.Success, _server.ModelAccessor.SaveElementMappings(user, ServerFixture.ProjectId, mapping).Result.ResponseCode);
            Assert.Equal(ResponseCodeType.Success, _server.ModelAccessor.SaveElementMappings(user, ServerFixture.ProjectId, mapping).Result.ResponseCode);

            Assert.Single(_server.ModelAccessor.GetProjectElementMappings(user, ServerFixture.ProjectId).Result.Mappings, m => m.RevitId == "999" && m.ElementId == "layer-999");
            // A refused token comes back as an Unauthorized response code, not as an exception
            // from Result.
            Assert.Equal(ResponseCodeType.Unauthorized, _server.ModelAccessor.SaveElementMappings(new UserContext { Token = "not-a-token" }, ServerFixture.ProjectId, mapping).Result.ResponseCode);
        }

        [Fact]
        public void ElementAddedBeforeTheQueueExistsLeavesTheChangeEventWhole()
        {
            var doc = ServerFixture.OpenModel();
            var app = _server.NewApp();
            app.ModelRevitId = ModelId;
            // The handler is private, so a delegate is bound to it by name through reflection;
            // only the model id is set on the app beforehand.
            var handler = (EventHandler<DocumentChangedEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<DocumentChangedEventArgs>), app, "ControlledApplication_DocumentChanged");
            doc.Application.DocumentChanged += handler;
            try
            {
                using (var transaction = new Transaction(doc, "Copy"))
                {
                    transaction.Start();
                    ElementTransformUtils.CopyElement(doc, new ElementId(201), new XYZ(10, 0, 0));
                    // This assertion is the whole check: with the handler attached, the copy's
                    // transaction must still commit.
                    Assert.Equal(TransactionStatus.Committed, transaction.Commit());
                }
            }
            finally
            {
                // Detaching the handler and clearing the app in finally keeps them from reacting
                // to later tests' changes.
                doc.Application.DocumentChanged -= handler;
                ServerFixture.ClearApp();
            }
        }

        [Fact]
        public void QueuedItemsAreInANewQueueUntilCleared()
        {
            // The queue persists to queue.json under the user's application-data folder; its prior
            // contents are kept here and restored in finally.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Layer", "queue.json");
            var found = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                var queue = new ElementQueue();
                queue.Add(new QueueItem { Element = new SyncElement { RevitId = "200", ModelRevitId = ModelId, SyncType = SyncType.Modify }, Timestamp = DateTime.Now });
                // SaveSnapshot writes the items to disk, so a second queue constructed afterwards
                // can read them back.
                queue.SaveSnapshot();

                var reloaded = new ElementQueue();
                Assert.Contains(Items(reloaded), i => i.Element.RevitId == "200" && i.Element.SyncType == SyncType.Modify);
                // Clearing and saving again must leave a newly constructed queue empty, which
                // shows the file carries the items.
                reloaded.Clear();
                reloaded.SaveSnapshot();
                Assert.Empty(Items(new ElementQueue()));
            }
            finally
            {
                if (found != null)
                {
                    File.WriteAllText(path, found);
                }
                else
                {
                    // No file existed before the test, so the one it created is removed.
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Fails the test at once unless the server reports success for attaching these categories
        /// to the fixture's project.
        /// </summary>
        private void Attach(UserContext user, Document doc, params Category[] categories)
        {
            var response = _server.ProjectManager.AttachCategoriesToProject(user, doc, ModelId, categories, ServerFixture.ProjectId).Result;
            Assert.Equal(ResponseCodeType.Success, response.ResponseCode);
        }

        /// <summary>
        /// Makes the change in a transaction, turns what DocumentChanged reports into sync elements
        /// as App does (less the element types it also queues, which never sync), and sends them as
        /// ElementQueue does.
        /// </summary>
        private SyncResponse Sync(UserContext user, Document doc, Action change)
        {
            // Only the last DocumentChanged event is kept; if the change raised none, changed
            // stays null and building the elements below throws.
            DocumentChangedEventArgs changed = null;
            EventHandler<DocumentChangedEventArgs> seen = (s, e) => changed = e;
            doc.Application.DocumentChanged += seen;
            using (var transaction = new Transaction(doc, "Change"))
            {
                transaction.Start();
                change();
                transaction.Commit();
            }
            doc.Application.DocumentChanged -= seen;

            // Deleted elements can no longer be read from the document, so their sync element
            // carries only the ids and the type, while added and modified ones are built from the
            // live element.
            var elements = changed.GetAddedElementIds().Select(id => SyncElementOf(doc, id, SyncType.Add))
                .Concat(changed.GetModifiedElementIds().Select(id => SyncElementOf(doc, id, SyncType.Modify)))
                .Concat(changed.GetDeletedElementIds().Select(id => new SyncElement { RevitId = id.ToString(), ModelRevitId = ModelId, SyncType = SyncType.Delete }));
            return _server.ProjectManager.SyncElements(user, new SyncRequest { Elements = elements.ToArray() }).Result;
        }

        private static SyncElement SyncElementOf(Document doc, ElementId id, SyncType type)
        {
            // GetSyncElement builds the element's data for the model id; the sync type is set
            // afterwards because the same builder serves both adds and modifies.
            var element = doc.GetElement(id).GetSyncElement(ModelId);
            element.SyncType = type;
            return element;
        }

        private string ParameterValue(UserContext user, string categoryId, string revitId, string parameterId) =>
            (string)Fields(user, $"projects/p1/categories/{categoryId}/revit-parameter-values/{revitId}-{ModelId}")?[parameterId]?["mapValue"]["fields"]["value"]["stringValue"];

        /// <summary>
        /// The document's fields, or null when the server has no such document.
        /// </summary>
        private JObject Fields(UserContext user, string path)
        {
            // Any AggregateException from GetDocument is taken to mean the document does not
            // exist.
            try
            {
                return (JObject)_server.GetDocument(user, path)["fields"];
            }
            catch (AggregateException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads ElementQueue's private _items list by reflection; renaming or retyping that field
        /// makes this fail with a null reference or invalid cast.
        /// </summary>
        private static List<QueueItem> Items(ElementQueue queue) =>
            (List<QueueItem>)typeof(ElementQueue).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(queue);
    }
}
