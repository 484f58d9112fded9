using System;
using System.Linq;

namespace Maestro
{
    #region AscomDriver enums
    public enum EnumDevices
    {
        None,
        Maestro,
        Telescope,
        Dome,
        Rotator,
        Focuser,
        Filterwheel
    };
    public enum EnumCoordFormats
    {
        Unspecified,
        Latitude,
        Longitude
    };
    public enum EnumUnitsFormats
    {
        /// <summary>
        /// Feet and inches, and MPH
        /// </summary>
        Imperial,
        /// <summary>
        /// Meters and cm, and MPS
        /// </summary>
        Metric
    }
    public enum EnumMessageLevels
    {
        /// <summary>
        /// output all messages logged
        /// </summary>
        Trace,
        /// <summary>
        /// output the same level that is outputted by Maestro itself
        /// </summary>
        Status,
        /// <summary>
        /// output all messages of only Warning or above
        /// </summary>
        Warning,
        /// <summary>
        /// output all messages of only Alert or above
        /// </summary>
        Alert,
        /// <summary>
        /// output all messages that are InternalErrors
        /// </summary>
        InternalError
    }
    public enum EnumMoveModes
    {
        Track,  //not currently a ASCOM defined mode
        Decel,  //not currently a ASCOM defined mode
        Slew,
        View,
        ViewAG, //not currently a ASCOM defined mode
        GoTo,
        Homing,
        Anchor, //not currently a ASCOM defined mode
        TMove
    }
    public enum EnumShutterStatus : int
    {
        Opened = 0,
        Closed = 1,
        Opening = 2,
        Closing = 3,
        Error = 4,
        Absent = 5,
        ODirTO_Opening1 = 6,
        ODirTO_Closing1 = 7,
        ODirTO_Opening2 = 8,
        ODirTO_Closing2 = 9,
        CompletionTO_Opening1 = 10,
        CompletionTO_Closing1 = 11,
        CompletionTO_Opening2 = 12,
        CompletionTO_Closing2 = 13,
        LimitFault_Opening1 = 14,
        LimitFault_Closing1 = 15,
        LimitFault_Opening2 = 16,
        LimitFault_Closing2 = 17,
        Disabled = 18,
        Intermediate = 19,
        GoTo = 20,

        /// <summary>
        /// HW version is legacy dome, and shutter sent an
        /// over current protect fault stop while commanded
        /// to move to Open limit.
        /// Note: this state is also used if a dome motor
        /// is installed in legacy dome config instead.
        /// </summary>
        Shutter1_OCP_Open = 21,

        /// <summary>
        /// HW version is legacy dome, and shutter sent an
        /// over current protect fault stop while commanded
        /// to move to closed limit.
        /// Note: this state is also used if a dome motor
        /// is installed in legacy dome config instead.
        /// </summary>
        Shutter1_OCP_Close = 22,

        /// <summary>
        /// HW version is Mk3.5, and dome shutter-2 sent an
        /// over current protect fault stop while commanded
        /// to move toward Open limit (same as Closing dome view).
        /// </summary>
        Shutter2_OCP_Open = 23,

        /// <summary>
        /// HW version is Mk3.5, and dome shutter-2 sent an
        /// over current protect fault stop while commanded
        /// to move toward closed limit (same as Opening dome view).
        /// </summary>
        Shutter2_OCP_Close = 24,

        NotUsedYet1 = 25,
        NotUsedYet2 = 26,
        NotUsedYet3 = 27,
        NotUsedYet4 = 28,

