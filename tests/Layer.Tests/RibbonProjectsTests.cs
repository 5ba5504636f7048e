/*
 * Checks the project lookups the add-in makes for a model against the fixture's seeded local
 * server: related projects by file name, a project by model id, and removing one connected model.
 * Each test signs in first, then calls the resolved IProjectManager or IModelAccessor and blocks
 * on Result. The disconnect test writes to the seeded project p1 through UpdateProject, adding m2
 * and then filtering it out again.
 */
using Layer.Common.DataContracts;
using Layer.Common.DataContracts.Enums;
using Xunit;

namespace Layer.Tests
{
    public class RibbonProjectsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public RibbonProjectsTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void RelatedProjectsOfTheModelFileComeInTheShapeTheRibbonReads()
        {
            var user = _server.SignIn();

            var response = _server.ProjectManager.GetRelatedProjects(user, "Sample.rvt").Result;

            Assert.Equal(ResponseCodeType.Success, response.ResponseCode);
            // Read as LayerTab.Show and AddModelOptions read it.
            dynamic project = Assert.Single(response.Projects);
            Assert.Equal(("p1", "Sample Project"), ((string)project?.id, (string)project?.name));
            var models = new List<(string, string, string)>();
            // connectedRevitModels is enumerated as name/value pairs: each entry's Name is the
            // model id, and its Value holds id and name again, so the expected tuple repeats
            // SampleModelId twice.
            foreach (dynamic model in (IEnumerable<object>)project?.connectedRevitModels)
            {
                models.Add(((string)model.Name, (string)model.Value?.id, (string)model.Value?.name));
            }
            Assert.Equal((ServerFixture.SampleModelId, ServerFixture.SampleModelId, "Sample.rvt"), Assert.Single(models));
            // A file name that no connected model carries gives NoContent, not Success with an
            // empty list.
            Assert.Equal(ResponseCodeType.NoContent, _server.ProjectManager.GetRelatedProjects(user, "Unknown.rvt").Result.ResponseCode);
        }

        [Fact]
        public void ProjectIsFoundByAModelIdAndNoneForAnUnknownOne()
        {
            var user = _server.SignIn();

            var found = _server.ProjectManager.GetProjectByRevitDocumentId(user, ServerFixture.SampleModelId).Result;
            // A fresh Guid cannot match a seeded model, so this call takes the not-found path.
            var unknown = _server.ProjectManager.GetProjectByRevitDocumentId(user, Guid.NewGuid().ToString()).Result;

            Assert.Equal((ResponseCodeType.Success, "p1", "Sample Project"), (found.ResponseCode, found.Project?.Id, found.Project?.Name));
            // Not found comes back as Success with a null Project, unlike GetRelatedProjects,
            // which answers NoContent.
            Assert.Equal(ResponseCodeType.Success, unknown.ResponseCode);
            Assert.Null(unknown.Project);
        }

        [Fact]
        public void DisconnectRemovesTheBoundModelAndKeepsTheOthers()
        {
            var user = _server.SignIn();
            var project = _server.ModelAccessor.GetProjectById(user, ServerFixture.ProjectId).Result.Project;
            // m2 gets an empty Units array, and the project is saved before the lookup below
            // confirms that Second.rvt now resolves.
            project.ConnectedRevitModels = project.ConnectedRevitModels
                .Concat(new[] { new RevitModel { Id = "m2", Name = "Second", UnitType = "Metric", Units = new UnitInfo[0] } }).ToArray();
            _server.ProjectManager.UpdateProject(user, project).Wait();
            Assert.Equal(ResponseCodeType.Success, _server.ProjectManager.GetRelatedProjects(user, "Second.rvt").Result.ResponseCode);

            // CmdDisconnect's calls, with m2 as the bound model.
            var bound = _server.ModelAccessor.GetProjectById(user, ServerFixture.ProjectId).Result.Project;
            bound.ConnectedRevitModels = bound.ConnectedRevitModels.Where(m => m.Id != "m2").ToArray();
            _server.ProjectManager.UpdateProject(user, bound).Wait();

            var read = _server.ModelAccessor.GetProjectById(user, ServerFixture.ProjectId).Result.Project;
            // After the save only the sample model remains, and m2 can no longer be found by id or
            // by file name.
            Assert.Equal(ServerFixture.SampleModelId, Assert.Single(read.ConnectedRevitModels).Id);
            Assert.Null(_server.ProjectManager.GetProjectByRevitDocumentId(user, "m2").Result.Project);
            Assert.Equal(ResponseCodeType.NoContent, _server.ProjectManager.GetRelatedProjects(user, "Second.rvt").Result.ResponseCode);
        }
    }
}
