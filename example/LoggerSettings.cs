using System;

namespace Zalvalor
{
    /// <summary>
    /// The logger's side: it knows its type, firmware and command set, and reads the packets.
    /// </summary>
    class LoggerSettings : DataloggerSettings
    {
        public LoggerSettings(DeviceType deviceType, String firmwareVersion, String commandSet)
        {
            DeviceType = deviceType;
            FirmwareVersion = firmwareVersion;
            CommandSet = commandSet;
        }

        public void Read(Byte[] settingsPacket, Byte[] hslPacket, Byte[] lockPacket)
        {
            InitSettings(settingsPacket);
            InitSettings2(hslPacket);
            InitLockSettings(lockPacket);
        }
    }
}
