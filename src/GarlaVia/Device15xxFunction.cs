/*
 * Holds the fixed function tables of the Finder 15xx models and maps between function codes, table
 * entries and list positions. Finder1571 and Finder1521 share one eight-entry table, and
 * Finder1521Led has its own three-entry table. Every lookup first picks the table by device tag
 * and throws NotSupportedException for any other tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarlaVia
{
    public class Device15xxFunction
    {
        /// <summary>
        /// Codes 0..7 here equal the array positions, and code 7 is the constructor default in
        /// Device15xxData.
        /// </summary>
        private static Device15xxFunction[] functions1571 = new Device15xxFunction[]
        {
            new Device15xxFunction(0, "LEDRC1"),
            new Device15xxFunction(1, "LEDRC2"),
            new Device15xxFunction(2, "LED3"),
            new Device15xxFunction(3, "LED4"),
            new Device15xxFunction(4, "CFL1"),
            new Device15xxFunction(5, "CFL2"),
            new Device15xxFunction(6, "L"),
            new Device15xxFunction(7, "AUTO"),
        };

        /// <summary>
        /// Codes 0..2 for the LED variant; code 1 is that model's default.
        /// </summary>
        private static Device15xxFunction[] functions1521led = new Device15xxFunction[]
        {
            new Device15xxFunction(0, "LOW"),
            new Device15xxFunction(1, "MED"),
            new Device15xxFunction(2, "HIGH"),
        };

        private static readonly Device15xxFunction[] functions = functions1571.Concat(functions1521led).ToArray();

        public readonly int Code;
        public readonly string Tag;

        public Device15xxFunction(int code, string tag)
        {
            this.Code = code;
            this.Tag = tag;
        }

        /// <summary>
        /// Returns null when no entry in the tag's table has the code, so callers can treat an
        /// unknown code from the device as "no change".
        /// </summary>
        public static Device15xxFunction GetByCode(string tag, int code)
        {
            switch (tag)
            {
                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                    return functions1571.SingleOrDefault(x => x.Code == code);

                case DeviceInfo.Finder1521Led:
                    return functions1521led.SingleOrDefault(x => x.Code == code);

                default:
                    throw new NotSupportedException("unknown tag: " + tag);
            }
        }

        /// <summary>
        /// The array order is the position order, and the channel argument does not affect which
        /// table is returned. The static array itself is returned.
        /// </summary>
        public static IList<Device15xxFunction> ByPosition(string tag, int channel = 1)
        {
            switch (tag)
            {
                case DeviceInfo.Finder1571:
                case DeviceInfo.Finder1521:
                    return functions1571;

                case DeviceInfo.Finder1521Led:
                    return functions1521led;

                default:
                    throw new NotSupportedException("unknown tag: " + tag);
            }
        }

        /// <summary>
        /// IndexOf compares references, because the class does not override Equals, so only
        /// instances taken from these tables are found. AUTO from GetByCode(Finder1571, 7) gives
        /// position 7. A newly built Device15xxFunction(7, "AUTO") is not found and maps to 0, as
        /// does null.
        /// </summary>
        public static int GetPosition(Device15xxFunction function, string tag, int channel = 1)
        {
            var position = ByPosition(tag, channel).IndexOf(function);
            return position < 0 ? 0 : position;
        }
    }
}
