namespace LAYER
{
    /// <summary>
    /// A phase, workset or design option offered in SelectFilterDialog.
    /// </summary>
    public class FilterItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool Checked { get; set; }
    }
}
