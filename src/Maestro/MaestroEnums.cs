/*
 * Small enumerations and parallel name tables for axes, dome azimuth modes, client notifications,
 * polarity, devices and unit formats. The Name arrays are looked up by position, so their order
 * must match what they name.
 */
using ASCOM;
using SocketCom;

namespace Maestro
{
	public enum EnumAxes
	{
		AxisX,    // X Axis (ie primary)
		AxisY     // Y Axis (ie seconday)
	};

	/// <summary>
	/// Dome system device mode enumerations
	/// </summary>
	public enum EnumAzimuthMoveMode
	{
		Fixed,
		Left,
		Right,
		GoTo,
		Homing,
		Parking,
		Gauging,
		Timeout,
		Stall,
		OCP,
		Local
	}

	public enum EnumClientStatusNotifications
    {
      Connect,
      Disconnect,
      SetTimeout,
      Backchannel
    }

    public struct EnumPolarityNames
    {
        public static string[] Name = { "Positive", "Negative" };
    }
    public struct EnumDeviceNames
    {
        /// <summary>
        /// Slot 0 is empty, so the first real device name is at index 1.
        /// </summary>
        public static string[] Name = { "", "Maestro", "Telescope", "Dome", "Rotator", "Focuser", "FilterWheel" };
    }
    public struct EnumUnitFormatNames
    {
        public static string[] Name = { "Imperial", "Metric" };
    }
}
