using System;

namespace Zalvalor
{
    /// <summary>
    /// One alarm threshold of a logger. A null set point means the alarm is disabled.
    /// </summary>
    class Alarm
    {
        private AboveOrBelow _aboveOrBelow;

        public Alarm(AboveOrBelow aboveOrBelow)
        {
            _aboveOrBelow = aboveOrBelow;
        }

        public float? SetPoint { get; set; }

        public Boolean IsEnabled
        {
            get { return SetPoint.HasValue; }
        }

        // High-speed-logging counters, 2 bytes each in the packet.
        public UInt16 MaxConsecutive { get; set; }
        public UInt16 MaxCumulative { get; set; }
    }
}