        /// <summary>
        /// HW version is Mk3.5, and dome shutter-1/2 switch is in
        /// the RF position, so ShutterCommand can't be used if
        /// dome or shutter motor is moving, but... the dome could
        /// already be open or closed when this status is send.
        /// </summary>
        ShutterInLocalMode = 29,
    }
    [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "<Pending>")]
    public enum EnumPolarities
    {
        Positive,
        Negative
    }
    [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "<Pending>")]
    public enum EnumDomeAzimuthSlaveStatus
    {
        /// <summary>
        /// Remains disabled due to being stopped by host command, restart, etc.
        /// </summary>
        NotSlaved,
        /// <summary>
        /// Remains disabled due to not being connected to a dome in MyDriverSelect
        /// </summary>
        NoDomeConnect,
        /// <summary>
        /// Remains disabled due to host forcing shortest dome rotation move,
        /// which is against Mode-1 and Mode-2 rules.
        /// </summary>
        BadAzMoveMode,
        /// <summary>
        /// Remains disabled due to no TCS Flavor mode being chosen in the 
        /// MyDriverSelect config, or due to Hybrid Mode not being used and
        /// PrimaryTCS is not Ethernet.
        /// </summary>
        NoTelescopeChosen,
        /// <summary>
        /// Remains disabled due to the TCS DriverVersion is unknown for the 
        /// chosen "flavor" of TCS (Flavor is set by user in MyDriverSelect config).
        /// </summary>
        TelescopeDriverError,
        /// <summary>
        /// Remains disabled due to not being connected to the TCS driver.
        /// </summary>
        NoTelescopeConnect,
        /// <summary>
        /// Remains disabled due to not having mount alignment done.
        /// </summary>
        NoTelescopeAlign,
        /// <summary>
        /// Remains disabled due to wrong byte data being read for RA/DEC,
        /// which would cause a bad AZ calculation.
        /// </summary>
        BadTelescopeValue,
        /// <summary>
        /// Remains disabled due to press of Cancel button or CTRL+X keyboard
        /// command by user. User Hand Controller button.
        /// </summary>
        CanceledByButton,
        /// <summary>
        /// Remains disabled due to dome motion because the user just drove the
        /// current azimuth away from the position that the azimuth started out at
        /// when the SetAzSlaveEnable() API was called (starting to slave).
        /// This is an entirely safety related cancel due to not getting and obeying
        /// the host's "StopAz()" ASCOM command. It should take no effort by the user
        /// to see that the Htx button was pressed.
        /// </summary>
        CanceledByMotion,
        /// <summary>
        /// Enabled.  Driver should be in an enabled state, and consider dome is being
        /// slewed in AZ to follow TCS's physical position (whether parked, slewing,
        /// settled, stopped, etc).
        /// </summary>
        Slaved
    }
    [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "<Pending>")]
    public enum EnumDomeHW_Configs
    {
        ClassicDome = 13,
        ClamshellDome = 14,
        RollOffRoof = 15,
        Unknown = 16
    }
    public enum EnumDomeOpticalOffsetSide
    {
        FromASCOM,
        WestSideOfPier,
        EastSideOfPier
    };
    public enum EnumDerotationSource
    {
        FromPrimeTCS_ViaTCS,
        FromPrimeTCS_ViaMaestro,
        FromASCOM_Telescope
    };
    public enum EnumStatusTypes
    {
        Integer,
        Boolean,
        String
    };
    #endregion

    #region AscomDriver constants
    public struct LegacyFirmwareVersions
    {
        public const int ATCS_NonLegacyMin = 400000;
        public const int DomeProNonLegacyMin = 31;
        public const int FocusProNonLegacyMin = 999;
        public const int RotatorProNonLegacyMin = 999;
    }
    public struct ShutterLimitMasks
    {
        public const ushort SL_SHUTTER1_OPENED = 0x0001;
        public const ushort SL_SHUTTER1_CLOSED = 0x0002;
        public const ushort SL_SHUTTER2_OPENED = 0x0004;
        public const ushort SL_SHUTTER2_CLOSED = 0x0008;
        public const ushort SL_SHUTTER1_LIMIT_FAULT_OPEN = 0x0010;
        public const ushort SL_SHUTTER1_LIMIT_FAULT_CLOSE = 0x0020;
        public const ushort SL_SHUTTER2_LIMIT_FAULT_OPEN = 0x0040;
        public const ushort SL_SHUTTER2_LIMIT_FAULT_CLOSE = 0x0080;
        public const ushort SL_AT_HOME = 0x0100;
        public const ushort SL_HOME_SWITCH = 0x0200;
        public const ushort SL_AT_PARK = 0x0400;
    }
    public struct TelescopeConstants
    {
        public const double MAX_CUSTOM_RATE_ARCSEC_PER_HOUR = 2.592e+07;
    }
    #endregion
}
