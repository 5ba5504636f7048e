/*
 * Groups tracking and force flags, project, Revit and element ids, an app name, a refresh token
 * and an array of pending Revit uploads, all freely settable.
 */
namespace LAYER.DataContracts
{
    public class UserDocument
    {
        public bool IsTracking { get; set; }

        public string ProjectId { get; set; }

        public string RevitId { get; set; }

        public string ElementExternalId { get; set; }

        public string App { get; set; }

        public bool Force { get; set; }

        public string ModelRevitId { get; set; }

        public string RefreshToken
        {
            get;
            set;
        }

        public PendingRevitUpload[] PendingRevitUploads { get; set; }
    }
}
