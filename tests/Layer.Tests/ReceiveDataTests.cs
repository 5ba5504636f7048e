/*
 * Tests receiving parameter changes from the web app. Change logs are written straight to the
 * Firestore emulator; GetParameterChanges reads back the pending ones for one model, and
 * SaveParameterChanges sets each log's stage according to its check and the discard flag. Further
 * tests check that ParameterService finds parameters by id or by Base64 name and writes them by
 * storage type, and that SaveParameterChangesForm answers according to the button pressed.
 */
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using LAYER.Forms;
using LAYER.Service;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Layer.Tests
{
    public class ReceiveDataTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public ReceiveDataTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void PendingChangesOfThisModelAreReceivedAndSavedAsTheUserChose()
        {
            var user = _server.SignIn();
            var model = ServerFixture.SampleModelId;
            // Logs a and a-old both change element 200, a one minute ago and a-old two; other
            // belongs to another model and done is already accepted, so only a, b and c are
            // expected back.
            AddLogs(user,
                Log("a", "pending", model, "200", "Changed", 1),
                Log("a-old", "pending", model, "200", "Older", 2),
                Log("b", "pending", model, "201", "B", 1),
                Log("c", "pending", model, "203", "C", 1),
                Log("other", "pending", "another-model", "200", "X", 1),
                Log("done", "accepted", model, "202", "Y", 1));

            var changes = _server.ProjectManager.GetParameterChanges(user, ServerFixture.ProjectId, model).Result;

            Assert.Equal(new[] { "a", "b", "c" }, changes.Select(c => c.DocumentId).OrderBy(id => id));
            var a = changes.Single(c => c.DocumentId == "a");
            // The external id is "wall-" plus the revit id, as Log writes it; ParamId is the
            // Comments id that every log uses.
            Assert.Equal(("wall-200", "200", "-1010106", "Changed"), (a.ElementExternalId, a.ElementId, a.ParamId, a.CurrentValue));

            // Kept for later: the checked change is accepted, the unchecked ones stay pending.
            foreach (var change in changes.Where(c => c != a))
            {
                // Only a stays checked.
                change.Checked = false;
            }
            Assert.Equal(ResponseCodeType.Success, _server.ProjectManager.SaveParameterChanges(user, ServerFixture.ProjectId, changes, false).Result.ResponseCode);
            // Stage reads each log's stage back from the server.
            Assert.Equal(new[] { "accepted", "pending", "pending" }, new[] { "a", "b", "c" }.Select(id => Stage(user, id)));

            // Discarded: the checked change is accepted, the unchecked one rejected.
            var rest = _server.ProjectManager.GetParameterChanges(user, ServerFixture.ProjectId, model).Result;
            rest.Single(c => c.DocumentId == "c").Checked = false;
            // true discards, so c, which is unchecked, ends up rejected, while b, which is still
            // checked, is accepted.
            _server.ProjectManager.SaveParameterChanges(user, ServerFixture.ProjectId, rest, true).Wait();
            Assert.Equal(new[] { "accepted", "rejected" }, new[] { "b", "c" }.Select(id => Stage(user, id)));
        }

        [Fact]
        public void ParametersAreFoundByIdOrBase64NameAndWrittenByStorageType()
        {
            // Element 200 gets an extra Base Constraint parameter with ElementId storage and value
            // 20.
            var doc = ServerFixture.OpenModelWithParameters(200, new { id = -1001107, name = "Base Constraint", storage = "ElementId", group = "PG_CONSTRAINTS", value = 20 });
            var wall = doc.GetElement(new ElementId(200));
            // A ParamId is either a built-in parameter id or the Base64 of a UTF-8 name; this one
            // encodes "Instance-Unconnected Height".
            var height = Convert.ToBase64String(Encoding.UTF8.GetBytes("Instance-Unconnected Height"));
            Parameter Find(string paramId) => ParameterService.LookupParameter(new ParameterChange { ParamId = paramId }, wall);
            // Set finds the parameter again by the same id before writing it.
            bool Set(string paramId, string value) => ParameterService.SetParamaterValue(new ParameterChange { ParamId = paramId, CurrentValue = value }, Find(paramId));

            Assert.Equal("Comments", Find("-1010106").Definition.Name);
            Assert.Equal("Unconnected Height", Find(height).Definition.Name);
            // The writes are made inside a started transaction, which is committed before the
            // values are read.
            using (var transaction = new Transaction(doc, "Receive Data"))
            {
                transaction.Start();
                Assert.True(Set("-1010106", "Changed"));
                Assert.True(Set("-1001154", "0"));
                Assert.False(Set("-1001154", "no"));
                // 2500 is taken as millimetres and stored in feet: 2500 / 304.8 is about 8.2021,
                // checked to nine decimal places below.
                Assert.True(Set(height, "2500"));
                // For ElementId storage, "21" becomes ElementId 21.
                Assert.True(Set("-1001107", "21"));
                transaction.Commit();
            }

            Assert.Equal("Changed", wall.LookupParameter("Comments").AsString());
            Assert.Equal(0, wall.LookupParameter("Room Bounding").AsInteger());
            Assert.Equal(2500 / 304.8, wall.LookupParameter("Unconnected Height").AsDouble(), 9);
            Assert.Equal(new ElementId(21), wall.LookupParameter("Base Constraint").AsElementId());
        }

        [Fact]
        public void SaveParameterChangesFormAnswersFromItsButtons()
        {
            // Each button must close the form with its own DialogResult.
            foreach (var (button, answer) in new[] { ("acceptButton", DialogResult.Yes), ("discardButton", DialogResult.No), ("cancelButton", DialogResult.Cancel) })
            {
                // The count passed in appears in the title text.
                using (var form = new SaveParameterChangesForm(2))
                {
                    form.Show();
                    Assert.Contains("the 2 parameter changes", form.Controls["titleLabel"].Text);
                    ((Button)form.Controls[button]).PerformClick();
                    Assert.Equal(answer, form.DialogResult);
                }
            }
        }

        /// <summary>
        /// A parameter change log of the Comments parameter, as the web app writes it.
        /// </summary>
        private static JObject Log(string id, string stage, string model, string revitId, string value, int minutesAgo)
        {
            // Text wraps a string as a Firestore stringValue.
            JObject Text(string text) => new JObject { ["stringValue"] = text };
            // One Firestore REST update write: the document name under the project's log, and
            // typed fields; createdAt is set minutesAgo minutes before now in round-trip format.
            return new JObject
            {
                ["update"] = new JObject
                {
                    ["name"] = $"{LAYER.Common.Configuration.FirestoreRootPath}/projects/{ServerFixture.ProjectId}/log/{id}",
                    ["fields"] = new JObject
                    {
                        ["method"] = Text("revit_param_updated"),
                        ["stage"] = Text(stage),
                        ["createdAt"] = new JObject { ["timestampValue"] = DateTime.UtcNow.AddMinutes(-minutesAgo).ToString("o") },
                        ["curState"] = Text(value),
                        ["paramId"] = Text("-1010106"),
                        ["element"] = new JObject
                        {
                            ["mapValue"] = new JObject
                            {
                                ["fields"] = new JObject { ["id"] = Text("wall-" + revitId), ["revitId"] = Text(revitId), ["name"] = Text("Wall"), ["modelRevitId"] = Text(model) }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// All writes go in one commit request with the user's bearer token;
        /// EnsureSuccessStatusCode throws if the emulator refuses them.
        /// </summary>
        private void AddLogs(UserContext user, params JObject[] writes)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + user.Token);
                var body = new StringContent(new JObject { ["writes"] = new JArray(writes) }.ToString(), Encoding.UTF8, "application/json");
                client.PostAsync($"http://127.0.0.1:{_server.Port}/v1/{LAYER.Common.Configuration.FirestoreRootPath}:commit", body).Result.EnsureSuccessStatusCode();
            }
        }

        private string Stage(UserContext user, string id)
        {
            // Returns the string in the log document's stage field.
            return (string)_server.GetDocument(user, $"projects/{ServerFixture.ProjectId}/log/{id}")["fields"]["stage"]["stringValue"];
        }
    }
}
