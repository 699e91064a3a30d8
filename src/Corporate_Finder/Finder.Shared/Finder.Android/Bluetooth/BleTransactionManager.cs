using System;
using Android.Bluetooth;
using Java.Util;
using static Android.Bluetooth.BluetoothGatt;

namespace GarlaVia
{
    public class BleTransactionManagerProgressEventArgs : EventArgs
    {
        public BleTransactionManagerProgressEventArgs(int progress, int total, bool isStreamWrite = false)
        {
            Total = total;
            Progress = progress;
            IsStreamWrite = isStreamWrite;
        }

        public int Total { get; }
        public int Progress { get; }
        public bool IsStreamWrite { get; }
    }
}
