// Stand-in of the Android host: Android.Bluetooth. Paired devices come from $HOME/bluetooth.txt ("Name;AA:BB:CC:DD:EE:FF" a line);
// what a socket sends to a device is appended to $HOME/bt_AA-BB-CC-DD-EE-FF.txt.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        static readonly BluetoothAdapter adapter = new BluetoothAdapter();

        BluetoothAdapter() { }

        internal static string DataFolder => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        /// <summary>The settings file listing the paired devices.</summary>
        internal static string PairedFile => Path.Combine(DataFolder, "bluetooth.txt");

        /// <summary>The file that receives what is sent to the device with this address.</summary>
        internal static string DeviceFile(string address) =>
            Path.Combine(DataFolder, "bt_" + address.Trim().ToUpperInvariant().Replace(':', '-') + ".txt");

        public static BluetoothAdapter DefaultAdapter => adapter;

        /// <summary>
        /// Always true in this stub, whereas Android reports whether Bluetooth is actually on.
        /// </summary>
        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                var list = new List<BluetoothDevice>();
                if (!File.Exists(PairedFile)) return list;
                foreach (var line in File.ReadAllLines(PairedFile))
                {
                    if (line.Trim() == "") continue;
                    int sep = line.LastIndexOf(';');
                    if (sep < 0) list.Add(new BluetoothDevice(null, line.Trim()));
                    else list.Add(new BluetoothDevice(line.Substring(0, sep).Trim(), line.Substring(sep + 1).Trim()));
                }
                return list;
            }
        }

        internal BluetoothDevice GetRemoteDevice(string address)
        {
            foreach (var d in BondedDevices)
                if (string.Equals(d.Address, address.Trim(), StringComparison.OrdinalIgnoreCase)) return d;
            return new BluetoothDevice(null, address.Trim().ToUpperInvariant());
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this, uuid);

        public override string ToString() => Address;
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        readonly Java.Util.UUID uuid;
        Stream output;

        internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid)
        {
            this.device = device;
            this.uuid = uuid;
        }

        /// <summary>Opens the device file for appending.</summary>
        public void Connect()
        {
            // Never fails for an absent device and ignores the UUID, unlike Android, where Connect
            // blocks and throws IOException when no service answers.
            if (output == null)
                output = new FileStream(BluetoothAdapter.DeviceFile(device.Address), FileMode.Append, FileAccess.Write, FileShare.Read);
        }

        public Stream OutputStream
        {
            get
            {
                if (output == null) throw new Java.IO.IOException("socket not connected");
                return output;
            }
        }

        public void Close()
        {
            output?.Dispose();
            output = null;
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }
    }
}
