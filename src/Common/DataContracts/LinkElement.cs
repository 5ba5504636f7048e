/*
 * Element data keyed by MapId instead of Id: the Revit id, name, family, category, parameters and
 * phase, design option and workset ids. Unlike Element, it has no type, status, project or model
 * fields.
 */
namespace Layer.Common.DataContracts
{
    public  class LinkElement
    {
        public string MapId { get; set; }

        public string RevitId { get; set; }

        public string Name { get; set; }

        public string FamilyName { get; set; }

        public string CategoryId { get; set; }

        public string CategoryName { get; set; }

        public Param[] Parameters { get; set; }

        public string CreatedPhaseId { get; set; }

        public string DesignOptionId { get; set; }

        public string WorksetId { get; set; }
    }
}
