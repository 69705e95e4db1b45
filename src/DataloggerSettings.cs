/*
 * Keeps a datalogger's configuration as properties that raise change notifications, and converts
 * it to and from three 65-byte reports. The main report holds the comment rows, alarm set points
 * in two encodings, sampling, serial, start delay, flags and time-zone offset. A second report
 * holds the high-speed logging time and per-alarm counts, and a lock report holds rechargeable,
 * dataflow, multiuse, serial and no-PDF values. Each report has a builder and a reader that write
 * and read the same properties, and ApplyConfigurationSettings can fill them from an application
 * configuration section instead. InitSettings reads DeviceType and FirmwareVersion, so those must
 * be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Text;

namespace Zalvalor
{
	class DataloggerSettings : BaseViewModel
    {
        /// <summary>
        /// Hold the 15 ASCII bytes of each comment row. ToByteArray and InitSettings replace them
        /// with fresh arrays on every call rather than reusing them.
        /// </summary>
        private Byte[] _firstRowBytes;
        private Byte[] _secondRowBytes;
        /// <summary>
        /// Markers for a disabled alarm: 0x80 in the one-byte whole-degree slots and 0x8000 in the
        /// two-byte tenths slots. The cast needs unchecked because 0x8000 (32768) is outside the
        /// Int16 range and becomes -32768.
        /// </summary>
        protected const Byte ALARM_DISABLED = 0x80;
        protected const Int16 ALARMx_DISABLED = unchecked((Int16)0x8000);

        #region -- byte array indexes --
        // Do not use ENUM for indexes, as it is slower!!
        private const Byte iUNUSED = 0;
        /// <summary>
        /// Layout of the 65-byte main report: bytes 0-2 are written as zero, 3-17 and 18-32 are the
        /// two 15-byte comment rows, and 33-38 are one-byte alarm slots.
        /// </summary>
        private const Byte iCOMMAND = 1;
        private const Byte iFLAG = 2;

        // first row
        private const Byte iFIRST_ROW = 3;
        // second row
        private const Byte iSECOND_ROW = 18;

        // alarms
        private const Byte iCHART_FLOOR = 33;
        /// <summary>
        /// ToByteArray writes only the four alarm slots between floor and ceiling, so bytes 33 and
        /// 38 stay zero in the built report.
        /// </summary>
        private const Byte iCHART_LL = 34;
        private const Byte iCHART_L = 35;
        private const Byte iCHART_H = 36;
        private const Byte iCHART_HH = 37;
        private const Byte iCHART_CEILING = 38;

        // logger
        private const Byte iCHART_MEASURENUM = 39;
        /// <summary>
        /// Multi-byte fields: measures at 39-40 (UInt16), sampling seconds at 41-42 (UInt16),
        /// serial at 43-46 (UInt32) and start delay seconds at 47-48 (UInt16). Each offset leaves
        /// room for the field before it.
        /// </summary>
        private const Byte iCHART_SAMPLINGTIME = 41;
        private const Byte iCHART_SERIAL = 43;
        private const Byte iSTART_DELAY = 47;

        // flags
        private const Byte iMULTIUSE = 49;
        /// <summary>
        /// Flags are one byte each at 49, 50 and 51.
        /// </summary>
        private const Byte iFAHRENHEIT = 50;
        private const Byte iNOPDF = 51;

        //alarms advanced (10x)
        private const Byte iCHART_LLx = 52;
        /// <summary>
        /// Extended alarms take two bytes each from 52 to 59 and hold tenths of a degree. The
        /// time-zone offset follows at 60-61 as signed minutes.
        /// </summary>
        private const Byte iCHART_Lx = 54;
        private const Byte iCHART_Hx = 56;
        private const Byte iCHART_HHx = 58;

        // timezone delta from UTC (+/- 30 mins)
        private const Byte iTZOFFSET = 60;
        #endregion

        private string _deviceId;
        private Guid? _uuid;        
        private string _pcbRevision;
        private string _company;
        private DeviceType _deviceType;
        private string _commentFirstRow;
        private string _commentSecondRow;
        private UInt32 _serialNumber;
        /// <summary>
        /// InitSettings copies the decoded serial here, so after a read it matches SerialNumber
        /// until either one is changed.
        /// </summary>
        private UInt32 _serialNumber_bck;
        private Int16 _alarm_max;
        private Int16 _alarm_min;

        // alarms hh/h/l/ll
        public Alarm _alarmHH = new Alarm(AboveOrBelow.ABOVE);
        /// <summary>
        /// The four alarm objects are created once and exposed through getter-only properties.
        /// Readers and ApplyConfigurationSettings change their set points and counts in place, and
        /// InitializeSettings does not reset them.
        /// </summary>
        public Alarm _alarmH = new Alarm(AboveOrBelow.ABOVE);
        public Alarm _alarmL = new Alarm(AboveOrBelow.BELOW);
        public Alarm _alarmLL = new Alarm(AboveOrBelow.BELOW);



        private TimeSpan _tzOffset;

        // Logger
        private TimeSpan _startDelay;
        private Boolean _isMultiuse;
        private Boolean _nopdf;
        private TempMU _tempUm;
        private TimeSpan? _highSpeedLogging;
        private SerialGroup _serialGroup;
        private Boolean _rechargeable;
        private Boolean _dataflow;
        private String _firmwareVersion;
        private String _deviceDescription;
        private UInt16 _measuresNumber;
        private TimeSpan _samplingTime;

        // to track a possible equipment mix
        private StorageMethod? _storage_method;

        /// <summary>
        /// Keeps the section last loaded by ApplyConfigurationSettings; it is null until that
        /// method runs.
        /// </summary>
        private NameValueCollection OperationalSettings;

        // HSL
        public List<HSLog> HSLogs = new List<HSLog>();


        /// <summary>
        /// Offsets into the separate lock report, not the main layout: 2 rechargeable, 3 dataflow,
        /// 4 multiuse, 5-8 serial (UInt32) and 9 no-PDF. InitLockSettings reads back only bytes 2
        /// and 3.
        /// </summary>
        private Byte iRECHARGEABLE = 2;
        private Byte iDATAFLOW = 3;
        private Byte iIS_MULTIUSE = 4;
        private Byte iSERIAL_LOCK = 5;
        private Byte iNO_PDF = 9;

        public DataloggerSettings()
            : base()
        {
            InitializeSettings();
        }

        /// <summary>
        /// Resets the scalar settings to defaults: alarm limits 65 and -30, Celsius, and zero
        /// counts and times. Uuid becomes Guid.Empty rather than null. The alarm objects and HSLogs
        /// are left as they are.
        /// </summary>
        protected void InitializeSettings()
        {
            Alarm_max = 65;
            Alarm_min = -30;
            DeviceId = null;
            Uuid = Guid.Empty;
            DeviceDescription = null;
            CommentFirstRow = "";
            CommentSecondRow = "";
            MeasuresNumber = 0;
            SamplingTime = TimeSpan.Zero;
            SerialNumber = 0;
            StartDelay = TimeSpan.FromSeconds(0);
            // This assigns the field directly, so unlike the lines around it no change
            // notification is raised for IsMultiuse.
            _isMultiuse = false;
            
            TempMU = TempMU.CELSIUS;
            NoPdf = false;
            IsRechargeable = false;
            FirmwareVersion = null;
            TZOffset = new TimeSpan(0,0,0);
            // The row buffers start at 15 bytes, which is the fixed width of each comment row in
            // the report.
            _firstRowBytes = new Byte[15];
            _secondRowBytes = new Byte[15];
            HighSpeedLogging = null;
        }

        public String DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; NotifyPropertyChanged(); }
        }

        // Alarms
        public Alarm AlarmHH
        {
            get { return _alarmHH; }
        }

        public Alarm AlarmH
        {
            get { return _alarmH; }
        }

        public Alarm AlarmL
        {
            get { return _alarmL; }
        }

        public Alarm AlarmLL
        {
            get { return _alarmLL; }
        }

        /// <summary>
        /// Unlike the other setters, this one raises no change notification.
        /// </summary>
        public StorageMethod? StorageMethod
        {
            get { return _storage_method; }
            set
            {
                _storage_method = value;
            }
        }
        public TimeSpan? HighSpeedLogging
        {
            get { return _highSpeedLogging; }
            set { _highSpeedLogging = value; NotifyPropertyChanged(); }
        }

        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; NotifyPropertyChanged(); }
        }

        public String PCBRevision
        {
            get { return _pcbRevision; }
            set { _pcbRevision = value; NotifyPropertyChanged(); }
        }

        public String Company
        {
            get { return _company; }
            set { _company = value; NotifyPropertyChanged(); }
        }

        public UInt16 MeasuresNumber
        {
            get { return _measuresNumber; }
            // TripDuration has no field of its own and is derived from this value and
            // SamplingTime, so both setters announce it.
            set { _measuresNumber = value; NotifyPropertyChanged(); NotifyPropertyChanged("TripDuration"); }
        }

        public UInt32 SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; NotifyPropertyChanged(); }
        }

        public UInt32 SerialNumber_bck
        {
            get { return _serialNumber_bck; }
            set { _serialNumber_bck = value; NotifyPropertyChanged(); }
        }

        public SerialGroup SerialGroup
        {
            get { return _serialGroup; }
            set { _serialGroup = value; NotifyPropertyChanged(); }
        }

        public TimeSpan SamplingTime
        {
            get { return _samplingTime; }
            set 
            {
                _samplingTime = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("TripDuration");
            }
        }

        public TimeSpan TripDuration
        {
            // The trip length is the sampling interval multiplied by the sample count. For
            // example, 60 s × 1440 samples = 86,400 s, which is one day.
            get { return TimeSpan.FromSeconds(_samplingTime.TotalSeconds * _measuresNumber); }
        }

        public TimeSpan TZOffset
        {
            get { return _tzOffset; }
            set { _tzOffset = value; NotifyPropertyChanged(); }
        }

        public String CommentFirstRow
        {
            get { return _commentFirstRow; }
            // Trimming strips the space padding that ToByteArray adds and that InitSettings
            // decodes from the report. A null value throws here because Trim is called on it.
            set {
                _commentFirstRow = value.Trim();
                NotifyPropertyChanged();
            }
        }

        public String CommentSecondRow
        {
            get { return _commentSecondRow; }
            set { 
                _commentSecondRow = value.Trim();
                NotifyPropertyChanged();
            }
        }

        public TimeSpan StartDelay
        {
            get { return _startDelay; }
            set { _startDelay = value; NotifyPropertyChanged(); }
        }

        public Boolean IsMultiuse
        {
            get { return _isMultiuse; }
            set { 
                _isMultiuse = value; 
                NotifyPropertyChanged(); 
            }
        }
        public Byte IsMultiuseByte
        {
            get
            {
                // Gives 1 or 0 so the flag can be written straight into a report byte.
                // LockToByteArray uses this property.
                return Convert.ToByte(IsMultiuse?1:0);
            }
        }

        public TempMU TempMU
        {
            get { return _tempUm; }
            set { _tempUm = value; NotifyPropertyChanged(); }
        }
        public Byte TempMUByte
        {
            get
            {
                return Convert.ToByte(TempMU == TempMU.FAHRENHEIT ? 1 : 0);
            }
        }

        public Boolean NoPdf
        {
            get { return _nopdf; }
            set { _nopdf = value; NotifyPropertyChanged(); }
        }
        public Byte NoPdfByte
        {
            get
            {
                return Convert.ToByte(NoPdf ? 1 : 0);
            }
        }

        public Boolean IsRechargeable
        {
            get { return _rechargeable; }
            set { _rechargeable = value; NotifyPropertyChanged(); }
        }

        public Boolean Dataflow
        {
            get { return _dataflow; }
            set { _dataflow = value; NotifyPropertyChanged(); }
        }

        public String FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {
                _firmwareVersion = value;
                NotifyPropertyChanged();
            }
        }

        public SoftwareUsed Software {
            get {
				// CommandSet is compared case-insensitively. "dataflow" gives Dataflow_v1 whatever
				// the Dataflow flag says; any other command set lets the flag choose between
				// Dataflow_v2 and DataloggerI. CommandSet must be set first, because ToLower is
				// called on it.
				if (CommandSet.ToLower() == "dataflow")
					return SoftwareUsed.Dataflow_v1;
				else
					return _dataflow ? SoftwareUsed.Dataflow_v2 : SoftwareUsed.DataloggerI;
            }
        }

		public String CommandSet { get; set; }

        public Int16 Alarm_max
        {
            get { return _alarm_max; }
            set { _alarm_max = value; NotifyPropertyChanged(); }
        }

        public Int16 Alarm_min
        {
            get { return _alarm_min; }
            set { _alarm_min = value; NotifyPropertyChanged(); }
        }

        public Guid? Uuid
        {
            get { return _uuid; }
            protected set { _uuid = value; NotifyPropertyChanged(); }
        }

        public String DeviceDescription
        {
            get { return _deviceDescription; }
            set { _deviceDescription = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Builds the main settings report. Bytes that no step writes stay zero, and on an
        /// exception the array is returned as filled up to that point.
        /// </summary>
        public Byte[] ToByteArray()
        {
            Byte[] actions = new Byte[65];

            try
            {
                actions[iUNUSED] = 0;
                actions[iCOMMAND] = 0;
                actions[iFLAG] = 0;

                // Each row is padded or cut to exactly 15 characters. "Hi" becomes "Hi" plus 13
                // spaces, and a 20-character comment loses its last 5. ASCII encoding gives one
                // byte per character and turns non-ASCII characters into '?', so the copy loops
                // always find 15 bytes.
                String FirstRow = (CommentFirstRow + "               ").Substring(0, 15);
                String SecondRow = (CommentSecondRow + "               ").Substring(0, 15);

                _firstRowBytes = Encoding.ASCII.GetBytes(FirstRow);
                for (UInt32 bindex = 0; bindex < 15; bindex++)
                    actions[iFIRST_ROW + bindex] = _firstRowBytes[bindex];

                _secondRowBytes = Encoding.ASCII.GetBytes(SecondRow);
                for (UInt32 bindex = 0; bindex < 15; bindex++)
                    actions[iSECOND_ROW + bindex] = _secondRowBytes[bindex];

                // Every alarm is first marked disabled in both encodings, so only the enabled ones
                // below replace the markers.
                actions[iCHART_HH] = ALARM_DISABLED;
                actions[iCHART_H] = ALARM_DISABLED;
                actions[iCHART_L] = ALARM_DISABLED;
                actions[iCHART_LL] = ALARM_DISABLED;

                BitConverter.GetBytes(ALARMx_DISABLED).CopyTo(actions, iCHART_HHx);
                BitConverter.GetBytes(ALARMx_DISABLED).CopyTo(actions, iCHART_Hx);
                BitConverter.GetBytes(ALARMx_DISABLED).CopyTo(actions, iCHART_Lx);
                BitConverter.GetBytes(ALARMx_DISABLED).CopyTo(actions, iCHART_LLx);

                if (this.AlarmHH.IsEnabled)
                {
                    // The whole-degree byte is the first byte of the truncated integer, which on a
                    // little-endian machine is its low byte. A set point of -5 gives 0xFB, which
                    // InitSettings reads back as sbyte -5. The extended slot stores tenths, so
                    // 12.5 is written as 125.
                    actions[iCHART_HH] = BitConverter.GetBytes((int)this.AlarmHH.SetPoint)[0];
                    BitConverter.GetBytes((Int16)(this.AlarmHH.SetPoint * 10)).CopyTo(actions, iCHART_HHx);
                }

                if (this.AlarmH.IsEnabled)
                {
                    actions[iCHART_H] = BitConverter.GetBytes((int)this.AlarmH.SetPoint)[0];
                    BitConverter.GetBytes((Int16)(this.AlarmH.SetPoint * 10)).CopyTo(actions, iCHART_Hx);
                }

                if (this.AlarmL.IsEnabled)
                {
                    actions[iCHART_L] = BitConverter.GetBytes((int)this.AlarmL.SetPoint)[0];
                    BitConverter.GetBytes((Int16)(this.AlarmL.SetPoint * 10)).CopyTo(actions, iCHART_Lx);
                }

                if (this.AlarmLL.IsEnabled)
                {
                    actions[iCHART_LL] = BitConverter.GetBytes((int)this.AlarmLL.SetPoint)[0];
                    BitConverter.GetBytes((Int16)(this.AlarmLL.SetPoint * 10)).CopyTo(actions, iCHART_LLx);
                }

                // BitConverter uses the machine's byte order, and the same order is used when
                // InitSettings reads the fields back. Fractional seconds in SamplingTime and
                // StartDelay are dropped by the casts.
                BitConverter.GetBytes(MeasuresNumber).CopyTo(actions, iCHART_MEASURENUM);
                BitConverter.GetBytes((UInt16)this.SamplingTime.TotalSeconds).CopyTo(actions, iCHART_SAMPLINGTIME);
                BitConverter.GetBytes(SerialNumber).CopyTo(actions, iCHART_SERIAL);
                BitConverter.GetBytes((UInt16)this.StartDelay.TotalSeconds).CopyTo(actions, iSTART_DELAY);
                actions[iMULTIUSE] = IsMultiuseByte;
                actions[iFAHRENHEIT] = (Byte)this.TempMU;
                actions[iNOPDF] = NoPdfByte;

                // The offset is stored in whole minutes: +1 hour gives 60 and -30 minutes gives
                // -30 as a signed 16-bit value.
                Int16 tzOffsetMinutes = (Int16)this.TZOffset.TotalMinutes;
                BitConverter.GetBytes(tzOffsetMinutes).CopyTo(actions, iTZOFFSET);

                return actions;
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
                return actions;
            }
        }

        /// <summary>
        /// Reads the main report back into the properties. The length must be exactly 65 bytes,
        /// otherwise an ArgumentException is thrown before anything is changed.
        /// </summary>
        protected void InitSettings(Byte[] ByteBuffer)
        {
            if (ByteBuffer.Length != 65)
                throw new ArgumentException("ByteBuffer should be byte[65]");

            _firstRowBytes = new byte[15];
            _secondRowBytes = new byte[15];

            Array.Copy(ByteBuffer, iFIRST_ROW, _firstRowBytes, 0, 15);
            Array.Copy(ByteBuffer, iSECOND_ROW, _secondRowBytes, 0, 15);

            // The decoded rows pass through the property setters, which trim off the padding
            // spaces.
            CommentFirstRow = Encoding.ASCII.GetString(_firstRowBytes);
            CommentSecondRow = Encoding.ASCII.GetString(_secondRowBytes);

            Int16 alarmHHx = BitConverter.ToInt16(ByteBuffer, iCHART_HHx);
            Int16 alarmHx = BitConverter.ToInt16(ByteBuffer, iCHART_Hx);
            Int16 alarmLx = BitConverter.ToInt16(ByteBuffer, iCHART_Lx);
            Int16 alarmLLx = BitConverter.ToInt16(ByteBuffer, iCHART_LLx);

            // Old approach, no decimals allowed
            Byte alarmHH = ByteBuffer[iCHART_HH];
            Byte alarmH = ByteBuffer[iCHART_H];
            Byte alarmL = ByteBuffer[iCHART_L];
            Byte alarmLL = ByteBuffer[iCHART_LL];
            // Each old slot is read as a signed byte, so 0xFB becomes -5. The disabled marker 0x80
            // becomes a null set point.
            AlarmHH.SetPoint = (alarmHH != ALARM_DISABLED) ? (float?)Convert.ToSingle((sbyte)alarmHH) : null;
            AlarmH.SetPoint = (alarmH != ALARM_DISABLED) ? (float?)Convert.ToSingle((sbyte)alarmH) : null;
            AlarmL.SetPoint = (alarmL != ALARM_DISABLED) ? (float?)Convert.ToSingle((sbyte)alarmL) : null;
            AlarmLL.SetPoint = (alarmLL != ALARM_DISABLED) ? (float?)Convert.ToSingle((sbyte)alarmLL) : null;

            // Extended tenths are used for every device type except T8K and T8K_EXT, which need
            // firmware 1.10.0 or newer. Version compares each part as a number, so "1.9" is older
            // than "1.10.0". A null or unparsable firmware string falls to the catch, and the
            // whole-degree values are kept.
            Boolean ApplyExtendedAlarms = true;
            switch (DeviceType)
            {
                case DeviceType.T8K:
                case DeviceType.T8K_EXT:
                    try
                    {
                        // FW 1.10 introduced the new alarm value format (1/10deg)
                        Version devFwVer = Version.Parse(FirmwareVersion);
                        Version fw110 = Version.Parse("1.10.0");
                        ApplyExtendedAlarms = (devFwVer >= fw110);
                    }
                    catch
                    {
                        ApplyExtendedAlarms = false;
                    }
                    break;
            }
          
            // If the firmware supports the new format -> overwrite alarms (use extended alarm!!)
            if (alarmHHx != ALARMx_DISABLED && ApplyExtendedAlarms)
            {
                // The extended value replaces the whole-degree one, so 125 becomes 12.5. A slot
                // holding 0x8000 leaves the value already set from the old byte.
                AlarmHH.SetPoint = alarmHHx / 10.0f;
            }

            if (alarmHx != ALARMx_DISABLED && ApplyExtendedAlarms)
            {
                AlarmH.SetPoint = alarmHx / 10.0f;
            }

            if (alarmLx != ALARMx_DISABLED && ApplyExtendedAlarms)
            {
                AlarmL.SetPoint = alarmLx / 10.0f;
            }

            if (alarmLLx != ALARMx_DISABLED && ApplyExtendedAlarms)
            {
                AlarmLL.SetPoint = alarmLLx / 10.0f;
            }

            MeasuresNumber = BitConverter.ToUInt16(ByteBuffer, iCHART_MEASURENUM);
            SamplingTime = TimeSpan.FromSeconds(BitConverter.ToUInt16(ByteBuffer, iCHART_SAMPLINGTIME));
            SerialNumber = BitConverter.ToUInt32(ByteBuffer, iCHART_SERIAL);
            // The backup copy is taken right after the serial is decoded.
            SerialNumber_bck = SerialNumber;
            StartDelay = TimeSpan.FromSeconds(BitConverter.ToUInt16(ByteBuffer, iSTART_DELAY));
            IsMultiuse = (ByteBuffer[iMULTIUSE] == 1);
            TempMU = (TempMU)ByteBuffer[iFAHRENHEIT];
            NoPdf = (ByteBuffer[iNOPDF] == 1);
            Int16 tzOffsetMinutes = BitConverter.ToInt16(ByteBuffer, iTZOFFSET);
            // Negative minutes are accepted by this constructor, so -90 gives an offset of minus
            // one hour thirty.
            TZOffset = new TimeSpan(0, tzOffsetMinutes, 0);

            // This comes last because the description depends on SerialNumber, IsMultiuse and
            // DeviceType, all of which must be set first.
            DeviceDescription = GetDeviceDescription();
        }

        /// <summary>
        /// Reads the second report, where each value is a UInt16: the logging time at 2, then
        /// consecutive and cumulative counts for HH, H, L and LL at 4 to 19. A time of 0xFFFF means
        /// no high-speed logging; in that case nothing changes, and the existing HighSpeedLogging
        /// and alarm counts are kept.
        /// </summary>
        protected void InitSettings2(Byte[] ByteBuffer)
        {
            Int32 NO_HSL = 0xFFFF;
            if (ByteBuffer.Length != 65)
                throw new ArgumentException("ByteBuffer should be byte[65]");

            UInt16 hsl_time = BitConverter.ToUInt16(ByteBuffer, 2);

            UInt16 alarmHHx_cons = BitConverter.ToUInt16(ByteBuffer, 4);
            UInt16 alarmHHx_tot = BitConverter.ToUInt16(ByteBuffer, 6);

            UInt16 alarmHx_cons = BitConverter.ToUInt16(ByteBuffer, 8);
            UInt16 alarmHx_tot = BitConverter.ToUInt16(ByteBuffer, 10);

            UInt16 alarmLx_cons = BitConverter.ToUInt16(ByteBuffer, 12);
            UInt16 alarmLx_tot = BitConverter.ToUInt16(ByteBuffer, 14);

            UInt16 alarmLLx_cons = BitConverter.ToUInt16(ByteBuffer, 16);
            UInt16 alarmLLx_tot = BitConverter.ToUInt16(ByteBuffer, 18);


            if (hsl_time != NO_HSL)
            {
                HighSpeedLogging = TimeSpan.FromSeconds(hsl_time);

                AlarmHH.MaxConsecutive = alarmHHx_cons;
                AlarmHH.MaxCumulative = alarmHHx_tot;

                AlarmH.MaxConsecutive = alarmHx_cons;
                AlarmH.MaxCumulative = alarmHx_tot;

                AlarmL.MaxConsecutive = alarmLx_cons;
                AlarmL.MaxCumulative = alarmLx_tot;

                AlarmLL.MaxConsecutive = alarmLLx_cons;
                AlarmLL.MaxCumulative = alarmLLx_tot;
            }
        }

        /// <summary>
        /// A null buffer leaves the settings unchanged. Otherwise only the rechargeable and
        /// dataflow bytes are read, and any non-zero byte counts as true.
        /// </summary>
        protected void InitLockSettings(Byte[] ByteBuffer)
        {
            if (ByteBuffer == null)
                return;

            if (ByteBuffer.Length != 65)
                throw new ArgumentException("ByteBuffer should be byte[65]");

            IsRechargeable = Convert.ToBoolean(ByteBuffer[iRECHARGEABLE]);
            Dataflow = Convert.ToBoolean(ByteBuffer[iDATAFLOW]);
        }

        public static Boolean SettingsFileFound(String settingsFile)
        {
            return System.IO.File.Exists(settingsFile);
        }

        public bool ApplyConfigurationSettings(string Section)
        {
            try
            {
                // If the section is missing, the cast gives null and the first indexer access
                // throws. The general catch turns that into false.
                OperationalSettings = (NameValueCollection)ConfigurationManager.GetSection(Section);

                // Convert.ToUInt16 returns 0 for a missing (null) key and throws for text that is
                // not a number. Properties set before a failure keep their new values, because
                // nothing is rolled back.
                MeasuresNumber = Convert.ToUInt16(OperationalSettings["measures"]);
                SamplingTime = TimeSpan.FromSeconds(Convert.ToUInt16(OperationalSettings["sampling_time"]));
                // An empty string gives a null set point. A missing key is null, not "", so
                // Convert.ToInt16 turns it into a set point of 0 instead.
                AlarmHH.SetPoint = (OperationalSettings["alarm_hh"] != "") ? (int?)Convert.ToInt16(OperationalSettings["alarm_hh"]) : null;
                AlarmH.SetPoint = (OperationalSettings["alarm_h"] != "") ? (int?)Convert.ToInt16(OperationalSettings["alarm_h"]) : null;
                AlarmL.SetPoint = (OperationalSettings["alarm_l"] != "") ? (int?)Convert.ToInt16(OperationalSettings["alarm_l"]) : null;
                AlarmLL.SetPoint = (OperationalSettings["alarm_ll"] != "") ? (int?)Convert.ToInt16(OperationalSettings["alarm_ll"]) : null;

                // A missing txt key passes null to the row setter, which throws on Trim, so the
                // method returns false.
                CommentFirstRow = OperationalSettings["txt1"];
                CommentSecondRow = OperationalSettings["txt2"];
                StartDelay = TimeSpan.FromSeconds(Convert.ToUInt16(OperationalSettings["start_delay"]));
                // Any non-zero value counts as true; for example "2" and "-1" both enable the
                // flag.
                IsMultiuse = (Convert.ToSByte(OperationalSettings["is_multiuse"])) == 0 ? false : true;
                TempMU = (TempMU)Convert.ToSByte(OperationalSettings["temp_mu"]);
                NoPdf = (Convert.ToSByte(OperationalSettings["no_pdf"])) == 0 ? false : true;
                IsRechargeable = (Convert.ToSByte(OperationalSettings["is_rechargeable"])) == 0 ? false : true;
                Dataflow = (Convert.ToSByte(OperationalSettings["dataflow"])) == 0 ? false : true;
                // HighSpeedLogging always gets a value here. A missing or 0 key gives a zero
                // TimeSpan, so Settings_2_ToByteArray then writes 0 seconds rather than the 0xFFFF
                // marker.
                HighSpeedLogging = TimeSpan.FromSeconds(Convert.ToUInt16(OperationalSettings["hsl"]));
                TZOffset = new TimeSpan(0, 0, 0);
            }
            catch (ConfigurationErrorsException conf)
            {
                Console.WriteLine(conf);
                return false;
            }
            catch (Exception gen)
            {
                Console.WriteLine(gen);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the second report, the counterpart of InitSettings2, with each value in a
        /// two-byte slot from offset 2 to 19.
        /// </summary>
        public Byte[] Settings_2_ToByteArray()
        {
            Int32 NO_HSL = 0xFFFF;

            Byte[] actions = new Byte[65];
            Int32 hsl_time, alarmHHx_cons, alarmHHx_tot, alarmHx_cons, alarmHx_tot,
                alarmLx_cons, alarmLx_tot, alarmLLx_cons, alarmLLx_tot;

            // Every slot starts as 0xFFFF, so without high-speed logging the report carries the
            // "none" marker that InitSettings2 looks for.
            hsl_time = NO_HSL; alarmHHx_cons = NO_HSL; alarmHHx_tot = NO_HSL; alarmHx_cons = NO_HSL; alarmHx_tot = NO_HSL;
            alarmLx_cons = NO_HSL; alarmLx_tot = NO_HSL; alarmLLx_cons = NO_HSL; alarmLLx_tot = NO_HSL;

            if (this.HighSpeedLogging.HasValue)
            {
                // Fractional seconds are dropped; for example, 10.9 s is written as 10.
                hsl_time = (UInt16)this.HighSpeedLogging.Value.TotalSeconds;
                
                alarmHHx_cons = AlarmHH.MaxConsecutive;
                alarmHHx_tot = AlarmHH.MaxCumulative;

                alarmHx_cons = AlarmH.MaxConsecutive;
                alarmHx_tot = AlarmH.MaxCumulative;

                alarmLx_cons = AlarmL.MaxConsecutive;
                alarmLx_tot = AlarmL.MaxCumulative;

                alarmLLx_cons = AlarmLL.MaxConsecutive;
                alarmLLx_tot = AlarmLL.MaxCumulative;
            }

            try
            {
                actions[0] = 0;
                actions[1] = 0;

                // Each Int32 gives four bytes, so every write also covers the first two bytes of
                // the next slot. Writing in rising offset order lets the next write overwrite
                // them. On a little-endian machine each value's low two bytes stay at its own
                // offset, and the last write also fills bytes 20-21. Reordering these writes would
                // change the result.
                BitConverter.GetBytes(hsl_time).CopyTo(actions, 2);

                BitConverter.GetBytes(alarmHHx_cons).CopyTo(actions, 4);
                BitConverter.GetBytes(alarmHHx_tot).CopyTo(actions,6);

                BitConverter.GetBytes(alarmHx_cons).CopyTo(actions, 8);
                BitConverter.GetBytes(alarmHx_tot).CopyTo(actions, 10);

                BitConverter.GetBytes(alarmLx_cons).CopyTo(actions, 12);
                BitConverter.GetBytes(alarmLx_tot).CopyTo(actions, 14);

                BitConverter.GetBytes(alarmLLx_cons).CopyTo(actions, 16);
                BitConverter.GetBytes(alarmLLx_tot).CopyTo(actions, 18);

                return actions;
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
                return actions;
            }

        }

        /// <summary>
        /// Builds the lock report at the offsets listed in the fields above. The serial takes four
        /// bytes from offset 5, and every other byte stays zero.
        /// </summary>
        public Byte[] LockToByteArray()
        {
            Byte[] lockSettings = new Byte[65];

            try
            {
                lockSettings[iRECHARGEABLE] = Convert.ToByte(IsRechargeable);
                lockSettings[iDATAFLOW] = Convert.ToByte(Dataflow);
                lockSettings[iIS_MULTIUSE] = IsMultiuseByte;
                BitConverter.GetBytes(SerialNumber).CopyTo(lockSettings, iSERIAL_LOCK);
                lockSettings[iNO_PDF] = NoPdfByte;

                return lockSettings;
            }
            catch (Exception e)
            {
                Console.Write(e.Message);
                return lockSettings;
            }
        }

        /// <summary>
        /// Builds a model code: "IP", then M for multiuse or S otherwise, then a suffix chosen by
        /// device type. For example, a multiuse T8K with serial 1234567 has 2 as its second digit,
        /// so ".B" is added and the result is "IPMT8.B".
        /// </summary>
        public String GetDeviceDescription()
        {
            string description = "";
            description += "IP";
            description += (IsMultiuse ? "M" : "S");

            string buried = "";
            if (SerialNumber > 9)
            {
                UInt16 buriedbyte = 0;
                // The second decimal digit of the serial number is taken; bit 1 of that digit
                // marks a buried model, so digits 2, 3, 6 and 7 add ".B". A one-digit serial has
                // no second digit and is not buried.
                UInt16.TryParse(SerialNumber.ToString().Substring(1, 1), out buriedbyte);
                // Digit 2 is 0b10, so the shifted bit is 1. Digit 5 is 0b101, so the bit is 0 and
                // the model is not buried.
                bool isBuried = ((buriedbyte & 0x02) >> 1) == 1;
                if (isBuried)
                {
                    buried = ".B";
                }
            }

            // ".B" is inserted only for the T8, T16 and LCD variants. H_LCD and any type not
            // listed add nothing, which leaves just "IPM" or "IPS".
            switch (DeviceType)
            {
                case DeviceType.T8K:
                    description += String.Format("T8{0}", buried);
                    break;
                case DeviceType.T8K_EXT:
                    description += String.Format("T8{0}-X",buried);
                    break;
                case DeviceType.T16K:
                    description += String.Format("T16{0}", buried);
                    break;
                case DeviceType.T16K_EXT:
                    description += String.Format("T16{0}-X", buried);
                    break;
                case DeviceType.T_LCD:
                    description += String.Format("T8{0}-D",buried);
                    break;
                case DeviceType.T_LCD_EXT:
                    description += String.Format("T8{0}-DX", buried);
                    break;
                case DeviceType.TH30K:
                    description += "H30";
                    break;
                case DeviceType.TH20K:
                    description += "H20";
                    break;
                case DeviceType.T8K_DRYICE:
                    description += "T8.ICE";
                    break;
                case DeviceType.T8K_BT:
                    description += "T8.BT";
                    break;
                case DeviceType.T8K_PT100:
                    description += "T.PT100";
                    break;
                case DeviceType.H_LCD:
                    break;
            }
            return description;
        }
    }
}
