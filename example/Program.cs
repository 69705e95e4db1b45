/*
 * Reads default settings from the application's configuration file, applies the serial-number
 * argument, writes the settings as the settings, HSL and lock packets, then parses those same
 * bytes into a LoggerSettings built from the other arguments and prints what it decoded. It also
 * lists which properties raised change notifications during that read. A missing file or section
 * returns 1 before any packet is printed, while bad serial or device-type text throws from Parse.
 */
using System;
using System.Collections.Generic;

namespace Zalvalor
{
    /// <summary>
    /// Loads the defaults from App.config, prints the three packets, then reads them back as the
    /// logger's side would. Arguments: [serial] [device type] [firmware] [command set].
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Path of the current application domain's configuration file; it is only checked and
            // printed here, since the section itself is loaded by name.
            String configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            DataloggerSettings settings = new DataloggerSettings();
            if (!DataloggerSettings.SettingsFileFound(configFile))
            {
                Console.WriteLine("Configuration file not found: " + configFile);
                return 1;
            }
            if (!settings.ApplyConfigurationSettings("datalogger"))
            {
                Console.WriteLine("The datalogger section of " + configFile + " could not be loaded");
                return 1;
            }

            // Only the serial overrides the loaded settings; the other three arguments configure
            // the reading side. UInt32.Parse and the case-sensitive Enum.Parse throw on bad text,
            // ending the program with an unhandled exception.
            settings.SerialNumber = args.Length > 0 ? UInt32.Parse(args[0]) : 12345678;
            DeviceType deviceType = args.Length > 1 ? (DeviceType)Enum.Parse(typeof(DeviceType), args[1]) : DeviceType.T8K;
            String firmwareVersion = args.Length > 2 ? args[2] : "1.10.0";
            // An empty command set lets Software follow the Dataflow flag, as the software test
            // shows.
            String commandSet = args.Length > 3 ? args[3] : "";

            Byte[] settingsPacket = settings.ToByteArray();
            Byte[] hslPacket = settings.Settings_2_ToByteArray();
            Byte[] lockPacket = settings.LockToByteArray();
            Console.WriteLine("Settings packet: " + BitConverter.ToString(settingsPacket));
            Console.WriteLine("HSL packet:      " + BitConverter.ToString(hslPacket));
            Console.WriteLine("Lock packet:     " + BitConverter.ToString(lockPacket));

            LoggerSettings logger = new LoggerSettings(deviceType, firmwareVersion, commandSet);
            List<String> notified = new List<String>();
            // Subscribing before Read captures every notification raised while decoding; the
            // Contains check lists each property once, in the order first raised.
            logger.PropertyChanged += (sender, e) => { if (!notified.Contains(e.PropertyName)) notified.Add(e.PropertyName); };
            logger.Read(settingsPacket, hslPacket, lockPacket);

            Console.WriteLine("Model:           " + logger.DeviceDescription);
            Console.WriteLine("Comments:        '" + logger.CommentFirstRow + "' / '" + logger.CommentSecondRow + "'");
            Console.WriteLine("Alarms:          HH " + SetPoint(logger.AlarmHH) + ", H " + SetPoint(logger.AlarmH)
                + ", L " + SetPoint(logger.AlarmL) + ", LL " + SetPoint(logger.AlarmLL));
            Console.WriteLine("Measures:        " + logger.MeasuresNumber);
            Console.WriteLine("Sampling time:   " + logger.SamplingTime);
            Console.WriteLine("Trip duration:   " + logger.TripDuration);
            Console.WriteLine("Start delay:     " + logger.StartDelay);
            Console.WriteLine("Unit:            " + logger.TempMU);
            Console.WriteLine("Multiuse:        " + logger.IsMultiuse);
            Console.WriteLine("No PDF:          " + logger.NoPdf);
            Console.WriteLine("Rechargeable:    " + logger.IsRechargeable);
            Console.WriteLine("Dataflow:        " + logger.Dataflow);
            // HighSpeedLogging is nullable, and null is shown as off.
            Console.WriteLine("High-speed log:  " + (logger.HighSpeedLogging.HasValue ? logger.HighSpeedLogging.ToString() : "off"));
            Console.WriteLine("Software:        " + logger.Software);
            Console.WriteLine("Notified:        " + String.Join(", ", notified));
            return 0;
        }

        static String SetPoint(Alarm alarm)
        {
            return alarm.IsEnabled ? alarm.SetPoint.ToString() : "off";
        }
    }
}
