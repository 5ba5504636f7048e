/*
 * Exercises SendDataService and AssemblyFunctions on sample Revit models opened from temporary
 * copies, and the upload through ModelAccessor to the local server. The property and hierarchy
 * exports each return one LocalFile per phase, named after the model and phase. Records turns a
 * properties file into a map from object id to its property groups. Paths flattens a hierarchy
 * file into slash-joined root-to-leaf strings of one chosen key. The upload test posts exactly
 * what the two exports produced and compares it with what the server hands back.
 */
using System.Net;
using System.Net.Http;
using LAYER;
using LAYER.Accessors;
using LAYER.DataContracts.Revit;
using LAYER.Service;
using Layer.Common.DataContracts;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Layer.Tests
{
    public class SendDataTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public SendDataTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void PropertiesFileOfEachPhaseHoldsTypesInstancesInPhaseRoomsAndModel()
        {
            // This adds a String parameter in group PG_DATA to element 200; the export then shows
            // it under the Data label, beside the type's Type Name.
            var doc = ServerFixture.OpenModelWithParameters(200, new { id = 900001, name = "Fire Rating", storage = "String", group = "PG_DATA", value = "1 HR" });

            var files = new SendDataService(doc).SendModelProperties(null);

            // Files come back in phase order, Existing before New Construction, so indexes 0 and 1
            // below are those phases.
            Assert.Equal(new[] { "Sample.rvt-properties-Existing.json", "Sample.rvt-properties-New Construction.json" }, files.Select(f => f.Name));
            var existing = Records(files[0]);
            var built = Records(files[1]);
            // Types carry their own parameters under the group label; instances the type's and their own.
            Assert.Equal("300.000 mm", (string)existing[101]["Construction"]["Width"]);
            Assert.Equal(("300.000 mm", "North wall"), ((string)existing[200]["Construction"]["Width"], (string)existing[200]["Identity Data"]["Comments"]));
            Assert.Equal(("1 HR", "Exterior - 300mm"), ((string)existing[200]["Data"]["Fire Rating"], (string)existing[200]["Data"]["Type Name"]));
            // Element 201 has no parameter under the Data label, so indexing the missing Data
            // property gives null.
            Assert.Null(existing[201]["Data"]);
            // Wall 202 is demolished in New Construction; wall 203 and door 300 are Future in Existing.
            Assert.True(existing.ContainsKey(202) && existing.ContainsKey(203) && existing.ContainsKey(300));
            Assert.False(built.ContainsKey(202));
            // Rooms by their Phase parameter.
            Assert.Equal(new[] { 401 }, existing.Keys.Where(id => id > 400 && id < 500));
            Assert.Equal(new[] { 402, 403 }, built.Keys.Where(id => id > 400 && id < 500));
            // Object id 1 holds model-level values such as Project Name.
            Assert.Equal("Sample Project", (string)built[1]["Identity Data"]["Project Name"]);
            // A model without rooms, fascias or topography is exported as well.
            Assert.Equal(2, new SendDataService(ServerFixture.OpenModel("Link.rvt")).SendModelProperties(null).Count);
        }

        [Fact]
        public void RoomWithoutLevelIsAssembledAndNamesThatCleanAlikeKeepTheFirstValue()
        {
            // OpenModel copies the samples into a new temp folder, so editing the JSON at PathName
            // touches only this test's copy; the first document is discarded, and the file is
            // opened again after the write.
            var path = ServerFixture.OpenModel().PathName;
            var model = JObject.Parse(File.ReadAllText(path));
            var entry = (JObject)model["elements"].First(e => (long)e["id"] == 401);
            // Without a level entry, RoomAssemble returns an empty Floor instead of failing.
            entry.Remove("level");
            ((JArray)entry["parameters"]).Add(JObject.FromObject(new { id = 900001, name = "WidthHeight", storage = "String", group = "PG_DATA", value = "first" }));
            ((JArray)entry["parameters"]).Add(JObject.FromObject(new { id = 900002, name = "Width/Height", storage = "String", group = "PG_DATA", value = "second" }));
            File.WriteAllText(path, model.ToString());
            // Room 401 is fetched from a newly opened document because the file was edited after
            // OpenModel had read it.
            var room = (Autodesk.Revit.DB.Architecture.Room)new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path).GetElement(new Autodesk.Revit.DB.ElementId(401));

            var record = AssemblyFunctions.RoomAssemble(room);

            Assert.Empty(record.Floor);
            Assert.Equal(("Store", "first"), (record.Name, record.Param["WidthHeight"]));
        }

        [Fact]
        public void HierarchyFileHoldsModelCategoryFamilyTypeInstanceOfThePhase()
        {
            var files = new SendDataService(ServerFixture.OpenModel()).SendModelHierachy(null);

            Assert.Equal(new[] { "Sample.rvt-hierarchy-Existing.json", "Sample.rvt-hierarchy-New Construction.json" }, files.Select(f => f.Name));
            // With name as the key, paths read Model/category/family/type/instance; with objectid
            // the same chain is in ids, such as 1/-2000023/110/111/300 for door 300.
            var existing = Paths(files[0], "name");
            var built = Paths(files[1], "name");
            // An instance leaf is the family name followed by its id in brackets.
            Assert.Contains("Model/Doors/Single-Flush/0915 x 2134mm/Single-Flush [300]", existing);
            Assert.Contains("1/-2000023/110/111/300", Paths(files[0], "objectid"));
            Assert.Contains("Model/Walls/Basic Wall/Generic - 200mm/Basic Wall [202]", existing);
            Assert.DoesNotContain("Model/Walls/Basic Wall/Generic - 200mm/Basic Wall [202]", built);
            Assert.Contains("Model/Walls/Basic Wall/Generic - 200mm/Basic Wall [203]", built);
            // Assert.Equal compares the sequences in order, so 402 must come before 403.
            Assert.Equal(new[] { "Model/Rooms/Store [401]" }, existing.Where(p => p.StartsWith("Model/Rooms/")));
            Assert.Equal(new[] { "Model/Rooms/Office [402]", "Model/Rooms/Corridor [403]" }, built.Where(p => p.StartsWith("Model/Rooms/")));
        }

        [Fact]
        public void PostedFilesWithProjectAndModelAreWhatTheServerKeeps()
        {
            var user = _server.SignIn();
            var service = new SendDataService(ServerFixture.OpenModel());
            // The four files go into one list, the properties files followed by the hierarchy
            // files.
            var files = service.SendModelProperties(null);
            files.AddRange(service.SendModelHierachy(null));
            // The anonymous body carries projectId, modelRevitId and name/content pairs, and the
            // server is expected to store it unchanged.
            var data = new
            {
                projectId = ServerFixture.ProjectId,
                modelRevitId = ServerFixture.SampleModelId,
                files = files.Select(f => new { name = f.Name, content = File.ReadAllText(f.Path) }).ToArray()
            };

            // PostModelDataOnlyAsync returns the raw HTTP response, so a refused token shows up as
            // a 401 status, not as a response code.
            Assert.Equal(HttpStatusCode.Unauthorized, ModelAccessor.PostModelDataOnlyAsync(new UserContext { Token = "not-a-token" }, data).Result.StatusCode);
            Assert.True(ModelAccessor.PostModelDataOnlyAsync(user, data).Result.IsSuccessStatusCode);

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + user.Token);
                // A GET on the same function path returns the array of bodies the server kept. Its
                // single entry must deep-equal the posted data, so nothing was added, dropped or
                // reshaped.
                var kept = JArray.Parse(client.GetStringAsync($"http://127.0.0.1:{_server.Port}/{LAYER.Common.Configuration.FirebaseProjectId}/us-central1/forge-revitDataSync").Result);
                Assert.True(JToken.DeepEquals(JToken.FromObject(data), Assert.Single(kept)));
            }
        }

        private static Dictionary<int, JToken> Records(LocalFile file)
        {
            // Keys are each entry's objectid. ToDictionary throws on a repeated key, so a
            // duplicate objectid in one file fails the test.
            return JObject.Parse(File.ReadAllText(file.Path))["data"]["collection"].ToDictionary(c => (int)c["objectid"], c => c["properties"]);
        }

        /// <summary>
        /// Every root-to-leaf path of the hierarchy file, one key of each node joined by "/".
        /// </summary>
        private static List<string> Paths(LocalFile file, string key)
        {
            // A node with an objects array passes its own key plus "/" down to each child, and a
            // node without one ends a path. A Model root with a Doors child thus builds
            // Model/Doors/... until it reaches the instance leaf.
            IEnumerable<string> Walk(JToken node, string path) =>
                node["objects"] is JArray children
                    ? children.SelectMany(child => Walk(child, path + node[key] + "/"))
                    : new[] { path + node[key] };

            // Each top-level entry of data.objects starts its own walk from an empty prefix.
            return JObject.Parse(File.ReadAllText(file.Path))["data"]["objects"].SelectMany(root => Walk(root, string.Empty)).ToList();
        }
    }
}
