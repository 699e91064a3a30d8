/*
 * String constants for a plant's status: import, active, deleted or unavailable.
 */
namespace GarlaVia.Model
{
    public static class PlantStatus
    {
        public const string Import = "IMPORT";
        public const string Active = "ACTIVE";
        public const string Deleted = "DELETED";
        public const string Unavailable = "UNAVAILABLE";
    }
}
