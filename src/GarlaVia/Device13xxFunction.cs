namespace GarlaVia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>A 13xx device's function.</summary>
    public class Device13xxFunction
    {
        /// <summary>Code of the function.</summary>
        public readonly int Code;

        /// <summary>Tag of the function.</summary>
        public readonly string Tag;

        /// <summary>Whether the function has the first parameter.</summary>
        public readonly bool HasParameterT1;

        /// <summary>Whether the function has the second parameter.</summary>
        public readonly bool HasParameterT2;

        /// <summary>Initializes a new instance of the GarlaVia.Device13xxFunction class.</summary>
        ///
        /// <param name="code">Code of the function.</param>
        /// <param name="hasT1">Whether the function has the first parameter.</param>
        /// <param name="hasT2">Whether the function has the second parameter.</param>
        /// <param name="tag"> Tag of the function.</param>
        public Device13xxFunction(int code, bool hasT1, bool hasT2, string tag)
        {
            // Codes must be unique across the table. ByCode is built with ToDictionary, which
            // throws on a duplicate key and would fail the type's static initialization.
            this.Code = code;
            this.HasParameterT1 = hasT1;
            this.HasParameterT2 = hasT2;
            this.Tag = tag;
        }

        /// <summary>Gets a value indicating whether the function is allowed on the first device channel only.</summary>
        ///
        /// <value>True if the function is allowed on the first device channel only, false if not.</value>
        public bool IsChannel1Only
        {
            get
            {
                return IsChannel1OnlyFunction(this);
            }
        }

        /// <summary>Gets a value indicating whether the function is offered on single device button for the first channel.</summary>
        ///
        /// <value>True if the function is offered on single device button for the first channel, false if not.</value>
        public bool IsChannel1SingleButton
        {
            get
            {
                return IsChannel1SingleButtonFunction(this);
            }
        }

        /// <summary>Gets a value indicating whether the function is offered on the first and second device buttons for the first channel.</summary>
        ///
        /// <value>
        /// True if the function is offered on the first and second device buttons for the first channel,
        /// false if not.
        /// </value>
        public bool IsChannel1DoubleButton
        {
            get
            {
                return IsChannel1DoubleButtonFunction(this);
            }
        }

        /// <summary>Gets a value indicating whether the function should force the first device channel's buttons.</summary>
        ///
        /// <value>True if the function should force the first device channel's buttons, false, if not.</value>
        public bool IsForceChannel1Button
        {
            get
            {
                return IsForceChannel1ButtonFunction(this);
            }
        }

        public bool IsOff
        {
            // 171 lies between 8 and 177, so OFF is not channel-1-only and is offered on both
            // channels.
            get { return this.Code == 171; }
        }

        /// <summary>Gets the functions sorted by position.</summary>
        ///
        /// <param name="tag">    The tag.</param>
        /// <param name="channel">Device's channel.</param>
        ///
        /// <returns>An enumerator that allows foreach to be used to process the functions by position.</returns>
        public static IList<Device13xxFunction> ByPosition(string tag, int channel)
        {
            // Any channel other than 1 uses the channel 2 list, which omits codes 2..8 and
            // 177..179. Both lists come from static initializers that run in textual order, so the
            // table must stay declared above them. byPosition1 is the table array itself, so table
            // order is the channel 1 display order.
            var items = channel == 1 ? byPosition1 : byPosition2;
            switch (tag)
            {
                case DeviceInfo.Finder1372:
                    {
                        // 1372 hides RIa (172). Each case returns a fresh array, so callers can
                        // change the result without touching the shared lists.
                        return items.Where(x => x.Tag != "RIa").ToArray();
                    }

                case DeviceInfo.Finder1322:
                    {
                        return items.Where(x => x.Tag != "TP").ToArray();
                    }

                // TP (177) is channel-1-only, so this tag gets an empty list for channel 2.
                case DeviceInfo.Finder13S2:
                    {
                        return items.Where(x => x.Tag == "TP").ToArray();
                    }

                // Tags are compared case-sensitively, and any tag other than the three above
                // throws.
                default:
                    {
                        throw new NotSupportedException("unknown tag: " + tag);
                    }
            }
        }

        /// <summary>Determines whether a device's function code only supports the first channel.</summary>
        ///
        /// <param name="code">Function code.</param>
        ///
        /// <returns>True if function is first-channel only, false if not.</returns>
        public static bool IsChannel1OnlyFunction(int code)
        {
            // Codes 9..176 are allowed on both channels. In the table that is OFF and the 160..172
            // group.
            return (code <= 8) || (code >= 177);
        }

        /// <summary>Determines whether a device's function code should force the first device channel's buttons.</summary>
        ///
        /// <param name="code">Function code.</param>
        ///
        /// <returns>True if the function should force the first device channel's buttons, false, if not.</returns>
        public static bool IsForceChannel1ButtonFunction(int code)
        {
            // These are the fixed timers S02..S08, all of which are also channel-1-only.
            return (code >= 2) && (code <= 8);
        }

        /// <summary>Determines whether a device function is allowed on one channel only.</summary>
        ///
        /// <param name="function">Function.</param>
        ///
        /// <returns>True if function is allowed on one channel only, false if not.</returns>
        public static bool IsChannel1OnlyFunction(Device13xxFunction function)
        {
            return IsChannel1OnlyFunction(function.Code);
        }

        /// <summary>Determines whether a device function is offered on single device button for the first channel.</summary>
        ///
        /// <param name="function">Function.</param>
        ///
        /// <returns>
        /// True if function is offered on single device button for the first channel, false if not.
        /// </returns>
        public static bool IsChannel1SingleButtonFunction(Device13xxFunction function)
        {
            // VB and CP take both parameters and, being at least 177, are also channel-1-only.
            return (function.Code == 178) || (function.Code == 179);
        }

        /// <summary>Determines whether a device function is offered on the first and second device buttons for the first
        /// channel.</summary>
        ///
        /// <param name="function">Function.</param>
        ///
        /// <returns>
        /// True if function is offered on the first and second device buttons for the first channel, false
        /// if not.
        /// </returns>
        public static bool IsChannel1DoubleButtonFunction(Device13xxFunction function)
        {
            // TP is the only function that uses two buttons.
            return function.Code == FnShutter;
        }

        /// <summary>Determines whether a device function should force the first device channel's buttons.</summary>
        ///
        /// <param name="function">Function.</param>
        ///
        /// <returns>True if function should force the first device channel's buttons, false if not.</returns>
        public static bool IsForceChannel1ButtonFunction(Device13xxFunction function)
        {
            return IsForceChannel1ButtonFunction(function.Code);
        }

        /// <summary>Built-in function definitions of 13.xx device.</summary>
        private static Device13xxFunction[] functions = new Device13xxFunction[]
        {
            new Device13xxFunction(171, false, false, "OFF"),
            new Device13xxFunction(2, false, false, "S02"),
            new Device13xxFunction(3, false, false, "S03"),
            new Device13xxFunction(4, false, false, "S04"),
            new Device13xxFunction(5, false, false, "S05"),
            new Device13xxFunction(6, false, false, "S06"),
            new Device13xxFunction(7, false, false, "S07"),
            new Device13xxFunction(8, false, false, "S08"),
            new Device13xxFunction(161, false, false, "RM"),
            new Device13xxFunction(162, false, false, "RI"),
            new Device13xxFunction(172, false, false, "RIa"),
            new Device13xxFunction(163, true, true, "LE"),
            new Device13xxFunction(164, true, false, "DE"),
            new Device13xxFunction(165, true, false, "BE"),
            new Device13xxFunction(166, true, false, "ME"),
            new Device13xxFunction(167, true, false, "BP"),
            new Device13xxFunction(168, true, false, "MP"),
            new Device13xxFunction(169, true, false, "IT"),
            new Device13xxFunction(160, true, false, "IP"),
            new Device13xxFunction(170, true, false, "FZ"),
            new Device13xxFunction(177, true, false, "TP"),
            new Device13xxFunction(178, true, true, "VB"),
            new Device13xxFunction(179, true, true, "CP"),
        };

        /// <summary>Functions sorted in ascending order by position.</summary>
        private static readonly IList<Device13xxFunction> byPosition1 = functions;

        /// <summary>Functions sorted in ascending order by position, without channel 1 functions.</summary>
        private static readonly IList<Device13xxFunction> byPosition2 = functions.Where(x => !x.IsChannel1Only).ToArray();

        // Function codes by kind, from the table above: RM monostable, LE two-way, TP shutter,
        // BE..MP bistable family, IT and FZ timers with a parameter, S02..S08 fixed timers.
        public const int FnMonostable = 161;
        public const int FnTwoWay = 163;
        /// <summary>
        /// BE, the first of the BE..MP bistable family.
        /// </summary>
        public const int FnBistable = 165;
        /// <summary>
        /// MP, the last of the BE..MP family.
        /// </summary>
        public const int FnInterlocking = 168;
        public const int FnTimer = 169;
        /// <summary>
        /// FZ (170), a timer that takes T1. It is distinct from FnTimer30min (6), the fixed S06
        /// timer without parameters.
        /// </summary>
        public const int FnTimer30mins = 170;
        /// <summary>
        /// S02..S08 map to codes 2..8. These are channel-1-only and force the channel 1 buttons.
        /// </summary>
        public const int FnTimer1Min = 2;
        public const int FnTimer3Min = 3;
        public const int FnTimer5Min = 4;
        public const int FnTimer10Min = 5;
        public const int FnTimer30min = 6;
        public const int FnTimer1Hour = 7;
        public const int FnTimer4Hours = 8;
        /// <summary>
        /// TP, the one code that is channel-1-only and uses two buttons.
        /// </summary>
        public const int FnShutter = 177;

        /// <summary>Functions keyed by code.</summary>
        public static readonly IDictionary<int, Device13xxFunction> ByCode = functions.ToDictionary(x => x.Code, x => x);
    }
}
