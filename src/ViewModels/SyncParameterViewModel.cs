/*
 * One row for choosing which parameter changes to sync: an element with its category name, a
 * checked flag, its changes and a summary of how many changes are checked.
 */
using Layer.Common.DataContracts;

namespace LAYER.ViewModels
{
    public class SyncParameterViewModel
    {
        public bool Checked { get; set; }

        public string ElementName { get; set; }

        public string CategoryName { get; set; }

        public string ChangeCount
        {
            get
            {

                // A null Changes array reads "0 of 0"; three changes with two checked give "2 of
                // 3".
                if (Changes is null)
                {
                    return "0 of 0";
                }

                var checkedCount = Changes.Where(a => a.Checked).Count();
                var total = Changes.Count();

                return $"{checkedCount} of {total}";
            }
        }

        public ParameterChange[] Changes { get; set; }

    }
}
