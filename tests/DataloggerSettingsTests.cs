/*
 * Checks DataloggerSettings with xUnit by writing packets from one instance and reading them into
 * a nested subclass that reaches the protected readers. Further tests cover configuration
 * defaults, the model label, the software choice and change notification. The configuration test
 * depends on the test host's configuration file holding a datalogger section with the asserted
 * values.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Zalvalor
{
    public class DataloggerSettingsTests
    {
        // Reads the packets as the logger's own class does, through the protected readers.
        class Logger : DataloggerSettings
        {
            public Logger(DeviceType deviceType, String firmwareVersion)
            {
                DeviceType = deviceType;
                FirmwareVersion = firmwareVersion;
            }

            /// <summary>
            /// Thin wrappers over the protected readers; DeviceType and FirmwareVersion are set in
            /// the constructor first because the T8K test shows they change how set points decode.
            /// </summary>
            public void Settings(Byte[] buffer) { InitSettings(buffer); }
            public void Settings2(Byte[] buffer) { InitSettings2(buffer); }
            public void Lock(Byte[] buffer) { InitLockSettings(buffer); }
        }

        // The library's enums are internal, so theory rows name them as strings.
        static DeviceType ParseDeviceType(String name)
        {
            return (DeviceType)Enum.Parse(typeof(DeviceType), name);
        }

        [Fact]
        public void SettingsPacketRoundTrip()
        {
            DataloggerSettings source = new DataloggerSettings();
            source.CommentFirstRow = "Vaccine shipment 2026";
            source.CommentSecondRow = " Room 4 ";
            source.AlarmHH.SetPoint = 12.5f;
            source.AlarmH.SetPoint = 8.5f;
            source.AlarmL.SetPoint = -5.7f;
            source.AlarmLL.SetPoint = -20.5f;
            source.MeasuresNumber = 4000;
            source.SamplingTime = TimeSpan.FromSeconds(300);
            source.SerialNumber = 12345678;
            source.StartDelay = TimeSpan.FromSeconds(600);
            source.IsMultiuse = true;
            source.TempMU = TempMU.FAHRENHEIT;
            source.NoPdf = true;
            source.TZOffset = TimeSpan.FromHours(-3);
            Byte[] packet = source.ToByteArray();

            // The settings packet is 65 bytes, and the byte checks below pin individual values at
            // fixed offsets, so a layout change fails here as well as in the round trip.
            Assert.Equal(65, packet.Length);
            Assert.Equal(new Byte[] { 0x0C, 0xFB }, new[] { packet[37], packet[35] });
            Assert.Equal(new Byte[] { 0x7D, 0x00, 0xC7, 0xFF }, new[] { packet[58], packet[59], packet[54], packet[55] });
            Assert.Equal(new Byte[] { 0x4C, 0xFF }, new[] { packet[60], packet[61] });

            // T16K with null firmware still returns set points with their tenths.
            Logger logger = new Logger(DeviceType.T16K, null);
            logger.Settings(packet);
            // The round trip keeps the first 15 characters of the first row, so "Vaccine shipment
            // 2026" becomes "Vaccine shipmen", and trims the second row, so " Room 4 " becomes
            // "Room 4".
            Assert.Equal("Vaccine shipmen", logger.CommentFirstRow);
            Assert.Equal("Room 4", logger.CommentSecondRow);
            Assert.Equal(new float?[] { 12.5f, 8.5f, -5.7f, -20.5f },
                new[] { logger.AlarmHH.SetPoint, logger.AlarmH.SetPoint, logger.AlarmL.SetPoint, logger.AlarmLL.SetPoint });
            Assert.Equal(4000, logger.MeasuresNumber);
            Assert.Equal(TimeSpan.FromSeconds(300), logger.SamplingTime);
            Assert.Equal(12345678u, logger.SerialNumber);
            Assert.Equal(12345678u, logger.SerialNumber_bck);
            Assert.Equal(TimeSpan.FromSeconds(600), logger.StartDelay);
            Assert.True(logger.IsMultiuse);
            Assert.Equal(TempMU.FAHRENHEIT, logger.TempMU);
            Assert.True(logger.NoPdf);
            Assert.Equal(TimeSpan.FromHours(-3), logger.TZOffset);
            // T16K, multiuse and serial 12345678 give IPMT16.B.
            Assert.Equal("IPMT16.B", logger.DeviceDescription);

            // Clearing one set point must write the expected marker bytes, which the reader turns
            // back into a disabled alarm.
            source.AlarmLL.SetPoint = null;
            packet = source.ToByteArray();
            Assert.Equal(new Byte[] { 0x80, 0x00, 0x80 }, new[] { packet[34], packet[52], packet[53] });
            logger.Settings(packet);
            Assert.False(logger.AlarmLL.IsEnabled);
        }

        [Theory]
        [InlineData("T8K", "1.10.0", 12.5f)]
        [InlineData("T8K_EXT", "1.9.3", 12f)]
        [InlineData("T8K", "unknown", 12f)]
        public void T8KReadsTenthsFromFirmware110(String deviceType, String firmwareVersion, float expected)
        {
            // Only AlarmHH is set; the rows expect 12.5 back only for T8K at firmware 1.10.0,
            // while T8K_EXT at 1.9.3 and T8K with the unparseable "unknown" both give 12.
            DataloggerSettings source = new DataloggerSettings();
            source.AlarmHH.SetPoint = 12.5f;

            Logger logger = new Logger(ParseDeviceType(deviceType), firmwareVersion);
            logger.Settings(source.ToByteArray());

            Assert.Equal(expected, logger.AlarmHH.SetPoint);
        }

        [Fact]
        public void HighSpeedLoggingPacketRoundTrip()
        {
            DataloggerSettings source = new DataloggerSettings();
            source.HighSpeedLogging = TimeSpan.FromSeconds(30);
            Alarm[] alarms = { source.AlarmHH, source.AlarmH, source.AlarmL, source.AlarmLL };
            // Distinct counters per alarm, 1 to 4 consecutive and 1001 to 1004 cumulative, show
            // the reader maps each pair to the right alarm.
            for (UInt16 i = 0; i < 4; i++)
            {
                alarms[i].MaxConsecutive = (UInt16)(i + 1);
                alarms[i].MaxCumulative = (UInt16)(i + 1001);
            }

            Logger logger = new Logger(DeviceType.T16K, null);
            logger.Settings2(source.Settings_2_ToByteArray());
            Assert.Equal(TimeSpan.FromSeconds(30), logger.HighSpeedLogging);
            Assert.Equal(new[] { 1, 1001, 2, 1002, 3, 1003, 4, 1004 }, new int[] {
                logger.AlarmHH.MaxConsecutive, logger.AlarmHH.MaxCumulative, logger.AlarmH.MaxConsecutive, logger.AlarmH.MaxCumulative,
                logger.AlarmL.MaxConsecutive, logger.AlarmL.MaxCumulative, logger.AlarmLL.MaxConsecutive, logger.AlarmLL.MaxCumulative });

            // Fresh settings have HighSpeedLogging null, and the HSL packet then carries 0xFF in
            // bytes 2 to 19.
            Byte[] off = new DataloggerSettings().Settings_2_ToByteArray();
            for (int i = 2; i < 20; i++)
                Assert.Equal(0xFF, off[i]);
            // Reading that packet must leave the earlier interval and counters untouched rather
            // than overwrite them.
            logger.Settings2(off);
            Assert.Equal(TimeSpan.FromSeconds(30), logger.HighSpeedLogging);
            Assert.Equal(1004, logger.AlarmLL.MaxCumulative);
        }

        [Fact]
        public void LockPacketRoundTrip()
        {
            DataloggerSettings source = new DataloggerSettings();
            source.IsRechargeable = true;
            source.Dataflow = true;
            source.IsMultiuse = true;
            source.NoPdf = true;
            // 0x01020304 makes byte order visible: bytes 5 to 8 hold 4, 3, 2, 1, least significant
            // first, and with all four flags set the other four checked bytes read 1.
            source.SerialNumber = 0x01020304;
            Byte[] packet = source.LockToByteArray();

            Assert.Equal(new Byte[] { 1, 1, 1, 4, 3, 2, 1, 1 }, new ArraySegment<Byte>(packet, 2, 8));

            Logger logger = new Logger(DeviceType.T16K, null);
            logger.Lock(packet);
            Assert.True(logger.IsRechargeable);
            Assert.True(logger.Dataflow);

            // A null lock packet is ignored without an exception and leaves the flags as they
            // were.
            logger.Lock(null);
            Assert.True(logger.IsRechargeable);
        }

        [Fact]
        public void ReadersRejectWrongLengthBeforeChangingAnything()
        {
            // One byte short of the 65-byte settings packet and filled with ones, so any partial
            // write would move a property off its default.
            Byte[] shortBuffer = new Byte[64];
            for (int i = 0; i < shortBuffer.Length; i++)
                shortBuffer[i] = 1;
            Logger logger = new Logger(DeviceType.T16K, null);

            Assert.Throws<ArgumentException>(() => logger.Settings(shortBuffer));
            Assert.Throws<ArgumentException>(() => logger.Settings2(shortBuffer));
            Assert.Throws<ArgumentException>(() => logger.Lock(shortBuffer));
            // Defaults survive all three throws, so each reader checks the length before writing
            // any property.
            Assert.Equal("", logger.CommentFirstRow);
            Assert.Null(logger.HighSpeedLogging);
            Assert.False(logger.IsRechargeable);
        }

        [Fact]
        public void DefaultsFromConfiguration()
        {
            DataloggerSettings settings = new DataloggerSettings();
            // The values below come from the datalogger section of the test host's configuration
            // file; AlarmLL stays disabled after loading.
            Assert.True(settings.ApplyConfigurationSettings("datalogger"));

            Assert.Equal(2000, settings.MeasuresNumber);
            Assert.Equal(TimeSpan.FromSeconds(300), settings.SamplingTime);
            Assert.Equal(new float?[] { 8, 6, 2 }, new[] { settings.AlarmHH.SetPoint, settings.AlarmH.SetPoint, settings.AlarmL.SetPoint });
            Assert.False(settings.AlarmLL.IsEnabled);
            Assert.Equal("Cold chain", settings.CommentFirstRow);
            Assert.Equal("Batch 42", settings.CommentSecondRow);
            Assert.Equal(TimeSpan.FromSeconds(600), settings.StartDelay);
            Assert.False(settings.IsMultiuse);
            Assert.Equal(TempMU.CELSIUS, settings.TempMU);
            Assert.False(settings.NoPdf);
            Assert.True(settings.IsRechargeable);
            Assert.True(settings.Dataflow);
            Assert.Equal(TimeSpan.FromSeconds(60), settings.HighSpeedLogging);

            // An unknown section name returns false rather than throwing, and a missing file name
            // makes SettingsFileFound return false.
            Assert.False(new DataloggerSettings().ApplyConfigurationSettings("no_such_section"));
            Assert.True(DataloggerSettings.SettingsFileFound(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
            Assert.False(DataloggerSettings.SettingsFileFound("no_such_file.config"));
        }

        [Theory]
        [InlineData(12345678u, false, "T8K_EXT", "IPST8.B-X")]
        [InlineData(11111111u, true, "T_LCD", "IPMT8-D")]
        [InlineData(7u, false, "T16K_EXT", "IPST16-X")]
        [InlineData(12345678u, false, "T8K_DRYICE", "IPST8.ICE")]
        [InlineData(12345678u, true, "H_LCD", "IPM")]
        public void ModelLabel(UInt32 serialNumber, Boolean isMultiuse, String deviceType, String expected)
        {
            // In these rows multiuse selects IPM over IPS; T8K_EXT with serial 12345678 gives
            // IPST8.B-X, while T16K_EXT with serial 7 gives IPST16-X with no .B. T8K_DRYICE takes
            // its own .ICE form, and H_LCD reduces to the prefix alone.
            DataloggerSettings settings = new DataloggerSettings();
            settings.SerialNumber = serialNumber;
            settings.IsMultiuse = isMultiuse;
            settings.DeviceType = ParseDeviceType(deviceType);

            Assert.Equal(expected, settings.GetDeviceDescription());
        }

        [Theory]
        [InlineData("Dataflow", false, "Dataflow_v1")]
        [InlineData("", true, "Dataflow_v2")]
        [InlineData("", false, "DataloggerI")]
        public void SoftwareFollowsCommandSetThenDataflowFlag(String commandSet, Boolean dataflow, String expected)
        {
            // A command set of "Dataflow" yields Dataflow_v1 even with the flag off; with an empty
            // command set the Dataflow flag chooses between Dataflow_v2 and DataloggerI.
            DataloggerSettings settings = new DataloggerSettings();
            settings.CommandSet = commandSet;
            settings.Dataflow = dataflow;

            Assert.Equal(expected, settings.Software.ToString());
        }

        [Fact]
        public void SamplingTimeNotifiesTripDuration()
        {
            DataloggerSettings settings = new DataloggerSettings();
            settings.MeasuresNumber = 10;
            List<String> notified = new List<String>();
            // Nothing is deduplicated, so the expected list also proves each name is raised once
            // and SamplingTime comes before TripDuration.
            settings.PropertyChanged += (sender, e) => notified.Add(e.PropertyName);

            settings.SamplingTime = TimeSpan.FromSeconds(60);

            Assert.Equal(new[] { "SamplingTime", "TripDuration" }, notified);
            // TripDuration is derived: 10 measures times 60 seconds gives 600 seconds.
            Assert.Equal(TimeSpan.FromSeconds(600), settings.TripDuration);
        }
    }
}
