/*
 * Marks where an attendance log came from; the USB file parser sets UsbFile, and an unset value
 * reads as Device.
 */
namespace Belsania.Core.Attendance;

public enum LogSource
{
    Device = 0,
    UsbFile = 1,
    Cloud = 2,
}
