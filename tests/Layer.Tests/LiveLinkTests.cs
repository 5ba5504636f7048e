using System.Collections.Concurrent;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LAYER;
using LAYER.DataContracts;
using Xunit;

namespace Layer.Tests
{
    public class LiveLinkTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public LiveLinkTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SelectedElementIsWrittenAsTheUserLinkPath()
        {
            var user = _server.SignIn();
            var wall = ServerFixture.OpenModel().GetElement(new ElementId(200));

            // Wait blocks until the write is done, so the read below sees it.
            _server.ProjectManager.UpdateUserLinkPath(user, ServerFixture.ProjectId, wall.Id.ToString(), wall.UniqueId, ServerFixture.SampleModelId).Wait();
            // Without a bound project nothing is written.
            _server.ProjectManager.UpdateUserLinkPath(user, null, "201", "other", ServerFixture.SampleModelId).Wait();
            // The read shows only the first write, so the call without a project wrote nothing.
            var document = _server.UserManager.GetUserDocument(user);

            Assert.Equal((ServerFixture.ProjectId, "200", wall.UniqueId), (document.ProjectId, document.RevitId, document.ElementExternalId));
            Assert.Equal((ServerFixture.SampleModelId, "revit"), (document.ModelRevitId, document.App));
        }

        [Fact]
        public void ElementAskedForByTheWebAppIsSelectedByExternalIdOrRevitIdAndLiveLinkResumes()
        {
            var uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            var document = uiApp.OpenAndActivateDocument(ServerFixture.OpenModel().PathName).Document;
            var liveLink = new LiveLink(uiApp);
            var app = _server.NewApp(("_uiApp", uiApp), ("_liveLink", liveLink));
            app.ModelRevitId = ServerFixture.SampleModelId;
            // GetElementIds returns a new list on each call, so each assertion sees the current
            // selection.
            ElementId[] Selected() => uiApp.ActiveUIDocument.Selection.GetElementIds().ToArray();
            try
            {
                app.SelectElement(new UserDocument { ModelRevitId = app.ModelRevitId, ElementExternalId = document.GetElement(new ElementId(200)).UniqueId });
                Assert.Equal(new[] { 200L }, Selected().Select(id => id.Value));
                // Without an external id the RevitId is used.
                app.SelectElement(new UserDocument { ModelRevitId = app.ModelRevitId, RevitId = "201" });
                Assert.Equal(new[] { 201L }, Selected().Select(id => id.Value));
                // An element the model does not have changes nothing.
                app.SelectElement(new UserDocument { ModelRevitId = app.ModelRevitId, ElementExternalId = "unknown", RevitId = "999" });
                Assert.Equal(new[] { 201L }, Selected().Select(id => id.Value));

                // A selection that fails still ends the pause.
                uiApp.SelectionChanged += (s, e) => throw new InvalidOperationException("Selection refused");
                // The handler throws on every later selection change; the test catches nothing, so
                // SelectElement must not throw here for the test to pass.
                app.SelectElement(new UserDocument { ModelRevitId = app.ModelRevitId, RevitId = "202" });
                Assert.False(liveLink.Pause);
            }
            finally
            {
                // ClearApp runs even when an assertion fails, so later tests do not see this app.
                ServerFixture.ClearApp();
            }
        }

        [Fact]
        public void TrackingToggleReachesTheUserDocumentSubscriber()
        {
            var user = _server.SignIn();
            // The subscriber adds each pushed document here; TryTake with a ten-second timeout
            // makes a missing push fail the test instead of hanging it.
            var documents = new BlockingCollection<UserDocument>();
            var timeout = TimeSpan.FromSeconds(10);

            using (var source = new CancellationTokenSource())
            using (_server.UserManager.WhenUserDocumentChanges(user, source).Subscribe(documents.Add))
            {
                // The first push is the current document, which does not track yet.
                Assert.True(documents.TryTake(out var current, timeout));
                Assert.False(current.IsTracking);

                var updated = _server.UserManager.UpdateUserDocument(user, new UserDocument { IsTracking = true });

                Assert.True(updated.IsTracking);
                Assert.True(documents.TryTake(out var changed, timeout));
                Assert.True(changed.IsTracking);
                // Cancelling ends the watch that was given the token source, before the
                // subscription is disposed.
                source.Cancel();
            }
        }
    }
}
