/*
 * Groups the constants for the 18.51 device: a set of GUIDs identifying the device and each of its
 * readable or writable values, the allowed range and factor for each adjustable value, and the
 * fixed name and PIN lengths.
 */
using System;

namespace GarlaVia
{
    public static class Device1851Data
    {
        /// <summary>
        /// One device GUID followed by eight value GUIDs that differ from it only in the last hex
        /// digit of the first group.
        /// </summary>
        static public readonly Guid UuidDevice = new Guid("f000fff0-0451-4000-b000-000000000000");
        static public readonly Guid UuidTrimLux = new Guid("f000fff1-0451-4000-b000-000000000000");
        static public readonly Guid UuidTrimSensi = new Guid("f000fff2-0451-4000-b000-000000000000");
        static public readonly Guid UuidTrimTempo = new Guid("f000fff3-0451-4000-b000-000000000000");
        static public readonly Guid UuidValRele = new Guid("f000fff4-0451-4000-b000-000000000000");
        static public readonly Guid UuidValPiro = new Guid("f000fff5-0451-4000-b000-000000000000");
        static public readonly Guid UuidValCrepu = new Guid("f000fff6-0451-4000-b000-000000000000");
        static public readonly Guid UuidPin = new Guid("f000fff7-0451-4000-b000-000000000000");
        static public readonly Guid UuidName = new Guid("f000fff8-0451-4000-b000-000000000000");

        /// <summary>
        /// Each adjustable value has a minimum, a maximum and, for three of them, a factor; nothing
        /// in this class applies the factors itself.
        /// </summary>
        static public readonly int LuxMin = 4;
        static public readonly int LuxMax = 1000;
        static public readonly int LuxFactor = 4;
        static public readonly int CrepuMin = 4;
        static public readonly int CrepuMax = 1000;
        static public readonly int CrepuFactor = 4;
        static public readonly int TempoMin = 12;
        static public readonly int TempoMax = 1500;
        static public readonly int TempoFactor = 6;
        static public readonly int SensiMin = 1;
        static public readonly int SensiMax = 5;
        /// <summary>
        /// Name and PIN limits are counted in characters, with LockIndicator as the marker
        /// character.
        /// </summary>
        static public readonly int NameLength = 14;
        static public readonly int PinLength = 4;
        static public readonly char LockIndicator = '*';
    }
}
