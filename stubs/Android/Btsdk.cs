// Stand-in of the plugin Com.ZJ.Btsdk (Bluetooth printer SDK binding): it writes what is sent to the device file, as a socket does.
using System;
using System.IO;
using System.Text;
using Android.Bluetooth;

namespace Com.ZJ.Btsdk
{
    public class BluetoothService : Java.Lang.Object
    {
        // state messages sent to the handler, as the app reads them
        const int StateConnecting = 2, StateConnected = 3, StateLost = 5, StateUnableToConnect = 6;

        readonly Android.OS.Handler handler;
        BluetoothSocket socket;

        public BluetoothService(Android.Content.Context context, Android.OS.Handler handler)
        {
            this.handler = handler;
        }

        public bool IsAvailable => BluetoothAdapter.DefaultAdapter != null;

        public bool IsBTopen => BluetoothAdapter.DefaultAdapter.IsEnabled;

        public BluetoothDevice GetDevByMac(string mac) => BluetoothAdapter.DefaultAdapter.GetRemoteDevice(mac);

        public void Connect(BluetoothDevice device)
        {
            Close();
            Notify(StateConnecting);
            try
            {
                socket = device.CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
                socket.Connect();
                Notify(StateConnected);
            }
            catch (Exception)
            {
                socket = null;
                Notify(StateUnableToConnect);
            }
        }

        /// <summary>Sends the text encoded in the charset (e.g. "GBK").</summary>
        public void SendMessage(string message, string charset)
        {
            if (socket == null || message == null) return;
            byte[] bytes;
            try { bytes = Encoding.GetEncoding(charset).GetBytes(message); }
            catch (ArgumentException) { bytes = Encoding.UTF8.GetBytes(message); }
            try
            {
                socket.OutputStream.Write(bytes, 0, bytes.Length);
                socket.OutputStream.Flush();
            }
            catch (IOException)
            {
                Close();
                Notify(StateLost);
            }
        }

        void Close()
        {
            socket?.Close();
            socket = null;
        }

        void Notify(int what)
        {
            handler?.SendMessage(new Android.OS.Message { What = what });
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }
    }
}
