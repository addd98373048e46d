namespace BlueShell {
  // Device with most important Infos
  internal class BleDevice {
    /// <summary>
    /// Shared by all instances and never reset, so IDs rise in creation order.
    /// </summary>
    internal static int _deviceIdCounter = 0;   // for getting Unique IDs

    internal int DeviceId;              // own ID
    internal ulong BleAddr;             // Blue address
    internal string DeviceName = "(?)"; // Device Name
    internal int Rssi;                  // Actual RSSI
    internal bool isLtx;                // is a LTx device
    internal int TimeStampCnt;          // Time Stamp Format 

    /// <summary>
    /// DeviceName keeps "(?)" when no name is given.
    /// </summary>
    internal BleDevice(ulong addr, int rssi, bool fLtx) {
      BleAddr = addr;
      Rssi = rssi;
      isLtx = fLtx;
      // Post-increment: the first device gets ID 0.
      DeviceId = _deviceIdCounter++;
    }

    internal BleDevice(ulong addr, int rssi, bool fLtx, string name) {
      BleAddr = addr;
      Rssi = rssi;
      isLtx = fLtx;
      DeviceName = name;
      DeviceId = _deviceIdCounter++;
    }
  }

}
