// Stand-in for the WinRT Bluetooth LE API that BlueWorker calls (Windows.Devices.Bluetooth, .Advertisement,
// .GenericAttributeProfile, Windows.Storage.Streams, Windows.Foundation): only the members it uses. There is
// no radio here: advertisements and GATT traffic come from the simulated loggers in SimLogger.cs.
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;
using BleStandIn;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        byte[] Bytes { get; }
    }

    internal sealed class ByteBuffer(byte[] bytes) : IBuffer
    {
        public byte[] Bytes { get; } = bytes;
    }

    public sealed class DataWriter
    {
        private readonly List<byte> bytes = new();
        public void WriteBytes(byte[] value) => bytes.AddRange(value);
        public IBuffer DetachBuffer() => new ByteBuffer(bytes.ToArray());
    }

    public sealed class DataReader
    {
        private byte[] bytes = Array.Empty<byte>();
        public static DataReader FromBuffer(IBuffer buffer) => new() { bytes = buffer.Bytes };
        public uint UnconsumedBufferLength => (uint)bytes.Length;

        public void ReadBytes(byte[] value)
        {
            Array.Copy(bytes, value, value.Length);
            bytes = bytes.Skip(value.Length).ToArray();
        }
    }
}

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode { Active = 1 }

    public sealed class BluetoothLEAdvertisement
    {
        public string LocalName { get; internal set; } = "";
        public IList<Guid> ServiceUuids { get; } = new List<Guid>();
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        public ulong BluetoothAddress { get; internal set; }
        public short RawSignalStrengthInDBm { get; internal set; }
        public BluetoothLEAdvertisement Advertisement { get; } = new();
    }

    /// <summary>Sends one advertisement a second for every simulated logger that is not connected.</summary>
    public sealed class BluetoothLEAdvertisementWatcher
    {
        private volatile int generation;   // a Stop ends the thread of the Start before
        private bool running;
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs>? Received;
        /// <summary>
        /// The mode is stored but never read: each advertisement carries its local name and service
        /// UUID whatever mode is set, whereas in WinRT the data from scan responses arrives only
        /// with active scanning.
        /// </summary>
        public BluetoothLEScanningMode ScanningMode { get; set; }

        public void Start()
        {
            if (running) throw new InvalidOperationException("Watcher already started");
            running = true;
            int gen = ++generation;
            new Thread(() =>
            {
                while (gen == generation)
                {
                    foreach (SimLogger logger in SimLogger.All())
                    {
                        if (gen != generation || logger.Connected) continue;
                        var args = new BluetoothLEAdvertisementReceivedEventArgs
                        {
                            BluetoothAddress = logger.Address,
                            RawSignalStrengthInDBm = (short)logger.IntSetting("RSSI", -60),
                        };
                        args.Advertisement.LocalName = logger.Setting("Name");
                        if (logger.IsLtx) args.Advertisement.ServiceUuids.Add(SimLogger.NusService);
                        Received?.Invoke(this, args);
                    }
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (!running) throw new InvalidOperationException("Watcher not started");
            running = false;
            generation++;
        }
    }
}

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus { Disconnected, Connected }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly SimLogger logger;
        public event TypedEventHandler<BluetoothLEDevice, object>? ConnectionStatusChanged;
        public BluetoothConnectionStatus ConnectionStatus { get; private set; }

        private BluetoothLEDevice(SimLogger logger) => this.logger = logger;

        /// <summary>Null when no logger has this address, as WinRT answers for an unknown device.</summary>
        public static Task<BluetoothLEDevice?> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            SimLogger? logger = SimLogger.All().FirstOrDefault(l => l.Address == bluetoothAddress);
            return Task.FromResult(logger == null ? null : new BluetoothLEDevice(logger));
        }

        /// <summary>Connects the link and lists the logger's services.</summary>
        public Task<GattDeviceServicesResult> GetGattServicesAsync()
        {
            if (!logger.Connect(this)) return Task.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Unreachable, []));
            SetStatus(BluetoothConnectionStatus.Connected);
            var services = new List<GattDeviceService>();
            if (logger.IsLtx)
            {
                services.Add(new GattDeviceService(SimLogger.NusService,
                [
                    new GattCharacteristic(SimLogger.NusWrite, GattCharacteristicProperties.Write, logger),
                    new GattCharacteristic(SimLogger.NusNotify, GattCharacteristicProperties.Notify, logger),
                ]));
            }
            return Task.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Success, services));
        }

        internal void SetStatus(BluetoothConnectionStatus status)
        {
            ConnectionStatus = status;
            ConnectionStatusChanged?.Invoke(this, null!);
        }

        public void Dispose()
        {
            logger.Disconnect(this);
            ConnectionStatus = BluetoothConnectionStatus.Disconnected;
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus { Success, Unreachable }

    [Flags]
    public enum GattCharacteristicProperties { Write = 8, Notify = 16 }

    public enum GattClientCharacteristicConfigurationDescriptorValue { Notify = 1 }

    public sealed class GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
    {
        public GattCommunicationStatus Status { get; } = status;
        public IReadOnlyList<GattDeviceService> Services { get; } = services;
    }

    public sealed class GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
    {
        public GattCommunicationStatus Status { get; } = status;
        public IReadOnlyList<GattCharacteristic> Characteristics { get; } = characteristics;
    }

    public sealed class GattDeviceService(Guid uuid, IReadOnlyList<GattCharacteristic> characteristics) : IDisposable
    {
        public Guid Uuid { get; } = uuid;
        public Task<GattCharacteristicsResult> GetCharacteristicsAsync() =>
            Task.FromResult(new GattCharacteristicsResult(GattCommunicationStatus.Success, characteristics));
        /// <summary>
        /// Dispose does nothing in this stub, so the service and its characteristics stay usable
        /// afterwards, unlike WinRT, where Dispose closes the service object and later calls on it
        /// fail.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class GattValueChangedEventArgs(IBuffer value)
    {
        public IBuffer CharacteristicValue { get; } = value;
    }

    public sealed class GattCharacteristic
    {
        private readonly SimLogger logger;
        public Guid Uuid { get; }
        public GattCharacteristicProperties CharacteristicProperties { get; }
        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs>? ValueChanged;

        internal GattCharacteristic(Guid uuid, GattCharacteristicProperties properties, SimLogger logger)
        {
            Uuid = uuid;
            CharacteristicProperties = properties;
            this.logger = logger;
        }

        /// <summary>Hands a frame to the logger; its answers arrive later through ValueChanged on the logger's thread.</summary>
        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value) =>
            Task.FromResult(logger.Receive(value.Bytes) ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable);

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value)
        {
            // The descriptor value is ignored, and this characteristic becomes the logger's one
            // notifier whatever its properties, even the Write characteristic; WinRT writes the
            // given value to the descriptor on the device instead.
            logger.Notifier = this;
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        internal void Notify(byte[] frame) => ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(frame)));
    }
}
