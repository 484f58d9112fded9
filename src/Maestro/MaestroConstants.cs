/*
 * Holds the ATCL protocol's reply terminator bytes, timing values and special characters, plus
 * dome motion limits and conversion factors. The AConstants bytes are what SubmitATCL_Command
 * returns and what the CommonMembers wrappers compare that result against.
 */
namespace Maestro
{
	/// <summary>
	/// SubmitATCL_Command accepts only ATCL_END, ATCL_ACK and ATCL_NACK as reply terminators, and
	/// itself returns ATCL_CMND_BAD for an overlong command.
	/// </summary>
	public struct AConstants
	{
		// everything below this line represents an ATCL construct.		
		public const byte ATCL_START = 33;  // MUST be '!'.  ASCOM drivers expect this.
		/// <summary>
		/// An ATCL_END reply carries zero-terminated text; CommandString accepts it, but
		/// SendATCL_Command and the connect step do not.
		/// </summary>
		public const byte ATCL_END = 59;
		/// <summary>
		/// Required from the first command sent on connect and from every SendATCL_Command call.
		/// </summary>
		public const byte ATCL_ACK = 143;
		public const byte ATCL_FAUX_ACK = 6;
		public const byte ATCL_STATUS = 154;
		public const byte ATCL_WARNING = 155;
		public const byte ATCL_ALERT = 156;
		public const byte ATCL_INTERNAL_ERROR = 157;
		public const byte ATCL_SYNTAX_ERROR = 158;
		public const byte ATCL_IDC_ASYNCH = 159;
		public const byte ATCL_VERIFY = 160;
		/// <summary>
		/// Accepted as a terminator but yields an empty reply, which CommonCommandString then
		/// rejects with InvalidValueException.
		/// </summary>
		public const byte ATCL_NACK = 165;
		public const byte ATCL_FAUX_NACK = 0x15;  // ATCL NOT_EXECUTED
		public const byte ATCL_FIRM_BAD = 167;
		/// <summary>
		/// Returned without sending anything when a command is longer than 49 bytes in UTF-8.
		/// </summary>
		public const byte ATCL_CMND_BAD = 168;
		public const byte ATCL_CHANGE_NOTIFY = 170;
		public const byte ATCL_ENTER = 177;
		public const byte ATCL_DOME_PRO_ACK = 208;
		public const byte ATCL_FOCUS_PRO_ACK = 209;
		public const byte ATCL_FILTER_PRO_ACK = 210;
		public const byte ATCL_SWITCH_PRO_ACK = 211;
		public const byte ATCL_ROTATOR_PRO_ACK = 212;
		public const byte ATCL_ERR = 255;

		public const byte NUM_POLLING_NACKS_ALLOWED = 4;
		public const int NUM_COMMANDS_PER_COLLECTION = 4;
		public const int CLIENT_CMND_BUFF_SIZE = 50;
		public const int COM_RECEIVE_BUFF_SIZE = 1024;
		public const int COM_LOOP_PIGGY_BACK_SLEEP = 500;	// queries and commands share the same 'queue'
		public const int COMMAND_SERVICE_WAIT = 100;
		public const long ClockTicksPerMillisecond = 10000;
		/// <summary>
		/// In DateTime ticks, 5000000 / ClockTicksPerMillisecond (10000) = 500 ms.
		/// </summary>
		public const long STATUS_UPDATE_PERIOD = 5000000;	// 500ms timer for update requests, max precision 10ms (C# Ticks = 0.1ms, nserial thread runs every 1ms)
		public const int SERIAL_PORT_TIMEOUT_MILLISECONDS = 500;
		public const int THREAD_JOIN_WAIT_MILLISECONDS = 1000;	// used for any thread join wait call that has a maximum wait allowed

		public const char ATCS_SQUARED = (char)(0x1E);	// ASCII 'record-seperator' character
		public const char UI_SQUARED = (char)(178);		// latin1 UTF 8 
		public const char SAFE_SPACE = (char)(193);     // latin1 'A' acute
	}

	/// <summary>
	/// Motion bounds come in MIN/MAX pairs, with the MAX_ATCL_* values as the caps that apply after
	/// conversion.
	/// </summary>
	public struct DomeConstants
	{
		public const double VS_VOLTAGE_PER_ADC_BIT = 0.00812763;	// 16.68V max volt sensor range / 2048 (12 bit ADC), plus voltage divider, with a 0.6981V adjust

		// INTERNAL VELOCITY AND ACCELERATION CONSTANTS
		// Max velocity = 2097151750 V/F input, which means 256 cpr
		// 2097151750 / 256 = 8192000
		// 8192000 * (.25 [rev per sec]) = 2048000 which is 1000 steps per sec / 4 cpr = 1/4
		// 8192000 * .4 = 3276800 = 1600 steps / sec  / 4 = 400
		public const int MAX_VELOCITY = 250000;			// maximum ATCL velocity command assuming 1000 steps per rev 
		public const int MIN_VELOCITY = 100;			// minimum ATCL velocity command
		/// <summary>
		/// Equals MAX_VELOCITY times VEL_STEPS_PER_SEC_TO_ATCL: 250000 × 8388.608 = 2,097,152,000.
		/// </summary>
		public const int MAX_ATCL_VEL_VAL = 2097152000; // Hard max based on the V/F input sizing
														//      ie. ATCL max velocity command that is within servo tuning bounds
		public const int MAX_ACCEL = 500000;			// maximum ATCL acceleration command assuming 1000 steps per rev
		public const int MIN_ACCEL = 100;				// minimum ATCL acceleration command
		/// <summary>
		/// Equals MAX_ACCEL times ACCEL_STEPS_PER_SEC_SQUARED_TO_ATCL: 500000 × 0.016384 = 8192.
		/// </summary>
		public const int MAX_ATCL_ACCEL_VAL = 8192;		// upper limit of atcl acceleration command after ACCEL_STEPS_PER_SEC_SQUARED conversion to ATCL

		// PERFORMAX = (CountsPerRev * STEPS_PER_SEC) / (COUNTS_PER_MICROSTEP_SETTING * MICROSTEPS_PER_STEP * 3600)
		public const double VEL_STEPS_PER_SEC_TO_ATCL = 8388.608;	// PERFORMAX * 2048
		public const double ACCEL_STEPS_PER_SEC_SQUARED_TO_ATCL = 0.016384;	// what we're capping out at (use different caps for different controllers
																	// if different limits needed)

		// MAX_CPR limited by memory -> ATCL M32/Ha10 max counter limits
		// CPR Calculator
		// A = Maestro Custom Accelerations & Velocities
		// B = CPR / A

		// Check for gear overrun and pad top of Velocity and Accel with five percent on B
		// example:  if you have 1.124 degree overrun for Velocity, then
	    // B * (1 + .01124)

		// this instance -> B * (1.0226)
		// B * (1.0692540316)

		//     1073741824 = MAX_CPR * 1.0692540316 = 1048576.0 MAX CUSTOM VELOCITY (use 1048000)
		//     1073741824 /  500000 = 2147.48 MAX CUSTOM ACCELERATION (use 1610)

		public const int MAX_CPR = 1073741824;	// MAX_CPR limited by memory -> ATCL M32/Ha10 max counter limits

	}
}
