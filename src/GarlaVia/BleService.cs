/*
 * Declares a BleService type with no members, and a contract for objects that hold a BleService,
 * are told when it connects or disconnects, and receive actions carrying either a device name or a
 * UUID with a byte payload.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Util;
using Java.Lang;
using Java.Util;
using GarlaVia;

namespace GarlaVia
{
	public class BleService
	{
	}

	public interface IBleConnectable
	{
		BleService Service { get; }
		void OnServiceConnected(BleService service);
		void OnServiceDisconnected();
		void ProcessAction(string action, GattStatus status, string deviceName);
		void ProcessAction(string action, GattStatus status, UUID uuid, byte[] data);
	}
}
