/*
 * Gateway state bits; each is a power of two, so they combine.
 */
using System;

namespace GarlaVia
{
    [Flags]
    public enum GatewayFlags : int
    {
        WifiConnected = 1,
        MqttConnected = 2,
        SubGhzEnabled = 4
    }
}
