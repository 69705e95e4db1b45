/*
 * Defines four int codes, numbered 0 to 3 by declaration order.
 */
using System.Windows.Forms;

namespace Zalvalor
{
    enum STREAM_CODES : int
    {
        DEVICE,
        SETTINGS,
        ALARMS,
        ALARMS_TIMES
    }
}
