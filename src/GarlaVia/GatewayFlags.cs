using System;

namespace GarlaVia
{
    [Flags]
    public enum LandaVio : int
    {
        WifiConnected = 1,
        MqttConnected = 2,
        SubGhzEnabled = 4
    }
}
