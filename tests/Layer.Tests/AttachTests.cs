/*
 * Tests attaching Revit categories to a project, the named GUID kept in a model, and the filter
 * selection dialog. All tests in the class share one ServerFixture through IClassFixture and read
 * results back through its ProjectManager and ModelAccessor. Attachable builds the categories the
 * attach tests pass in. The main test attaches two categories from the sample model, checks the
 * saved model, units, filters and elements, then attaches a link model and checks that the first
 * model's units are unchanged. Click and ClosingMessageBoxes let the dialog test drive WinForms
 * without a user.
 */
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using LAYER;
using LAYER.Forms;
using LAYER.Utils;
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Xunit;
using Category = Layer.Common.DataContracts.Category;
using Filter = Layer.Common.DataContracts.Filter;

namespace Layer.Tests
{
    public class AttachTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public AttachTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// A category as AttachForm passes it: every phase, workset and design option of the model
        /// ("0" is Main Model) for this model id, all checked except the ids given.
        /// </summary>
        public static Category Attachable(Document doc, BuiltInCategory category, string modelId,
            string[] phasesOff = null, string[] worksetsOff = null, string[] optionsOff = null)
        {
            // Checked is false only when off contains the id: with off null, off?.Contains gives
            // null, and null != true is true, so every item is checked. For example, worksets 0
            // and 1 with off {"1"} give (0, true) and (1, false).
            Filter[] Filters(IEnumerable<(string Id, string Name)> items, string[] off) =>
                items.Select(i => new Filter { Id = i.Id, Name = i.Name, Checked = off?.Contains(i.Id) != true }).ToArray();

            // Design option "0" is listed first, then each design option of the document as (id
            // string, name).
            var options = new[] { ("0", "Main Model") }.Concat(doc.GetDesignOptions().Select(d => (d.Id.ToString(), d.Name)));
            // RevitId is the BuiltInCategory's integer as a string; the test below looks walls up
            // as -2000011 and doors as -2000023.
            return new Category
            {
                IsRevit = true,
                Name = Autodesk.Revit.DB.Category.GetCategory(doc, category).Name,
                RevitId = ((int)category).ToString(),
                Models = new[]
                {
                    new CategoryModel
                    {
                        // There is only one CategoryModel, so the category carries filters for
                        // this model id alone.
                        Id = modelId,
                        Phases = Filters(doc.GetPhases().Select(p => (p.Id.ToString(), p.Name)), phasesOff),
                        Worksets = Filters(doc.GetWorksets().Select(w => (w.Id.ToString(), w.Name)), worksetsOff),
                        DesignOptions = Filters(options, optionsOff)
                    }
                }
            };
        }

        [Fact]
        public void AttachSavesModelFiltersAndElementsAndASecondModelKeepsTheFirstModelsUnits()
        {
            var user = _server.SignIn();
            var sample = ServerFixture.OpenModel();
            // Walls leave workset "1" unchecked and doors leave design option "41" unchecked; the
            // filter assertions below check exactly these.
            var categories = new[]
            {
                Attachable(sample, BuiltInCategory.OST_Walls, ServerFixture.SampleModelId, worksetsOff: new[] { "1" }),
                Attachable(sample, BuiltInCategory.OST_Doors, ServerFixture.SampleModelId, optionsOff: new[] { "41" })
            };
            // A project category that lists no model and that this model does not attach.
            Assert.True(_server.PatchDocument(user, "projects/p1/categories/-2000014", "{\"revitId\":{\"stringValue\":\"-2000014\"},\"name\":{\"stringValue\":\"Windows\"}}"));

            // Result blocks until the attach task ends, so the reads below see what it saved.
            var attached = _server.ProjectManager.AttachCategoriesToProject(user, sample, ServerFixture.SampleModelId, categories, ServerFixture.ProjectId).Result;

            Assert.Equal(ResponseCodeType.Success, attached.ResponseCode);
            var model = Assert.Single(Project(user).ConnectedRevitModels);
            // The first model attached is named Sample, is Metric and carries seven unit entries,
            // with Length in millimetres.
            Assert.Equal(("Sample", "Metric", 7), (model.Name, model.UnitType, model.Units.Length));
            Assert.Equal("Millimeters", model.Units.Single(u => u.Name == "Length").Unit);
            var saved = _server.ProjectManager.GetProjectCategories(user, ServerFixture.ProjectId).Result.RevitCategories;
            var walls = saved.Single(c => c.RevitId == "-2000011").Models.Single(m => m.Id == ServerFixture.SampleModelId);
            var doors = saved.Single(c => c.RevitId == "-2000023").Models.Single(m => m.Id == ServerFixture.SampleModelId);
            // The saved filters keep their order and the checks Attachable gave them.
            Assert.Equal(new[] { ("0", true), ("1", false) }, walls.Worksets.Select(w => (w.Id, w.Checked)));
            Assert.Equal(new[] { ("0", true), ("41", false) }, doors.DesignOptions.Select(d => (d.Id, d.Checked)));
            // Every placed wall and door, less door 302 in the unchecked design option.
            Assert.Equal(new[] { "200", "201", "202", "203", "300", "301" }, ElementIds(user, ServerFixture.SampleModelId));

            var link = ServerFixture.OpenModel("Link.rvt");
            // Passing true creates the model's GUID when it has none; its string then serves as
            // the link's model id.
            JtNamedGuidStorage.Get(link, "Layer", out var linkGuid, true);
            var linkId = linkGuid.ToString();
            var second = _server.ProjectManager.AttachCategoriesToProject(user, link, linkId,
                new[] { Attachable(link, BuiltInCategory.OST_Walls, linkId) }, ServerFixture.ProjectId).Result;

            Assert.Equal(ResponseCodeType.Success, second.ResponseCode);
            var models = Project(user).ConnectedRevitModels;
            Assert.Equal("Link", models.Single(m => m.Id == linkId).Name);
            // The units are compared as tuples of every field, so the second attach must leave the
            // sample model's units as they were.
            Assert.Equal(Units(model), Units(models.Single(m => m.Id == ServerFixture.SampleModelId)));
            // Only wall 200 is attached under the link's id.
            Assert.Equal(new[] { "200" }, ElementIds(user, linkId));
        }

