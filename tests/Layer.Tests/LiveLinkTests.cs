using System.Collections.Concurrent;
using Autodesk.Revit.DB;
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

            _server.ProjectManager.UpdateUserLinkPath(user, ServerFixture.ProjectId, wall.Id.ToString(), wall.UniqueId, ServerFixture.SampleModelId).Wait();
            // Without a bound project nothing is written.
            _server.ProjectManager.UpdateUserLinkPath(user, null, "201", "other", ServerFixture.SampleModelId).Wait();
            var document = _server.UserManager.GetUserDocument(user);

            Assert.Equal((ServerFixture.ProjectId, "200", wall.UniqueId), (document.ProjectId, document.RevitId, document.ElementExternalId));
            Assert.Equal((ServerFixture.SampleModelId, "revit"), (document.ModelRevitId, document.App));
        }

        [Fact]
        public void TrackingToggleReachesTheUserDocumentSubscriber()
        {
            var user = _server.SignIn();
            var documents = new BlockingCollection<UserDocument>();
            var timeout = TimeSpan.FromSeconds(10);

            using (var source = new CancellationTokenSource())
            using (_server.UserManager.WhenUserDocumentChanges(user, source).Subscribe(documents.Add))
            {
                Assert.True(documents.TryTake(out var current, timeout));
                Assert.False(current.IsTracking);

                var updated = _server.UserManager.UpdateUserDocument(user, new UserDocument { IsTracking = true });

                Assert.True(updated.IsTracking);
                Assert.True(documents.TryTake(out var changed, timeout));
                Assert.True(changed.IsTracking);
                source.Cancel();
            }
        }
    }
}
