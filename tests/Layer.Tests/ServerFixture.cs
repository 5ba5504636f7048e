using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Autodesk.Revit.DB;
using LAYER;
using LAYER.Common.DI;
using LAYER.Contracts;
using Layer.Common.DataContracts;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Layer.Tests
{
    /// <summary>
    /// Starts the local Layer server from its seed on a free loopback port, points the add-in at it
    /// through the emulator variables, and resolves the add-in's classes as App does.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string Email = "user@example.com";
        public const string Password = "secret123";
        public const string ProjectId = "p1";
        public const string SampleModelId = "5f0c2d9e-8a41-4b73-b6e2-3c9d7a1e4f80";

        public ServerFixture()
        {
            Port = FreePort();
            Server = new LayerServer.Server(Path.Combine(Folder, "seed.json"));
            Server.Start(Port);
            foreach (var name in new[] { "FIRESTORE_EMULATOR_HOST", "FIREBASE_AUTH_EMULATOR_HOST", "FIREBASE_STORAGE_EMULATOR_HOST" })
            {
                Environment.SetEnvironmentVariable(name, $"127.0.0.1:{Port}");
            }

            Container = Bootstrapper.Bootrap(null);
        }

        /// <summary>
        /// The test assembly's folder, where the seed and the sample models are copied.
        /// </summary>
        public static string Folder => Path.GetDirectoryName(typeof(ServerFixture).Assembly.Location);

        public int Port { get; }

        public LayerServer.Server Server { get; }

        public IUnityContainer Container { get; }

        public IProjectManager ProjectManager => Container.Resolve<IProjectManager>();

        public IModelAccessor ModelAccessor => Container.Resolve<IModelAccessor>();

        public IUserManager UserManager => Container.Resolve<IUserManager>();

        public UserContext SignIn() => UserManager.SignInUser(new UserContext(), Email, Password).Result;

        /// <summary>
        /// Reads a document straight from the server, as Firestore REST JSON.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject GetDocument(UserContext user, string path)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + user.Token);
                var body = client.GetStringAsync($"http://127.0.0.1:{Port}/v1/{LAYER.Common.Configuration.FirestoreRootPath}/{path}").Result;
                return Newtonsoft.Json.Linq.JObject.Parse(body);
            }
        }

        /// <summary>
        /// Writes the fields of a document straight on the server, as Firestore REST JSON;
        /// pathAndQuery may carry an update mask.
        /// </summary>
        public bool PatchDocument(UserContext user, string pathAndQuery, string fieldsJson)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + user.Token);
                var url = $"http://127.0.0.1:{Port}/v1/{LAYER.Common.Configuration.FirestoreRootPath}/{pathAndQuery}";
                var request = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod("PATCH"), url) { Content = new System.Net.Http.StringContent("{\"fields\":" + fieldsJson + "}") };
                return client.SendAsync(request).Result.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Opens a fresh copy of a sample model through the Revit stand-in.
        /// </summary>
        public static Document OpenModel(string name = "Sample.rvt")
        {
            var folder = Path.Combine(Path.GetTempPath(), "layer-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var file in new[] { "Sample.rvt", "Link.rvt" })
            {
                File.Copy(Path.Combine(Folder, file), Path.Combine(folder, file));
            }

            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(Path.Combine(folder, name));
        }

        /// <summary>
        /// Opens a fresh copy of the sample model with parameter entries added to one element.
        /// </summary>
        public static Document OpenModelWithParameters(long elementId, params object[] parameters)
        {
            var path = OpenModel().PathName;
            var model = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
            var entries = (Newtonsoft.Json.Linq.JArray)model["elements"].First(e => (long)e["id"] == elementId)["parameters"];
            foreach (var parameter in parameters)
            {
                entries.Add(Newtonsoft.Json.Linq.JObject.FromObject(parameter));
            }
            File.WriteAllText(path, model.ToString());
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
        }

        /// <summary>
        /// The add-in's App as Revit holds it after startup, less the ribbon (WPF): Instance, with
        /// these classes and the private fields named; ClearApp takes it away again.
        /// </summary>
        public App NewApp(params (string Field, object Value)[] fields)
        {
            var app = new App { Container = Container };
            foreach (var (field, value) in fields)
            {
                typeof(App).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, value);
            }
            typeof(App).GetField("_app", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, app);
            return app;
        }

        public static void ClearApp()
        {
            typeof(App).GetField("_app", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            App.UserContext = null;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
