/*
 * Holds the PMC move-mode codes, hardware-config IDs, position, rate and servo limits, conversion
 * factors into ATCL units, and bit masks for the PMC limit and fault status word.
 */
namespace Maestro
{
    #region PMC related enums
    public enum EnumPMC_MoveMode : int
    {
        Fixed,
        Track,
        Move,
        GoTo,
        Homing
    }
    /// <summary>
    /// The values are not unique: the Pro2 focuser and the Pro2 rotator both use 3, so a config
    /// number on its own cannot tell which device it came from.
    /// </summary>
    public struct EnumPMC_HW_Configs
    {
        public const int HW_FOCUS_PRO2_PMC_0p6 = 3;
        public const int HW_ROTATOR_PRO2_PMC_0p6 = 3;
        public const int HW_ROTATOR_PROU_PMC_1p1 = 4;
        public const int HW_FOCUS_PROU_PMC_1p1 = 5;
    }
    #endregion

    #region PMC related constants
    public struct PMC_Constants
    {
        public const double VS_VOLTAGE_PER_ADC_BIT = 0.00812763;
        public const int MAX_POSITION_FOCUS = 1073741824;
        public const int MIN_POSITION_FOCUS = -1073741824;
        public const int MAX_POSITION_ROTATOR = 268435456;
        public const int MIN_ROTATOR_CPR_SPR = 128;
        public const int MAX_VELOCITY = 250000;
        public const int MIN_VELOCITY = 100;
        /// <summary>
        /// This equals MAX_VELOCITY × VEL_STEPS_PER_SEC_TO_ATCL (250000 × 8388.608 = 2097152000).
        /// Likewise MAX_ACCEL × ACCEL_STEPS_PER_SEC_SQUARED_TO_ATCL (500000 × 0.016384) gives
        /// MAX_ATCL_ACCEL_VAL of 8192. Changing a limit or a factor means updating its paired
        /// value.
        /// </summary>
        public const int MAX_ATCL_VEL_VAL = 2097152000;
        public const int MAX_ACCEL = 500000;
        public const int MIN_ACCEL = 100;
        public const int MAX_ATCL_ACCEL_VAL = 8192;
        public const double VEL_STEPS_PER_SEC_TO_ATCL = 8388.608;
        public const double ACCEL_STEPS_PER_SEC_SQUARED_TO_ATCL = 0.016384;
        public const double LOW_VOLTAGE_THRESHOLD = 10.5;
        public const int MAX_ROTATOR_SERVO_KP = 50000;
        public const int MAX_ROTATOR_SERVO_KI = 50000;
        public const int MAX_ROTATOR_SERVO_KD = 50000;
        public const int MAX_ROTATOR_STALL_LIMIT = 10000;
    }
    /// <summary>
    /// Each mask is a single bit, so masks can be ORed together and tested with a bitwise AND. The
    /// driver bits are declared out of order: 0x0400 and 0x0800 come before 0x0100 and 0x0200.
    /// </summary>
    public struct PMC_LimitMasks
    {
        public const ushort NEGATIVE_LIMIT = 0x0001;
        public const ushort POSITIVE_LIMIT = 0x0002;
        public const ushort AT_HOME = 0x0004;
        public const ushort HOME_SWITCH = 0x0008;
        public const ushort DRIVER_TEMP_WARNING = 0x0400;
        public const ushort DRIVER_UNDER_VOLTAGE = 0x0800;
        public const ushort DRIVER_OVER_CURRENT = 0x0100;
        public const ushort DRIVER_OVER_TEMP = 0x0200;
        public const ushort SERVO_STALL = 0x8000;
    }
    #endregion
}
