/*
 * Extension methods that classify an IUIRemote by the function configured on its device.
 * GetUIRemoteMode does the core work: it maps the device tag and the Ch1Function or Ch2Function
 * configuration entry to a UIRemoteMode. IsMonostable, IsBistable, IsTimer, IsDimmer, IsShutter
 * and IsTapToStop only inspect its result, so they all inherit its channel selection rule.
 * GetUIRemoteTapMessage repeats the same tag and channel selection but returns a string resource
 * key instead of a mode. Anything unrecognised falls back to NoRemote or null.
 */
using System;
using System.Linq;
using GarlaVia;
using PelraRio;

namespace PelraRio
{
    public static class UIRemoteExtensions
    {
        /// <summary>
        /// Shutters and remotes whose channel count is not two show only the first title;
        /// two-channel remotes join both, for example "Hall / Porch".
        /// </summary>
        public static string GetFullName(this IUIRemote remote)
        {
            if (remote.IsShutter())
            {
                return remote.UITitle1;
            }

            if (remote.Remote.ChannelsCount != 2)
            {
                return remote.UITitle1;
            }

            return remote.UITitle1 + " / " + remote.UITitle2;
        }

        public static bool IsMonostable(this IUIRemote remote, int index)
        {
            return remote.GetUIRemoteMode(index) == UIRemoteMode.Monostable;
        }

        public static bool IsBistable(this IUIRemote remote, int index)
        {
            return remote.GetUIRemoteMode(index) == UIRemoteMode.Bistable;
        }

        public static bool IsTimer(this IUIRemote remote, int index)
        {
            return remote.GetUIRemoteMode(index) == UIRemoteMode.Timer;
        }

        public static bool IsDimmer(this IUIRemote remote, int index)
        {
            return remote.GetUIRemoteMode(index) == UIRemoteMode.Dimmer;
        }

        public static bool IsShutter(this IUIRemote remote, int index = 0)
        {
            // Index 0 is turned into 1, so the default call checks the first channel;
            // GetUIRemoteMode then still takes the larger of this and remote.Channel.
            return remote.GetUIRemoteMode(index == 0 ? 1 : index) == UIRemoteMode.Shutter;
        }

        /// <summary>
        /// True only for Monostable, Timer, Le and Shutter; MainViewModelFactory uses this to
        /// choose its longer ignore window for updates that arrive while a remote is busy.
        /// </summary>
        public static bool IsTapToStop(this IUIRemote remote, int index)
        {
            switch (remote.GetUIRemoteMode(index))
            {
                case UIRemoteMode.Monostable:
                case UIRemoteMode.Timer:
                case UIRemoteMode.Le:
                case UIRemoteMode.Shutter:
                    return true;
                default:
                    return false;
            }
        }

        public static UIRemoteMode GetUIRemoteMode(this IUIRemote remote, int index)
        {
            if (remote != null)
            {
                // Any 15xx-family tag reports Dimmer, whatever the index or configuration.
                if (DeviceInfo.Is15xxFamilyTag(remote.Device?.Tag))
                {
                    return UIRemoteMode.Dimmer;
                }
                else if ((remote.Device?.Tag == DeviceInfo.Finder1372) || (remote.Device?.Tag == DeviceInfo.Finder1322) || (remote.Device?.Tag == DeviceInfo.Finder13S2))
                {
                    // Without configuration the function cannot be read, so the method falls
                    // through to NoRemote.
                    if (remote.DeviceConfiguration != null)
                    {
                        // If Ch1Function is a channel-1-only function, channel 1 is always used;
                        // otherwise the larger of remote.Channel and index wins. For example,
                        // Channel 1 with index 2 gives channel 2, so Ch2Function is read.
                        var channel = Device13xxFunction.IsChannel1OnlyFunction((int)remote.DeviceConfiguration?["Ch1Function"]) ? 1 : Math.Max(remote.Channel, index);
                        var fcn = channel == 1 ? (int)remote.DeviceConfiguration?["Ch1Function"] : (int)remote.DeviceConfiguration?["Ch2Function"];

                        {
                            // Every code from FnBistable through FnInterlocking, inclusive, is
                            // Bistable before the individual cases below are tried.
                            if ((fcn >= Device13xxFunction.FnBistable) && (fcn <= Device13xxFunction.FnInterlocking))
                            {
                                return UIRemoteMode.Bistable;
                            }

                            switch (fcn)
                            {
                                case Device13xxFunction.FnTwoWay:
                                    return UIRemoteMode.Le;
                                case Device13xxFunction.FnMonostable:
                                    return UIRemoteMode.Monostable;
                                case Device13xxFunction.FnTimer30mins:
                                case Device13xxFunction.FnTimer:
                                case Device13xxFunction.FnTimer1Min:
                                case Device13xxFunction.FnTimer5Min:
                                case Device13xxFunction.FnTimer10Min:
                                case Device13xxFunction.FnTimer30min:
                                case Device13xxFunction.FnTimer3Min:
                                case Device13xxFunction.FnTimer1Hour:
                                case Device13xxFunction.FnTimer4Hours:
                                    return UIRemoteMode.Timer;
                                case Device13xxFunction.FnShutter:
                                    return UIRemoteMode.Shutter;
                                case 162:
                                case 164:
                                    return UIRemoteMode.Bistable;
                            }
                        }
                    }
                }
            }

            // Reached for a null remote, an unsupported tag, missing configuration or a function
            // code not matched above.
            return UIRemoteMode.NoRemote;
        }

        /// <summary>
        /// Uses the same tag and channel rules as GetUIRemoteMode. Monostable, two-way and shutter
        /// functions give a stop prompt key, and any timer function gives a start prompt key.
        /// </summary>
        public static string GetUIRemoteTapMessage(this IUIRemote remote, int index)
        {
            if (remote != null)
            {
                if (DeviceInfo.Is15xxFamilyTag(remote.Device?.Tag))
                {
                    return null; // no tap message is shown for dimmers for now
                }
                else if ((remote.Device?.Tag == DeviceInfo.Finder1372) || (remote.Device?.Tag == DeviceInfo.Finder1322) || (remote.Device?.Tag == DeviceInfo.Finder13S2))
                {
                    if (remote.DeviceConfiguration != null)
                    {
                        var channel = Device13xxFunction.IsChannel1OnlyFunction((int)remote.DeviceConfiguration?["Ch1Function"]) ? 1 : Math.Max(remote.Channel, index);
                        var fcn = channel == 1 ? (int)remote.DeviceConfiguration?["Ch1Function"] : (int)remote.DeviceConfiguration?["Ch2Function"];

                        {
                            switch (fcn)
                            {
                                case Device13xxFunction.FnMonostable:
                                case Device13xxFunction.FnTwoWay:
                                case Device13xxFunction.FnShutter:
                                    return "device1372_tap_to_stop";
                                case Device13xxFunction.FnTimer:
                                case Device13xxFunction.FnTimer1Min:
                                case Device13xxFunction.FnTimer5Min:
                                case Device13xxFunction.FnTimer10Min:
                                case Device13xxFunction.FnTimer3Min:
                                case Device13xxFunction.FnTimer1Hour:
                                case Device13xxFunction.FnTimer30min:
                                case Device13xxFunction.FnTimer30mins:
                                case Device13xxFunction.FnTimer4Hours:
                                    return "device1372_tap_to_start";
                            }
                        }
                    }
                }
            }

            // Null means no tap prompt, as for dimmers, bistable codes, unknown devices or missing
            // configuration, so callers must handle it.
            return null;
        }
    }
}