        [Fact]
        public void NamedGuidIsCreatedOnceAndKeptThroughSaveAndReopen()
        {
            var link = ServerFixture.OpenModel("Link.rvt");

            // Passing false only reads, so this false shows that the opened link has no GUID
            // stored yet; the test depends on that.
            Assert.False(JtNamedGuidStorage.Get(link, "Layer", out _, false));
            Assert.True(JtNamedGuidStorage.Get(link, "Layer", out var first, true));
            // A second call with create true must return the GUID made by the first.
            JtNamedGuidStorage.Get(link, "Layer", out var second, true);
            link.Save();
            // A new Application reopens the saved file from its path, so third can equal first
            // only if the GUID was written to the file.
            var reopened = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(link.PathName);
            JtNamedGuidStorage.Get(reopened, "Layer", out var third, true);

            Assert.NotEqual(Guid.Empty, first);
            Assert.Equal(first, second);
            Assert.Equal(first, third);
        }

        [Fact]
        public void FilterDialogRefusesAnEmptySelectionAndItsLinkChecksAndUnchecksAll()
        {
            var items = new[]
            {
                new FilterItem { Id = "10", Name = "Existing", Checked = true },
                new FilterItem { Id = "11", Name = "New Construction" }
            };
            using (var dialog = new SelectFilterDialog(items, "Phases"))
            {
                // The dialog is shown modeless, so the test keeps control and can read the
                // dialog's state.
                dialog.Show();
                var list = (CheckedListBox)dialog.Controls["checkList"];
                var link = dialog.Controls["toggleLink"];
                // Find with true searches nested controls, unlike the indexer used for the list
                // and the link.
                var update = (Button)dialog.Controls.Find("updateButton", true).Single();

                Click(link);
                // Only Existing starts checked, so the first click checks both items and turns the
                // text to Unselect All; the second click clears both.
                Assert.Equal((2, "Unselect All"), (list.CheckedItems.Count, link.Text));
                Click(link);
                Assert.Equal((0, "Select All"), (list.CheckedItems.Count, link.Text));

                // With nothing checked, update opens a message box; the helper closes it so
                // PerformClick returns, and the dialog neither sets a result nor keeps a
                // selection.
                ClosingMessageBoxes(dialog, update.PerformClick);
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Assert.Null(dialog.SelectedItems);

                // Checking only item 1 makes update accept, with just "11" selected.
                list.SetItemChecked(1, true);
                update.PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal("11", Assert.Single(dialog.SelectedItems).Id);
            }
        }

        private Project Project(UserContext user) => _server.ModelAccessor.GetProjectById(user, ServerFixture.ProjectId).Result.Project;

        /// <summary>
        /// Ids are sorted as strings, so the expected arrays are listed in that order.
        /// </summary>
        private string[] ElementIds(UserContext user, string modelId) =>
            _server.ProjectManager.GetProjectElements(user, ServerFixture.ProjectId).Result.Attached
                .Where(e => e.ModelRevitId == modelId).Select(e => e.RevitId).OrderBy(id => id).ToArray();

        /// <summary>
        /// ToArray gives a plain sequence, which Assert.Equal compares item by item.
        /// </summary>
        private static IEnumerable<(string, string, string, string, string)> Units(RevitModel model) =>
            model.Units.Select(u => (u.Name, u.Unit, u.Symbol, u.Accuracy, u.Rounding)).ToArray();

        /// <summary>
        /// Control.OnClick is protected, so reflection calls it to raise the control's Click
        /// handlers, since a plain Control has no public PerformClick.
        /// </summary>
        private static void Click(System.Windows.Forms.Control control) =>
            typeof(System.Windows.Forms.Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });

        /// <summary>
        /// Runs the action while a timer closes any other form it opens (a MessageBox).
        /// </summary>
        private static void ClosingMessageBoxes(Form owner, Action action)
        {
            // A WinForms timer ticks on the UI thread's message loop, and the modal loop of a
            // MessageBox pumps messages, so Tick runs while the box is open.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot first, because closing a form removes it from
                    // OpenForms during the loop.
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f != owner).ToList())
                    {
                        form.Close();
                    }
                };
                timer.Start();
                // When the action returns, disposing the timer stops it.
                action();
            }
        }
    }
}
