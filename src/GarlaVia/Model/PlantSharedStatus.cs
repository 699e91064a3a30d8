/*
 * String constants for a shared plant's status: pending, accepted, disabled or rejected.
 */
namespace GarlaVia.Model
{
    public static class PlantSharedStatus
    {
        public const string Pending = "PENDING";
        public const string Accepted = "ACCEPTED";
        public const string Disabled = "DISABLED";
        public const string Rejected = "REJECTED";
    }
}
