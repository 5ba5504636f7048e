/*
 * Stage names pending, accepted, rejected and incompatible, held in static fields rather than
 * constants.
 */
namespace Layer.Common.DataContracts
{
    public static class StageType
    {
        public static string Pending = "pending";
        public static string Accepted = "accepted";
        public static string Rejected = "rejected";
        public static string Incompatible = "incompatible";
    }
}
