/*
 * Tests publishing models. Reflection runs PublishModelService's private GetLocalFiles, which
 * gathers the host model with or without its links, and its private PublishAction, which uploads
 * the files to the storage emulator under a group id. The test then reads each object's metadata
 * back over HTTP and checks that a completed publish is listed as a pending upload in the user's
 * document.
 */
using System.Net;
using System.Net.Http;
using System.Reflection;
using Autodesk.Revit.UI;
using LAYER;
using LAYER.Accessors;
using LAYER.DataContracts.Revit;
using LAYER.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Layer.Tests
{
    public class PublishTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Names the bucket in the storage object URLs that GetObject builds.
        /// </summary>
        private const string Bucket = "<firebase-storage-bucket>";

        private readonly ServerFixture _server;

        public PublishTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void GatheredFilesIncludeTheLinkedModelOnlyWithLinks()
        {
            var uiApp = OpenInRevit();

            var withLinks = LocalFiles(true, uiApp);
            var hostOnly = LocalFiles(false, uiApp);

            // With links, Link.rvt comes first and is marked linked; Sample.rvt is the host.
            Assert.Equal(new[] { ("Link.rvt", true), ("Sample.rvt", false) }, withLinks.Select(f => (f.Name, f.IsLinked)));
            Assert.True(withLinks.All(f => f.IsExist()));
            Assert.Equal(("Sample.rvt", false), hostOnly.Select(f => (f.Name, f.IsLinked)).Single());
        }

        [Fact]
        public void UploadedFilesCarryTheirGroupAndTheCompletedPublishIsListedForTheUser()
        {
            var user = _server.SignIn();
            var files = LocalFiles(true, OpenInRevit());
            var uploadGroupId = Guid.NewGuid();
            // PublishAction is private and returns an Action; it is given the files, a token
            // source, the group id and 0.
            var action = (Action)typeof(PublishModelService).GetMethod("PublishAction", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new PublishModelService(), new object[] { files, new CancellationTokenSource(), uploadGroupId, 0 });
            // App.UserContext is static; it is reset in finally so later tests do not inherit this
            // user.
            App.UserContext = user;
            try
            {
                action();
            }
            finally
            {
                App.UserContext = null;
            }

            // Each file is expected under models/{LocalId}/{Name}.
            var paths = files.Select(f => $"models/{user.LocalId}/{f.Name}").ToArray();
            foreach (var (file, path) in files.Zip(paths, (f, p) => (f, p)))
            {
                var resource = GetObject(path);
                Assert.Equal((uploadGroupId.ToString(), "true"), ((string)resource["metadata"]["uploadGroupId"], (string)resource["metadata"]["isForgeModel"]));
                // The stored size must equal the local file's length in bytes.
                Assert.Equal(new FileInfo(file.Path).Length, (long)resource["size"]);
            }

            // The host file's name is the first file not linked.
            var response = ModelAccessor.PostRevitPublishCompletedAsync(user.LocalId, paths, uploadGroupId, files.First(f => !f.IsLinked).Name).Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The completed publish must appear once, with the group id and the same paths in the
            // same order.
            var upload = Assert.Single(_server.UserManager.GetUserDocument(user).PendingRevitUploads);
            Assert.Equal(uploadGroupId.ToString(), upload.Id);
            Assert.Equal(paths, upload.Files);
        }

        /// <summary>
        /// The Revit stand-in with a fresh temporary copy of the sample model active.
        /// </summary>
        private static UIApplication OpenInRevit()
        {
            var uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            uiApp.OpenAndActivateDocument(ServerFixture.OpenModel().PathName);
            return uiApp;
        }

        private static List<LocalFile> LocalFiles(bool includeLinks, UIApplication uiApp)
        {
            var files = typeof(PublishModelService).GetMethod("GetLocalFiles", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new PublishModelService(), new object[] { includeLinks, uiApp });
            return ((IEnumerable<LocalFile>)files).ToList();
        }

        private JObject GetObject(string name)
        {
            using (var client = new HttpClient())
            {
                // EscapeDataString turns the slashes of the name into %2F, so the whole object
                // path stays one URL segment.
                var url = $"http://127.0.0.1:{_server.Port}/v0/b/{Uri.EscapeDataString(Bucket)}/o/{Uri.EscapeDataString(name)}";
                return JObject.Parse(client.GetStringAsync(url).Result);
            }
        }
    }
}
