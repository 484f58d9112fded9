/*
 * Defines the socket protocol's status value types, packet type codes and per-device status IDs. A
 * query names a device, a value type and an ID from the matching enum. Each ID enum numbers its
 * entries from 0 and closes with a LastStatusID_ member whose value is the count of real IDs.
 */
namespace SocketCom
{
    public enum StatusType
    {
        ST_int,
        ST_bool,
        ST_string,
        ST_double
    }
    #region Packets related enums
    /// <summary>
    /// Members without an explicit value count up from 0x3D, so CommandPacket is 0x3F and
    /// SSCN_Packet is 0x42. Only NACK_Packet breaks the run, at 0x63.
    /// </summary>
    public enum PacketTypes
    {
        QueryPacket = 0x3D,
        QueryReplyPacket,
        CommandPacket,
        CommandReplyPacket,
        AsyncMessagePacket,
        SSCN_Packet,
        NACK_Packet = 0x63
    };
    #endregion
    #region Status Query related enums
    /// <summary>
    /// LastStatusID_bool is 9 here. That is the number of IDs, so it can size an array or bound a
    /// check that rejects any ID of 9 or above. Adding an ID before it raises the count.
    /// </summary>
    public enum EnumTelescopeStatusID_bool
    {
        Connected = 0,
        FaultActive,
        AtHome,
        HomeDiscovered,
        AtPark,
        ParkMarked,
        RefractionCorrEnabled,
        PointingIntoEast,
        GPS_PositionEnabled,
        LastStatusID_bool
    }
    public enum EnumTelescopeStatusID_double
    {
        RightAscension = 0,
        Declination,
        Azimuth,
        Altitude,
        SiderealTime,
        JulianDate,
        AutoGuiderVel,
        LastStatusID_double
    }
    public enum EnumTelescopeStatusID_int
    {
        SocketServerInterfaceVersion = 0,
        FirmwareVersion,
        MoveMode,
        UsingSiteNumber,
        LastStatusID_int
    }
    public enum EnumTelescopeStatusID_string
    {
        /// <summary>
        /// SiteN_Latitude is 3+N and SiteN_Longitude is 7+N. For example, Site3_Longitude is 10.
        /// </summary>
        AlignmentType = 0,
        MeridianAvoidMethod,
        AlignmentState,
        EpochOfEntry,
        Site1_Latitude,
        Site2_Latitude,
        Site3_Latitude,
        Site4_Latitude,
        Site1_Longitude,
        Site2_Longitude,
        Site3_Longitude,
        Site4_Longitude,
        TrackRate,
        CustomTRateOffsetRA,
        CustomTRateOffsetDec,
        GPS_Latitude,
        GPS_Longitude,
        LastStatusID_string
    }
    public enum EnumDomeStatusID_bool
    {
        Connected = 0,
        AtHome,
        AtPark,
        Slaved,
        LastStatusID_bool
    }
    public enum EnumDomeStatusID_double
    {
        Azimuth = 0,
        LastStatusID_double
    }
    public enum EnumDomeStatusID_int
    {
        SocketServerInterfaceVersion = 0,
        FirmwareVersion,
        AzMoveMode,
        AzimuthCPR,
        AzimuthPosition,
        HW_Config,
        ShutterStatus,
        LastStatusID_int
    }
    public enum EnumRotatorStatusID_bool
    {
        Connected = 0,
        MotorEnabled,
        Polarity,
        LastStatusID_bool
    }
    public enum EnumRotatorStatusID_double
    {
        PositionAngle = 0,
        LastStatusID_double
    }
    public enum EnumRotatorStatusID_int
    {
        /// <summary>
        /// IDs are per device. The rotator has no FirmwareVersion, so its MoveMode is 1 while the
        /// telescope's MoveMode is 2.
        /// </summary>
        SocketServerInterfaceVersion = 0,
        MoveMode,
        StepsPerRev,
        LastStatusID_int
    }
    public enum EnumFocuserStatusID_bool
    {
        Connected = 0,
        MotorEnabled,
        LastStatusID_bool
    }
    public enum EnumFocuserStatusID_double
    {
        Temperature = 0,
        LastStatusID_double
    }
    public enum EnumFocuserStatusID_int
    {
        SocketServerInterfaceVersion = 0,
        MoveMode,
        Position,
        MotorStepRatio,
        LastStatusID_int
    }
    #endregion
}
