/*
 * Checks against the sample model that the engine, resolved from the shared fixture's container,
 * reads a category's elements and parameters, with parameters in a fixed order and each one marked
 * as instance or type.
 */
using Autodesk.Revit.DB;
using LAYER.Contracts;
using Unity;
using Xunit;

namespace Layer.Tests
{
    public class StartTests : IClassFixture<ServerFixture>
    {
        private readonly IRevitEngine _engine;

        public StartTests(ServerFixture server)
        {
            _engine = server.Container.Resolve<IRevitEngine>();
        }

        [Fact]
        public void SampleModelWallsAndTheirParametersAreRead()
        {
            var document = ServerFixture.OpenModel();

            var walls = _engine.GetElementsForCategory(document, (int)BuiltInCategory.OST_Walls);
            var parameters = _engine.GetParametersForCategory(document, (int)BuiltInCategory.OST_Walls);

            // Ids are sorted before comparing, so element order does not matter here, while the
            // parameter names below must match in the order the engine returns them.
            Assert.Equal(new long[] { 200, 201, 202, 203 }, walls.Select(w => w.Id.Value).OrderBy(id => id));
            Assert.Equal(
                new[] { "Unconnected Height", "Room Bounding", "Length", "Comments", "Mark", "Width", "Type Mark" },
                parameters.Select(p => p.Name));
            // Index 2 is Length and index 6 is Type Mark, so one instance and one type parameter
            // are checked.
            Assert.Equal(("Instance", "Type"), (parameters[2].Type, parameters[6].Type));
        }

        [Fact]
        public void CategoryParametersTakeTheFamilyTypeCopyFirst()
        {
            var document = ServerFixture.OpenModel();

            var parameters = _engine.GetParametersForCategory(document, (int)BuiltInCategory.OST_Doors);

            // For doors the first three parameters must be type parameters, with instance ones
            // such as Head Height coming later.
            Assert.Equal(new[] { "Width", "Height", "Type Mark" }, parameters.Take(3).Select(p => p.Name));
            Assert.All(parameters.Take(3), p => Assert.Equal("Type", p.Type));
            Assert.Contains(parameters, p => p.Name == "Head Height" && p.Type == "Instance");
        }
    }
}
