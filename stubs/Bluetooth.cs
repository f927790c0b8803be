// Stand-in for the Bluetooth radio, which this machine lacks: the Windows adapter and radio, and the
// InTheHand serial-port listener and client that MainWindow calls. The radio link is TCP on 127.0.0.1.
// Settings: BLUETOOTH_PORT (default 4353, the serial-port service's short id 0x1101),
// BLUETOOTH_PAIRED ("address=name" pairs separated by ';'), BLUETOOTH_RADIO=Off turns the radio off.
// A peer's loopback address (127.0.0.2, ...) stands for its Bluetooth address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Devices.Radios;

namespace Windows.Devices.Bluetooth
{
    public class BluetoothAdapter
    {
        public static Task<BluetoothAdapter?> GetDefaultAsync() => Task.FromResult<BluetoothAdapter?>(new BluetoothAdapter());

        public Task<Radio> GetRadioAsync()
        {
            bool off = string.Equals(Environment.GetEnvironmentVariable("BLUETOOTH_RADIO"), "Off", StringComparison.OrdinalIgnoreCase);
            return Task.FromResult(new Radio(off ? RadioState.Off : RadioState.On));
        }
    }
}

namespace Windows.Devices.Radios
{
    public class Radio
    {
        internal Radio(RadioState state) { State = state; }

        public RadioState State { get; }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(string address, string name) { DeviceAddress = address; DeviceName = name; }

        public string DeviceAddress { get; }
        public string DeviceName { get; }
    }

    public class BluetoothListener
    {
        private readonly TcpListener listener;

        public BluetoothListener(Guid service)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("BLUETOOTH_PORT"), out int p) ? p : 4353;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start() => listener.Start();

        public BluetoothClient AcceptBluetoothClient() => new(listener.AcceptTcpClient());
    }

    public class BluetoothClient
    {
        private readonly TcpClient? tcp;

        public BluetoothClient() { }

        internal BluetoothClient(TcpClient tcp) { this.tcp = tcp; }

        public IEnumerable<BluetoothDeviceInfo> PairedDevices =>
            (Environment.GetEnvironmentVariable("BLUETOOTH_PAIRED") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('=', 2))
                .Select(parts => new BluetoothDeviceInfo(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : ""));

        public bool Connected => tcp?.Connected ?? false;

        public string RemoteMachineName => "(" + ((IPEndPoint)tcp!.Client.RemoteEndPoint!).Address + ")";

        public Stream GetStream() => tcp!.GetStream();

        public void Close() => tcp?.Close();
    }
}
