/*
 * Checks settings and project data served from the local server's seed through the resolved
 * IProjectManager and IModelAccessor: the app configuration, the signed-in user's project list, an
 * update round trip and a refused token. The update test saves m2 into p1 and leaves it there on
 * this class's fixture server.
 */
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Xunit;

namespace Layer.Tests
{
    public class ServerSettingsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public ServerSettingsTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void AppConfigIsReadFromTheServerSeed()
        {
            // GetAppConfig is synchronous and takes no signed-in user, unlike the other calls
            // here.
            var config = _server.ProjectManager.GetAppConfig();

            Assert.Equal("Layer", config.AppName);
            Assert.Equal("https://webapp.example/download", config.AddinDownloadUrl);
            // Exactly one add-in version, 1.0.0, is seeded.
            Assert.Equal(new Version(1, 0, 0), Assert.Single(config.AddinVersions).Version);
        }

        [Fact]
        public void UserProjectsListOnlyTheActiveLinkedProjects()
        {
            var projects = _server.ProjectManager.GetProjects(_server.SignIn()).Result;

            Assert.Equal("Sample Project", Assert.Single(projects).Name);
        }

        [Fact]
        public void UpdatedProjectReadsBackTheSame()
        {
            var user = _server.SignIn();
            var project = _server.ModelAccessor.GetProjectById(user, ServerFixture.ProjectId).Result.Project;
            // m2 carries ForceSync and one unit, so the round trip covers a boolean and a nested
            // array.
            project.ConnectedRevitModels = project.ConnectedRevitModels.Concat(new[]
            {
                new RevitModel { Id = "m2", Name = "Second.rvt", UnitType = "Imperial", ForceSync = true,
                    Units = new[] { new UnitInfo { Name = "Length", Unit = "Feet", Symbol = "ft", Accuracy = "0.01", Rounding = "Nearest" } } }
            }).ToArray();

            _server.ProjectManager.UpdateProject(user, project).Wait();
            var read = _server.ModelAccessor.GetProjectById(user, ServerFixture.ProjectId).Result.Project;

            // The model is picked by id, not by position, so stored order does not matter; the
            // count of two then shows the earlier model survived.
            var model = Assert.Single(read.ConnectedRevitModels, m => m.Id == "m2");
            Assert.Equal(2, read.ConnectedRevitModels.Length);
            Assert.True(model.ForceSync);
            Assert.Equal("Imperial", model.UnitType);
            var unit = Assert.Single(model.Units);
            Assert.Equal(("Length", "Feet", "ft", "0.01"), (unit.Name, unit.Unit, unit.Symbol, unit.Accuracy));
        }

        [Fact]
        public void RefusedTokenReachesTheCallerAsUnauthorized()
        {
            // LocalId is set, so only the token is wrong. Both the accessor and the manager must
            // turn the refusal into ResponseCodeType.Unauthorized instead of throwing.
            var user = new UserContext { LocalId = "u1", Token = "not-a-token" };

            Assert.Equal(ResponseCodeType.Unauthorized, _server.ModelAccessor.GetProjectById(user, ServerFixture.ProjectId).Result.ResponseCode);
            Assert.Equal(ResponseCodeType.Unauthorized, _server.ProjectManager.GetProjectCategories(user, ServerFixture.ProjectId).Result.ResponseCode);
        }
    }
}
