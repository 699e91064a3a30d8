/*
 * Converts a .NET Guid into a Java UUID and compares the two, both through the standard hyphenated
 * string form of the identifier.
 */
using System;
using Java.Util;

namespace GarlaVia
{
    public static class JavaExtensions
    {
        public static UUID ToUUID(this Guid uuid)
        {
            return UUID.FromString(uuid.ToString());
        }

        public static bool MatchesUUID(this Guid uuid, UUID other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            return uuid == Guid.Parse(other.ToString());
        }
    }
}
