/*
 * String constants for a remote channel's state, and extension helpers that read UIState1 for
 * index 1 and UIState2 for any other index. A null remote gives a null state, so every check
 * returns false for it.
 */
using GarlaVia;

namespace PelraRio
{
    public static class UIRemoteState
    {
        public const string Unknown = "UNKNOWN";
        public const string NotUsed = "NOTUSED";
        public const string On = "ON";
        public const string Off = "OFF";
        public const string Unreachable = "UNREACHABLE";
        public const string DimmerValue = "DIMMER-VALUE";

        public static bool IsOn(this IUIRemote remote, int index)
        {
            string state = (index == 1 ? remote?.UIState1 : remote?.UIState2);
            return state == On;
        }

        public static bool IsOff(this IUIRemote remote, int index)
        {
            string state = (index == 1 ? remote?.UIState1 : remote?.UIState2);
            return state == Off;
        }

        public static bool IsOutOfRange(this IUIRemote remote, int index)
        {
            string state = (index == 1 ? remote?.UIState1 : remote?.UIState2);
            return state == Unknown || state == Unreachable;
        }

        public static bool IsUnreachable(this IUIRemote remote)
        {
            // True when either channel is unreachable, even if the remote has only one channel.
            return remote?.UIState1 == Unreachable || remote?.UIState2 == Unreachable;
        }

        /// <summary>
        /// Swaps On and Off; Unknown and every other value come back unchanged.
        /// </summary>
        public static string Invert(string state)
        {
            switch (state)
            {
                case Unknown: return Unknown;
                case On: return Off;
                case Off: return On;
                default: return state;
            }
        }
    }
}
