/*
 * Holds the default display name for a gateway and the fixed GUIDs that identify the gateway
 * device and each of its settings. The settings covered are the transmit channel, Wi-Fi
 * credentials, certificates and key, plant and gateway handles, server address, client name and
 * key index, device key, Wi-Fi scan and commands. Every GUID shares all text except the last two
 * hex digits of its first group, which run from e0 to ee.
 */
using System;

namespace GarlaVia {

    public class DeviceGatewayData {

        public const string DefaultName = "Yesly Gateway";

        /// <summary>
        /// The device GUID and the transmit GUID differ only in that last digit of the first group,
        /// e0 against e1.
        /// </summary>
        public static readonly Guid UuidDevice = new Guid("d973f2e0-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidTx = new Guid("d973f2e1-b19e-11e2-9e96-0800200c9a66");

        /// <summary>
        /// The GUIDs below name one gateway setting each and continue the sequence from e2.
        /// </summary>
        public static readonly Guid UuidWifiSsid = new Guid("d973f2e2-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidWifiPassword = new Guid("d973f2e3-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidCACertificate = new Guid("d973f2e4-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidClientCrt = new Guid("d973f2e5-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidClientKey = new Guid("d973f2e6-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidPlantHandle = new Guid("d973f2e7-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidGatewayHandle = new Guid("d973f2e8-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidServerAddress = new Guid("d973f2e9-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidClientName = new Guid("d973f2ea-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidClientKeyIndex = new Guid("d973f2eb-b19e-11e2-9e96-0800200c9a66");
        public static readonly Guid UuidDeviceKey = new Guid("d973f2ec-b19e-11e2-9e96-0800200c9a66");

        /// <summary>
        /// The Wi-Fi scan and command GUIDs close the sequence at ed and ee.
        /// </summary>
        public static readonly Guid UuidWiFiScan = new Guid("d973f2ed-b19e-11e2-9e96-0800200c9a66");

        public static readonly Guid UuidCommands = new Guid("d973f2ee-b19e-11e2-9e96-0800200c9a66");

    }

}
