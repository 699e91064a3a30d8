/*
 * String constants for a plant client's status, active or unavailable.
 */
namespace GarlaVia.Model
{
    public static class PlantClientStatus
    {
        public const string Active = "ACTIVE";
        public const string Unavailable = "UNAVAILABLE";
    }
}
