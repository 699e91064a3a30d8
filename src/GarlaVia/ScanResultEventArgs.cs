/*
 * Immutable event arguments carrying a scan result object, its Device, a repeater flag and an Rssi
 * value, all set once in the constructor.
 */
using System;
using GarlaVia.Model;

namespace GarlaVia
{
    public class ScanResultEventArgs : EventArgs
	{
		public ScanResultEventArgs(object result, Device device, bool isRepeater, int rssi)
		{
			Result = result;
			Device = device;
			IsRepeater = isRepeater;
			Rssi = rssi;
		}

		public object Result { get; }
		public Device Device { get; }
		public bool IsRepeater { get; }
		public int Rssi { get; }
	}
}
