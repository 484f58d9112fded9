/*
 * Implements an ASCOM ITelescopeV3 driver that COM clients create and that the registration
 * functions enter in the ASCOM profile store. Calls become status reads through the socket client
 * and short text commands sent through CommonMembers, which also reports and changes the
 * connection state. Setters and motion methods first check connection, alignment, fault and park
 * state, then send their commands and pause for one of two adjustable latencies so the
 * controller's reported status can catch up. Synchronous slews and homing poll the move mode in
 * 250 ms steps. Asynchronous slews, parking, pulse guiding and syncs instead set tick deadlines
 * that make Slewing, IsPulseGuiding and the position getters report the expected state until then.
 * Private helpers convert decimal degrees and hours to and from the colon-separated text the
 * controller uses.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using ASCOM;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using Maestro;
using Maestro.ASCOM_CommonMembers;

namespace ASCOM.MaestroTelescope
{
    //
    // Your driver's DeviceID is ASCOM.MaestroTelescope.Telescope
    //
    // The Guid attribute sets the CLSID for ASCOM.MaestroTelescope.Telescope
    // The ClassInterface/None attribute prevents an empty interface called
    // _MaestroTelescope from being created and used as the [default] interface
    //

    /// <summary>
    /// ASCOM Telescope Driver for MaestroTelescope.
    /// </summary>
    [Guid("03faff4f-57f0-488b-b05a-94d2288b6ab1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Telescope : ITelescopeV3
    {
        /// <summary>
        /// Key under which RegUnregASCOM adds or removes the driver in the ASCOM profile store. It
        /// equals the namespace-qualified class name, which .NET uses as the default COM ProgID for
        /// this class, so clients that create the driver by this ID reach this class.
        /// </summary>
        private static string driverID = "ASCOM.MaestroTelescope.Telescope";
        private static string driverName = "MaestroTelescope";
        /// <summary>
        /// Returned by Description, built into DriverInfo and stored as the description of the
        /// profile entry when the driver is registered.
        /// </summary>
        private static string driverDescription = "Astrometric telescope control via Maestro";

        /// <summary>
        /// Reported through InterfaceVersion after narrowing to short; the value 3 matches the
        /// ITelescopeV3 interface this class implements.
        /// </summary>
        private static int interfaceVersion = 3;
        /// <summary>
        /// Message for the NotConnectedException raised at the top of the members that need a live
        /// link whenever CommonMembers.IsConnected is false.
        /// </summary>
        private static string notConnectedString = "Not connected to Maestro or Maestro is not connected to the telescope controller.";

        /// <summary>
        /// Target coordinates written by the TargetDeclination and TargetRightAscension setters and
        /// by the coordinate slews and syncs, and reused by SlewToTarget and SyncToTarget. The
        /// paired flags separate "never set" from a genuine 0.0, so reading a target before its
        /// first set raises ValueNotSetException and the target methods raise
        /// InvalidOperationException.
        /// </summary>
        private double targetDeclination;
        private bool targetDeclinationSet;
        private double targetRightAscension;
        private bool targetRightAscensionSet;
        /// <summary>
        /// Seconds added after each synchronous slew or homing run, through slewSettleWait, and to
        /// the length of the Slewing latch. It starts at 0, is limited to 0–10 by its setter and
        /// lives only in this instance.
        /// </summary>
        private short slewSettleTime;

        /// <summary>
        /// Used solely by the UTCDate getter to turn the controller's Julian date into a DateTime.
        /// </summary>
        private ASCOM.Utilities.Util util;
        /// <summary>
        /// "Major.Minor" of the executing assembly, formatted once in the constructor and returned
        /// by DriverVersion and shown in the setup dialog.
        /// </summary>
        private string driverVersion;

        /// <summary>
        /// The same instance is handed to CommonMembers.InitCommon in the constructor; this class
        /// itself uses it solely for QueryStatus_* reads, while commands go out through
        /// CommonMembers.SendATCL_Command.
        /// </summary>
        private SocketCom.SocketClient socketClient;
        /// <summary>
        /// Read when the Connected setter leaves the driver connected. CanPulseGuide compares it
        /// with 400102, and it stays 0 until the first successful connect, so a firmware change is
        /// seen only after reconnecting.
        /// </summary>
        private int firmwareVersion;

        //variables used to ensure the driver only consumes the same resources the hand controller would
        //this spin wait is used during partial controller consuming operations, The while loops poll every 
        //250ms as does the actual ATCS hand controller
        private const int syncMethodSpinWait = 250;
        /// <summary>
        /// Converts millisecond delays into DateTime.Now.Ticks units; the slewing, pulse-guide and
        /// sync deadlines below are all compared against DateTime.Now.Ticks.
        /// </summary>
        private const long clockTicksPerMillisecond = AConstants.ClockTicksPerMillisecond;
        //Variables for latching entries
        private long slewingLatchTimeout = 0L;
        /// <summary>
        /// Whether the previous Slewing read saw the GoTo move mode. A change from true to false is
        /// what arms the settle latch, and the flag is cleared on disconnect or a failed query so a
        /// later read cannot act on a stale transition.
        /// </summary>
        private bool slewingFromHW_Was = false;

        /// <summary>
        /// Tick deadline set by PulseGuide; while it lies in the future IsPulseGuiding reports true
        /// without asking the controller.
        /// </summary>
        private long isPulseGuidingLatchTimeout = 0L;

        /// <summary>
        /// Coordinates last passed to SyncToCoordinates or SyncToTarget, returned by the
        /// RightAscension and Declination getters while syncLatchTimeout lies in the future.
        /// </summary>
        private double rightAscensionSync = 0.0;
        private double declinationSync = 0.0;

        /// <summary>
        /// Coordinates last passed to SyncToAltAz, returned by the Azimuth and Altitude getters
        /// while syncLatchTimeout lies in the future.
        /// </summary>
        private double azimuthSync = 0.0;
        private double altitudeSync = 0.0;

        /// <summary>
        /// One deadline shared by all four stored sync values: a sync of either kind arms it for
        /// dynamicStatusLatency ms, and until then all four position getters return their stored
        /// values, which stay 0.0 for a pair that has not yet been synced.
        /// </summary>
        private long syncLatchTimeout = 0L;

        /// <summary>
        /// Lowest SocketServerInterfaceVersion the Connected setter accepts; a lower reported value
        /// disconnects at once and raises DriverException.
        /// </summary>
        private int minSocketServerInterfaceVersion = 1000000;

        //Used to sleep between commands
        private int dynamicStatusLatency = 2000;
        /// <summary>
        /// Pause in ms after setting-type commands such as rates, refraction, site, park mark and
        /// tracking; dynamicStatusLatency above is the pause after motion commands and the length
        /// of every latch. CommandString's BSsl and BSdl change them at run time, within 100–1999
        /// and 1000–4999 ms.
        /// </summary>
        private int staticStatusLatency = 250;

        ///
        /// <summary>
        /// Initializes a new instance of the <see cref="Telescope"/> class.
        /// Must be public for COM registration.
        /// </summary>
        public Telescope()
        {
            // Runs before socketClient and util exist, so the profile code must not depend on
            // either.
            ReadProfile(); // Read device configuration from the ASCOM Profile store

            Version vers = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            driverVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", vers.Major, vers.Minor);


            socketClient = new SocketCom.SocketClient();
            util = new ASCOM.Utilities.Util();

            // Passes the socket client just created to CommonMembers for the Telescope device
            // type, so this must come after socketClient is assigned.
            CommonMembers.InitCommon(socketClient, EnumDevices.Telescope);
            
        }

        ///
        /// <summary>
        /// Dispose the late-bound interface, if needed. Will release it via COM
        /// if it is a COM object, else if native .NET will just dereference it
        /// for GC.
        /// </summary>
        public void Dispose()
        {
            //just in case
            if (CommonMembers.IsConnected)
            {
                // Going through the property setter keeps disconnection in the one code path that
                // talks to CommonMembers.
                Connected = false;
            }
        }

        #region ITelescope Implementation

        /// <summary>
        /// Connection state is held by CommonMembers rather than in this class; on a successful
        /// connect the setter also checks the server interface version and caches the firmware
        /// number.
        /// </summary>
        public bool Connected
        {
            get
            {
                return (CommonMembers.IsConnected);
            }
            set
            {
                // CommonMembers does the connect or disconnect; the block below runs only when the
                // driver ends up connected, so a request for false does nothing further here.
                CommonMembers.CommonConnectedSet(value);

                // here is where the device may need to perform extra processing
                // when being connected or disconnected
                if (CommonMembers.IsConnected)
                {
                    //Verify that the this suite of code will work with the installed Maestro Version
                    if (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.SocketServerInterfaceVersion) < minSocketServerInterfaceVersion)
                    {
                        // The nested set with false disconnects through CommonMembers; IsConnected
                        // is then false, so the nested call skips this block, and the throw below
                        // then reports why the connection was refused.
                        Connected = false;
                        throw new ASCOM.DriverException("SocketServerInterfaceVersion is less than minSocketServerInterfaceVersion");
                    }

                    // Cached here because CanPulseGuide reads this field instead of querying the
                    // controller on each call.
                    firmwareVersion = socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.FirmwareVersion);
                }
            }
        }

        public void SetupDialog()
        {
            // The form is given the driver version for display; profile values are written only
            // when the dialog closes with OK, and the form is disposed either way by the using
            // block.
            using (SetupDialogForm F = new SetupDialogForm(DriverVersion))
            {
                var result = F.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    WriteProfile(); // Persist device configuration values to the ASCOM Profile store
                }
            }
        }

        /// <summary>
        /// No custom actions exist, which matches the empty list returned by SupportedActions.
        /// </summary>
        public string Action(string actionName, string actionParameters)
        {
            throw new ASCOM.MethodNotImplementedException("Action()");
        }

        public void CommandBlind(string command, bool raw)
        {
            throw new ASCOM.MethodNotImplementedException("CommandBlind()");
        }

        public bool CommandBool(string command, bool raw)
        {
            throw new ASCOM.MethodNotImplementedException("CommandBool()");
        }

        /// <summary>
        /// Answers four 'B'-prefixed latency commands locally and passes every other command string
        /// unchanged to CommonMembers.CommonCommandString; the raw flag is not used.
        /// </summary>
        public string CommandString(string command, bool raw)
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            //
            // the hacks
            //
            switch (command[0])
            {
                case 'B':
                    // The first four characters pick the command and the rest of the string is its
                    // numeric argument; any other 'B' command breaks out and falls through to
                    // CommonCommandString.
                    switch (command.Substring(0, 4))
                    {
                        case "BGdl":    //get dynamic status latency
                            // Returned as a plain integer string, e.g. "2000" for the default.
                            return dynamicStatusLatency.ToString();
                        case "BSdl":    //set dynamic status latency
                            // Example: "BSdl3000" sets the dynamic latency to 3000 ms. A value
                            // outside 1000–4999, or text that is not an integer, is ignored
                            // without error, and an empty string is returned in every case.
                            if (int.TryParse(command.Substring(4), out int tempDLatency))
                                if ((tempDLatency >= 1000) && (tempDLatency < 5000))
                                    dynamicStatusLatency = tempDLatency;
                            return string.Empty;
                        case "BGsl":    //get static status latency
                            return staticStatusLatency.ToString();
                        case "BSsl":    //set static status latency
                            // Example: "BSsl500" sets the static latency to 500 ms; values outside
                            // 100–1999 or non-numeric text leave it unchanged and still return an
                            // empty string.
                            if (int.TryParse(command.Substring(4), out int tempSLatency))
                                if ((tempSLatency >= 100) && (tempSLatency < 2000))
                                    staticStatusLatency = tempSLatency;
                            return string.Empty;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }

            //the rest...
            return CommonMembers.CommonCommandString(command);
        }

        public string Description
        {
            get
            {
                return driverDescription;
            }
        }

        public string DriverInfo
        {
            get
            {
                return "ASCOM driver: " + driverDescription + " - v." + DriverVersion + ". Copyright Northwind Optics, Inc.";
            }
        }

        public string DriverVersion
        {
            get
            {
                return driverVersion;
            }
        }

        public short InterfaceVersion
        {
            // set by the driver wizard
            get
            {
                // Convert.ToInt16 narrows the stored int to the short the interface requires.
                return Convert.ToInt16(interfaceVersion);
            }
        }

        public string Name
        {
            get
            {
                return driverName;
            }
        }

        public ArrayList SupportedActions
        {
            get
            {
                // A new empty list on each read, so a caller that modifies it affects nothing
                // else.
                return new ArrayList();
            }
        }

        /// <summary>
        /// The mount type comes from two text status fields: an AlignmentType containing "AltAz"
        /// wins; otherwise a MeridianAvoidMethod containing "GEM" means German polar, and any other
        /// text is treated as polar. The second query is made only when the first does not match.
        /// </summary>
        public AlignmentModes AlignmentMode
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    string primType_string = socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.AlignmentType);

                    if (primType_string.Contains("AltAz"))  //"AltAzDisc"
                        return AlignmentModes.algAltAz;
                    else if (socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.MeridianAvoidMethod).Contains("GEM"))    //"GEM Meridian Reversal"
                        return AlignmentModes.algGermanPolar;
                    else
                        return AlignmentModes.algPolar;                                     //"Polar" or "PolarDisc"
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "AlignmentMode");
                }
                // Reached only if SocketsExceptionHandler returns instead of throwing; the
                // fallback then reports AltAz.
                return AlignmentModes.algAltAz;
            }
        }

        /// <summary>
        /// While the sync latch is live, the altitude last passed to SyncToAltAz is returned
        /// because the controller can still report the pre-sync position for up to
        /// dynamicStatusLatency ms; after that the live value is read.
        /// </summary>
        public double Altitude
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    //Used to hide slow response of ATCS when reporting on the SyncToCoordinates calls
                    if (syncLatchTimeout > System.DateTime.Now.Ticks)
                        return altitudeSync;
                    else
                        return socketClient.QueryStatus_double(SocketCom.EnumTelescopeStatusID_double.Altitude);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "Altitude");
                }
                return 0.0;
            }
        }

        public double ApertureArea
        {
            get
            {
                throw new ASCOM.PropertyNotImplementedException("ApertureArea", false);
            }
        }

        public double ApertureDiameter
        {
            get
            {
                throw new ASCOM.PropertyNotImplementedException("ApertureDiameter", false);
            }
        }

        /// <summary>
        /// Read straight from the controller's AtHome flag; FindHome checks this same flag after
        /// homing stops to decide whether to confirm the home position.
        /// </summary>
        public bool AtHome
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    return socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.AtHome);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "AtHome");
                }
                return false;
            }
        }

        /// <summary>
        /// Used as a guard by Tracking's setter, AbortSlew, FindHome, PulseGuide, the slews and the
        /// syncs, so each of those costs one extra status query.
        /// </summary>
        public bool AtPark
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    return socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.AtPark);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "AtPark");
                }
                return false;
            }
        }

        /// <summary>
        /// Same sync-latch rule as Altitude, returning azimuthSync until syncLatchTimeout passes.
        /// </summary>
        public double Azimuth
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    //Used to hide slow response of ATCS when reporting on the SyncToCoordinates calls
                    if (syncLatchTimeout > System.DateTime.Now.Ticks)
                        return azimuthSync;
                    else
                        return socketClient.QueryStatus_double(SocketCom.EnumTelescopeStatusID_double.Azimuth);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "Azimuth");
                }
                return 0.0;
            }
        }

        /// <summary>
        /// True only once the controller reports the home position as discovered; FindHome refuses
        /// to run until then.
        /// </summary>
        public bool CanFindHome
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    return socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.HomeDiscovered);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "CanFindHome");
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the controller's ParkMarked flag; CanUnpark reads the same flag, so parking and
        /// unparking become available together.
        /// </summary>
        public bool CanPark
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    return socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.ParkMarked);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "CanPark");
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the firmware number cached when connecting rather than a fresh query;
        /// IsPulseGuiding and PulseGuide both gate on this result.
        /// </summary>
        public bool CanPulseGuide
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                if (firmwareVersion >= 400102)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// This capability getter and the ones that follow return fixed answers, but each still
        /// requires a connection before answering.
        /// </summary>
        public bool CanSetDeclinationRate
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanSetGuideRates
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanSetPark
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        /// <summary>
        /// False, matching the SideOfPier setter, which raises PropertyNotImplementedException.
        /// </summary>
        public bool CanSetPierSide
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return false;
            }
        }

        public bool CanSetRightAscensionRate
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanSetTracking
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanSlew
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanSlewAltAz
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanSlewAltAzAsync
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanSlewAsync
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanSync
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanSyncAltAz
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return true;
            }
        }

        public bool CanUnpark
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    return socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.ParkMarked);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "CanUnpark");
                }
                return false;
            }
        }

        /// <summary>
        /// Same sync-latch rule as RightAscension, returning declinationSync until syncLatchTimeout
        /// passes.
        /// </summary>
        public double Declination
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    //Used to hide slow response of ATCS when reporting on the SyncToCoordinates calls
                    if (syncLatchTimeout > System.DateTime.Now.Ticks)
                        return declinationSync;
                    else
                        return socketClient.QueryStatus_double(SocketCom.EnumTelescopeStatusID_double.Declination);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "Declination");
                }
                return 0.0;
            }
        }

        /// <summary>
        /// The controller reports the Dec offset as text in arcseconds per second. The getter
        /// parses it with en-US rules so '.' is the decimal mark in any locale and divides by 3600,
        /// e.g. "36.00" reads as 0.01 degrees per second.
        /// </summary>
        public double DeclinationRate
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    //Return ASCOM degrees per sceond                
                    return (double.Parse(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.CustomTRateOffsetDec),
                        NumberStyles.Any, CultureInfo.GetCultureInfo("en-US")) / 3600.0);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "DeclinationRate/get");
                }
                return 0.0;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                //This function will still work while tracking
                if (!alignmentComplete())
                    throw new DriverException("Cannot set DeclinationRate until alignment is complete");

                // Example: 0.001 deg/s becomes 3.6 arcsec/s and is sent as "RSod3.60". The limit
                // of 3600 × 7200 = 25,920,000 arcsec/s is checked on the converted value and is
                // raised before the try, so it reaches the caller directly.
                value *= 3600.0;    //Store ATCS arcseconds per second

                //Check the range limits of the ATCL        
                if (Math.Abs(value) > (3600.0 * 7200.0))
                    throw new ASCOM.InvalidValueException("DeclinationRate must not exceed +/-7200 arcseconds per second");

                try
                {
                    CommonMembers.SendATCL_Command("RSod" + value.ToString("F2", CultureInfo.GetCultureInfo("en-US")));

                    // RightAscensionRate is re-read from the controller so the reconcile step sees
                    // both axes; if both are zero a Custom track rate goes back to Sidereal,
                    // otherwise Custom is switched on.
                    customTrackRateReconcile(RightAscensionRate, value);

                    //The ATCL rate commands respond slowly to comply with Meade's requirements
                    Thread.Sleep(staticStatusLatency);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "DeclinationRate/set");
                }
            }
        }

        public bool DoesRefraction
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);
                
                try
                {
                    return socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.RefractionCorrEnabled);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "DoesRefraction/get");
                }
                return false;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    // A command goes out only when the requested state differs from the
                    // controller's current one. The non-short-circuit & evaluates DoesRefraction
                    // in both tests, so up to two status reads happen, and the pause below runs
                    // even when nothing was sent.
                    if (value == true & !DoesRefraction)
                    {
                        CommonMembers.SendATCL_Command("PSreYes");
                    }
                    else if (value == false & DoesRefraction)
                    {
                        CommonMembers.SendATCL_Command("PSreNo");
                    }

                    //The ATCL rate commands respond slowly to comply with Meade's requirements
                    Thread.Sleep(staticStatusLatency);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "DoesRefraction/set");
                }
            }
        }

        /// <summary>
        /// Reported as local topocentric regardless of controller state; no query is made.
        /// </summary>
        public EquatorialCoordinateType EquatorialSystem
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return EquatorialCoordinateType.equLocalTopocentric;
            }
        }

        public double FocalLength
        {
            get
            {
                throw new ASCOM.PropertyNotImplementedException("FocalLength", false);
            }
        }

        /// <summary>
        /// Both guide-rate properties read and write the single AutoGuiderVel setting, so setting
        /// one changes what the other reports.
        /// </summary>
        public double GuideRateDeclination
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    return socketClient.QueryStatus_double(SocketCom.EnumTelescopeStatusID_double.AutoGuiderVel);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "GuideRateDeclination/get");
                }
                return 0.0;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                // The range check sits before the try, so its InvalidValueException reaches the
                // caller directly rather than passing through SocketsExceptionHandler.
                if ((value < (1.0 / 36000.0)) || (value > 2.0))    //1.0 / 36000.0 = 0.1 arcsec/sec which is the lower limit of the ATCS
                    throw new InvalidValueException("GuideRateDeclination is outside of the range 0.1asec/sec to 2.0deg/sec");

                try
                {
                    // setAutoGuiderVel converts to arcseconds, e.g. 0.002 deg/s is sent as
                    // "KSvg7.20asec/sec".
                    setAutoGuiderVel(value);

                    //The ATCL rate commands respond slowly to comply with Meade's requirements
                    Thread.Sleep(staticStatusLatency);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "GuideRateDeclination/set");
                }
            }
        }

        /// <summary>
        /// Shares AutoGuiderVel, range and conversion with GuideRateDeclination.
        /// </summary>
        public double GuideRateRightAscension
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    return socketClient.QueryStatus_double(SocketCom.EnumTelescopeStatusID_double.AutoGuiderVel);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "GuideRateRightAscension/get");
                }
                return 0.0;
            }
            set
            {

                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                if ((value < (1.0 / 36000.0)) || (value > 2.0))    //1.0 / 36000.0 = 0.1 arcsec/sec which is the lower limit of the ATCS
                    throw new InvalidValueException("GuideRateRightAscension is outside of the range 0.1asec/sec to 2.0deg/sec");

                try
                {
                    setAutoGuiderVel(value);

                    //The ATCL rate commands respond slowly to comply with Meade's requirements
                    Thread.Sleep(staticStatusLatency);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "GuideRateRightAscension/set");
                }
            }
        }

        /// <summary>
        /// Reports true while the PulseGuide latch is live, otherwise true only if the controller's
        /// move mode is ViewAG; if the query fails and the handler returns, the result is also
        /// true.
        /// </summary>
        public bool IsPulseGuiding
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                if (!CanPulseGuide)
                    throw new PropertyNotImplementedException("Cannot PulseGuide if the ATCS firmware version is < 4.00.102");

                //Used to hide slow response of ATCS when reporting on the PulseGuide call
                if (isPulseGuidingLatchTimeout > System.DateTime.Now.Ticks)
                    return true;

                try
                {
                    return socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.MoveMode) == (int)EnumMoveModes.ViewAG;
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "IsPulseGuiding");
                }
                return true; //this is a safety interlock as we may allow PulseGuide commands to stack up on the ATCS
            }
        }

        public double RightAscension
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    //Used to hide slow response of ATCS when reporting on the SyncToCoordinates calls
                    if (syncLatchTimeout > System.DateTime.Now.Ticks)
                        return rightAscensionSync;
                    else
                        return socketClient.QueryStatus_double(SocketCom.EnumTelescopeStatusID_double.RightAscension);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "RightAscension");
                }
                return 0.0;
            }
        }

        /// <summary>
        /// The RA offset text is read in arcseconds per second, divided by 15 and by 3600, then
        /// multiplied by the fixed factor, e.g. "15.00" gives 1/3600 × 0.9972695677 ≈ 0.000277.
        /// </summary>
        public double RightAscensionRate
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    //Return ASCOM time seconds per second
                    return ((double.Parse(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.CustomTRateOffsetRA),
                        NumberStyles.Any, CultureInfo.GetCultureInfo("en-US")) / 15.0) / 3600.0 * 0.9972695677);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "RightAscensionRate/get");
                }
                return 0.0;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                //This function will still work while tracking
                if (!alignmentComplete())
                    throw new DriverException("Cannot set RightAscensionRate until alignment is complete");

                // Example: 0.01 × 15.041068619585433 ≈ 0.15041, then × 3600 below ≈ 541.48
                // arcsec/s, sent as "RSor541.48".
                value *= 15.041068619585433;    //This math is designed to keep the driver from pcompying users
                //who only use ASCOM driver APIs.  This corrects for the difference between the:
                //
                //(TrackRate/(360*60*60)) * (23.934469444/24) at the equator 
                //and
                //(0.9972695677*(TrackRate/(360*60*60))) - on the RA axis

                value *= 3600.0;    //Store ATCS arcseconds per second

                //Check the range limits of the ATCL        
                if (Math.Abs(value) > (3600.0 * 7200.0))
                    throw new ASCOM.InvalidValueException("RightAscensionRate must not exceed +/-478.68 seconds per sidereal second");

                try
                {
                    CommonMembers.SendATCL_Command("RSor" + value.ToString("F2", CultureInfo.GetCultureInfo("en-US")));

                    // The converted value and the freshly read DeclinationRate go to the reconcile
                    // step, which only compares them with zero, so the unit of the first argument
                    // does not change its outcome.
                    customTrackRateReconcile(value, DeclinationRate);

                    //The ATCL rate commands respond slowly to comply with Meade's requirements
                    Thread.Sleep(staticStatusLatency);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "RightAscensionRate/set");
                }
            }
        }

        /// <summary>
        /// Before alignment completes the answer is pierUnknown. Afterwards a true PointingIntoEast
        /// maps to pierWest and false to pierEast.
        /// </summary>
        public PierSide SideOfPier
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    if (alignmentComplete())
                    {
                        if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.PointingIntoEast))
                            return PierSide.pierWest;
                        else
                            return PierSide.pierEast;
                    }
                    else    //Not going to report this until after the alignment, no longer valid info right now
                        return PierSide.pierUnknown;
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "SideOfPier/get");
                }
                return PierSide.pierUnknown;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                throw new ASCOM.PropertyNotImplementedException("SideOfPier/set", true);
            }
        }

        public double SiderealTime
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    return socketClient.QueryStatus_double(SocketCom.EnumTelescopeStatusID_double.SiderealTime);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "SiderealTime");
                }
                return 0.0;
            }
        }

        public double SiteElevation
        {
            get
            {
                throw new ASCOM.PropertyNotImplementedException("SiteElevation/get", false);
            }
            set
            {
                throw new ASCOM.PropertyNotImplementedException("SiteElevation/set", true);
            }
        }

        /// <summary>
        /// GPS position is used when enabled; otherwise the active manual site number 1–4 chooses
        /// which stored latitude string is parsed, and any other site number falls out of the
        /// switch to the 0.0 below.
        /// </summary>
        public double SiteLatitude
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.GPS_PositionEnabled))
                    {
                        // dmshStringToDecimal takes the sign from the trailing hemisphere letter,
                        // e.g. "40:30:00N" gives 40.5 and "40:30:00S" gives -40.5.
                        return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.GPS_Latitude));
                    }
                    else    //Manual position enabled
                    {
                        //which site do we have
                        switch (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.UsingSiteNumber))
                        {
                            case 1:
                                return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.Site1_Latitude));
                            case 2:
                                return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.Site2_Latitude));
                            case 3:
                                return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.Site3_Latitude));
                            case 4:
                                return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.Site4_Latitude));
                            default:
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "SiteLatitude/get");
                }
                return 0.0;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                // The GPS and range checks sit outside the try, so their exceptions, and any
                // failure of the GPS query itself, reach the caller without passing through
                // SocketsExceptionHandler.
                if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.GPS_PositionEnabled))
                    throw new PropertyNotImplementedException("SiteLatitude/set not available when ATCS is using GPS position.", true);

                if ((value > 90.0) || (value < -90.0))
                    throw new InvalidValueException("SiteLatitude is outside of the range -90.0 to +90.0");

                try
                {
                    // Example: -33.8688 is formatted as "33:52:08S"; with site 1 active the
                    // command becomes "SSa133:52:08S".
                    string argVal = dmshDecimalToString(value, 'N', 'S');

                    //which site do we want to set
                    switch (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.UsingSiteNumber))
                    {
                        case 1:
                            CommonMembers.SendATCL_Command("SSa1" + argVal);
                            break;
                        case 2:
                            CommonMembers.SendATCL_Command("SSa2" + argVal);
                            break;
                        case 3:
                            CommonMembers.SendATCL_Command("SSa3" + argVal);
                            break;
                        case 4:
                            CommonMembers.SendATCL_Command("SSa4" + argVal);
                            break;
                        // A site number outside 1–4 sends nothing, but the pause below still runs.
                        default:
                            break;
                    }

                    //The ATCL site commands respond slowly to comply with Meade's requirements
                    Thread.Sleep(staticStatusLatency);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "SiteLatitude/set");
                }
            }
        }

        public double SiteLongitude
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.GPS_PositionEnabled))
                    {
                        // E counts as positive and W as negative, e.g. "75:15:00W" reads as
                        // -75.25.
                        return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.GPS_Longitude));
                    }
                    else    //Manual position enabled
                    {
                        //which site do we have
                        switch (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.UsingSiteNumber))
                        {
                            case 1:
                                return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.Site1_Longitude));
                            case 2:
                                return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.Site2_Longitude));
                            case 3:
                                return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.Site3_Longitude));
                            case 4:
                                return dmshStringToDecimal(socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.Site4_Longitude));
                            default:
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "SiteLongitude/get");
                }
                return 0.0;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.GPS_PositionEnabled))
                    throw new PropertyNotImplementedException("SiteLongitude/set not available when ATCS is using GPS position.", true);

                if ((value > 180.0) || (value < -180.0))
                    throw new InvalidValueException("SiteLongitude is outside of the range -180.0 to +180.0");

                try
                {
                    // Example: -75.25 becomes "75:15:00W"; with site 2 active the command is
                    // "SSo275:15:00W".
                    string argVal = dmshDecimalToString(value, 'E', 'W');

                    //which site do we want to set
                    switch (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.UsingSiteNumber))
                    {
                        case 1:
                            CommonMembers.SendATCL_Command("SSo1" + argVal);
                            break;
                        case 2:
                            CommonMembers.SendATCL_Command("SSo2" + argVal);
                            break;
                        case 3:
                            CommonMembers.SendATCL_Command("SSo3" + argVal);
                            break;
                        case 4:
                            CommonMembers.SendATCL_Command("SSo4" + argVal);
                            break;
                        default:
                            break;
                    }

                    //The ATCL site commands respond slowly to comply with Meade's requirements
                    Thread.Sleep(staticStatusLatency);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "SiteLongitude/set");
                }
            }
        }

        /// <summary>
        /// Combines a hardware read with a latch: true while slewingLatchTimeout lies ahead, true
        /// while the move mode is GoTo, and true on the first read after GoTo ends, which also arms
        /// the latch for SlewSettleTime seconds plus dynamicStatusLatency ms.
        /// </summary>
        public bool Slewing
        {
            get
            {
                // Starts as not slewing; if the query fails and the handler returns, the catch
                // also clears the previous-state flag, so that read returns false.
                bool slewingFromHW = false;

                if (!CommonMembers.IsConnected)
                {
                    slewingFromHW_Was = false;
                    throw new ASCOM.NotConnectedException(notConnectedString);
                }

                //Used to hide slow response of ATCS when reporting slewing status 
                if (slewingLatchTimeout > System.DateTime.Now.Ticks)
                    return true;

                try
                {
                    // Only the GoTo move mode counts as slewing here; Homing and ViewAG do not.
                    slewingFromHW = (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.MoveMode) == (int)EnumMoveModes.GoTo);
                }
                catch (Exception e)
                {
                    slewingFromHW_Was = false;
                    CommonMembers.SocketsExceptionHandler(e, "Slewing");
                }

                if (!slewingFromHW && slewingFromHW_Was)
                {
                    // Example: SlewSettleTime 2 and dynamicStatusLatency 2000 keep Slewing true
                    // for 4000 ms after the controller leaves GoTo.
                    slewingLatchTimeout = System.DateTime.Now.Ticks + (((SlewSettleTime * 1000) + dynamicStatusLatency) * clockTicksPerMillisecond);
                    slewingFromHW_Was = false;
                    return true;
                }
                else
                {
                    slewingFromHW_Was = slewingFromHW;
                    return slewingFromHW;
                }
            }
        }

        public short SlewSettleTime
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return slewSettleTime;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                // Accepts 0 through 10 inclusive; the value is kept only in this instance and read
                // by slewSettleWait and the Slewing latch.
                if ((value < 0) || (value > 10))
                    throw new InvalidValueException("SlewSettleTime must be > 0 and <= 10 seconds");

                slewSettleTime = value;
            }
        }

        public double TargetDeclination
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                if (!targetDeclinationSet)
                    throw new ValueNotSetException("TargetDeclination property is being read before being set for the first time");

                return targetDeclination;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                // Accepted range is -90 inclusive up to but not including +90, the same test the
                // slews and syncs apply to declination.
                if ((value >= 90.0) || (value < -90.0))
                    throw new InvalidValueException("TargetDeclination is outside of the range -90.0 to +90.0");

                targetDeclination = value;
                targetDeclinationSet = true;
            }
        }

        public double TargetRightAscension
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                if (!targetRightAscensionSet)
                    throw new ValueNotSetException("TargetRightAscension property is being read before being set for the first time");

                return targetRightAscension;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                // Accepted range is 0 inclusive up to but not including 24 hours, the same test
                // the slews and syncs apply to right ascension.
                if ((value >= 24.0) || (value < 0.0))
                    throw new InvalidValueException("TargetRightAscension is outside of the range 0.0 to 24.0");

                targetRightAscension = value;
                targetRightAscensionSet = true;
            }
        }

        /// <summary>
        /// Any track rate text containing "Drift" counts as not tracking; every other text, such as
        /// Sidereal, Solar, Lunar or Custom, counts as tracking.
        /// </summary>
        public bool Tracking
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    if (socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.TrackRate).Contains("Drift"))
                        return false;
                    else
                        return true;    //"Sidereal" "Solar" "Lunar" or "Custom"
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "Tracking/get");
                }
                return false;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                // The AltAz alignment check applies only when turning tracking on. The fault check
                // below applies in both directions, and being parked blocks only a change to true.
                if (value)
                {
                    if ((socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.AlignmentType).Contains("AltAz")) && (!alignmentComplete()))
                        throw new DriverException("Cannot set Tracking when mount is AltAZ and alignment is not yet completed");
                }

                if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                    throw new InvalidOperationException("Cannot set Tracking when the mount is in a fault condition");

                if (AtPark && value)
                    throw new ASCOM.ParkedException("Parked set with attempt to set Tracking to true");

                try
                {
                    // When the state already matches, no command is sent and the pause is skipped.
                    if (value == Tracking)
                        return;

                    // Turning on from Drift picks Custom when either offset rate reads non-zero,
                    // otherwise Sidereal; from any other rate the change is to Drift.
                    if (socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.TrackRate) == "Drift")
                    {
                        if (RightAscensionRate != 0.0 || DeclinationRate != 0.0)    //set to Custom) tracking
                            CommonMembers.SendATCL_Command("RStrCustom");
                        else   //Set to sidereal) tracking
                            CommonMembers.SendATCL_Command("RStrSidereal");
                    }
                    else  //turn off Sidereal, etc. tracking
                        CommonMembers.SendATCL_Command("RStrDrift");

                    //The ATCL rate commands respond slowly to comply with Meade's requirements
                    Thread.Sleep(staticStatusLatency);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "Tracking/set");
                }
            }
        }

        /// <summary>
        /// Custom, Drift and any unrecognised text all report driveSidereal.
        /// </summary>
        public DriveRates TrackingRate
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                try
                {
                    switch (socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.TrackRate))
                    {
                        case "Sidereal":
                            return DriveRates.driveSidereal;
                        case "Lunar":
                            return DriveRates.driveLunar;
                        case "Solar":
                            return DriveRates.driveSolar;
                        default:    //Custom or Drift i.e. the RightAscensionRate and DeclinationRate control RA axis
                            return DriveRates.driveSidereal;
                    }
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "TrackingRate/get");
                }
                return DriveRates.driveSidereal;
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                if ((socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.AlignmentType).Contains("AltAz"))
                    && (!alignmentComplete()))
                    throw new DriverException("Cannot set TrackingRate when mount is AltAZ and alignment is not yet completed");

                if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                    throw new InvalidOperationException("Cannot set TrackingRate when the mount is in a fault condition");

                // The command is built before the try, so an unsupported rate such as driveKing
                // raises InvalidValueException without sending anything.
                string argVal = "RStr";

                //Build command based on ICommandBroker spec
                switch (value)
                {
                    case DriveRates.driveSidereal:  //sidereal	                
                        argVal += "Sidereal";
                        break;
                    case DriveRates.driveLunar:  //lunar	                
                        argVal += "Lunar";
                        break;
                    case DriveRates.driveSolar:  //solar		                
                        argVal += "Solar";
                        break;
                    default:    // invalid
                        throw new InvalidValueException("Unsupported TrackingRate was attempted to be set");
                }

                try
                {
                    CommonMembers.SendATCL_Command(argVal);

                    //The ATCL rate commands respond slowly to comply with Meade's requirements
                    Thread.Sleep(staticStatusLatency);
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "TrackingRate/set");
                }
            }
        }

        public ASCOM.DeviceInterface.ITrackingRates TrackingRates
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                return new TrackingRates();
            }
        }

        public DateTime UTCDate
        {
            get
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                // isDateValid separates a successful read of 0.0, which the controller returns
                // before it is initialised, from a failed read whose handler returned.
                double tmpJulianDate = 0.0;
                bool isDateValid = false;
                try
                {
                    tmpJulianDate = socketClient.QueryStatus_double(SocketCom.EnumTelescopeStatusID_double.JulianDate);
                    isDateValid = true;
                }
                catch (Exception e)
                {
                    CommonMembers.SocketsExceptionHandler(e, "UTCDate/get");
                }

                //non intitalized value is 0
                //as this dll will not be directly invoked (invalid datetime) if not connected we good to do UTC dates with a julian date of 0
                //in the past
                if (isDateValid && tmpJulianDate == 0.0)
                    tmpJulianDate = 2440587.5;

                // A failed read passes 0.0 straight to DateJulianToUTC; a successful zero reading
                // uses the fixed substitute date set just above.
                return util.DateJulianToUTC(tmpJulianDate);
            }
            set
            {
                if (!CommonMembers.IsConnected)
                    throw new ASCOM.NotConnectedException(notConnectedString);

                throw new ASCOM.PropertyNotImplementedException("UTCDate/Set operation not supported by this driver");
            }
        }

        public void AbortSlew()
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when AbortSlew() method called");

            // The three stop commands share one try, so a failure on the first skips the other
            // two.
            try
            {
                CommonMembers.SendATCL_Command("XXam");   //ALT stop
                CommonMembers.SendATCL_Command("XXlr");   //AZ stop
                CommonMembers.SendATCL_Command("XXud");   //DOME stop
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "AbortSlew");
            }
        }

        public IAxisRates AxisRates(TelescopeAxes axis)
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            // A new AxisRates is built for the requested axis on each call; CanMoveAxis reports no
            // axis as movable.
            return new AxisRates(axis);
        }

        public bool CanMoveAxis(TelescopeAxes axis)
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            // Each of the three defined axes answers false; any other value raises
            // InvalidValueException.
            switch (axis)
            {
                case TelescopeAxes.axisPrimary:
                    return false;
                case TelescopeAxes.axisSecondary:
                    return false;
                case TelescopeAxes.axisTertiary:
                    return false;
                default:
                    throw new ASCOM.InvalidValueException("Invalid Axis parameter for CanMoveAxis() method");
            }
        }

        public PierSide DestinationSideOfPier(double right_ascension, double declination)
        {
            throw new ASCOM.MethodNotImplementedException("DestinationSideOfPier()");
        }

        public void FindHome()
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            // Guards run in order: home discovered, no fault, not parked; each costs one status
            // query.
            if (!CanFindHome)
                throw new ASCOM.MethodNotImplementedException("Cannot FindHome until the Home position is discovered");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot FindHome when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when FindHome() method called");

            try
            {
                CommonMembers.SendATCL_Command("AHsk");   //Issue Find Home

                //Allow HC print status to settle
                Thread.Sleep(dynamicStatusLatency);

                // The do/while sleeps at least one 250 ms step and then keeps polling while the
                // move mode is Homing. The longer sleep before it gives the controller time to
                // report Homing, otherwise the loop could end before homing starts.
                do
                    Thread.Sleep(syncMethodSpinWait);
                while (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.MoveMode) == (int)EnumMoveModes.Homing);

                // Waits SlewSettleTime seconds plus dynamicStatusLatency ms after motion stops,
                // before checking the result.
                slewSettleWait(dynamicStatusLatency);

                // This throw is inside the try, so it is handed to SocketsExceptionHandler in the
                // same way as a socket failure.
                if (!socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.AtHome))
                    throw new InvalidOperationException("Homing operation completed without ATCS finding the home position");
                else
                {
                    // Confirmation is sent only when the controller reports AtHome; the sleep
                    // after it lets the alignment finish before control returns to the caller.
                    CommonMembers.SendATCL_Command("AFhi");   //Confirm Home Found

                    //Allow the alignment to complete before you return
                    Thread.Sleep(dynamicStatusLatency);
                }
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "FindHome");
            }
        }

        public void MoveAxis(TelescopeAxes axis, double rate)
        {
            throw new ASCOM.MethodNotImplementedException("MoveAxis()");
        }

        public void Park()
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (!CanPark)
                throw new ASCOM.MethodNotImplementedException("Cannot Park the telescope until the Parked position is marked");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot Park when the mount is in a fault condition");

            // Parking an already parked mount returns silently without sending anything.
            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.AtPark))
                return;

            try
            {
                //Depending on the which select hemishpere to go to, could black out
                CommonMembers.SendATCL_Command("GTop");   //Go to park
                // Arms the Slewing latch for dynamicStatusLatency ms so a client that polls
                // Slewing at once sees true before the controller reports GoTo; Park itself
                // returns without waiting.
                slewingLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "Park");
            }
        }

        public void PulseGuide(GuideDirections direction, int duration)
        {
            string argVal = String.Empty;

            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            // Guards run in order: firmware support, no fault, not parked, not slewing, then a
            // duration of 1–5000 ms. The Slewing read can itself arm or honour the settle latch,
            // so pulses are refused during settling too.
            if (!CanPulseGuide)
                throw new ASCOM.MethodNotImplementedException("Cannot PulseGuide if the ATCS firmware version is < 4.00.102");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot PulseGuide when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when PulseGuide() method called");

            if (Slewing)
                throw new InvalidOperationException("Cannot PulseGuide() if presently Slewing");

            if (duration > 5000)
                throw new InvalidValueException("PulseGuide() duration greater than 5 seconds is not allowed");

            if (duration <= 0)
                throw new InvalidValueException("PulseGuide() requires a positive non-zero duration");

            // Example: guideEast with duration 1500 sends "KPxp1500", and guideSouth with 200
            // sends "KPyn200".
            switch (direction)
            {
                case GuideDirections.guideEast:
                    argVal = "KPxp";
                    break;
                case GuideDirections.guideWest:
                    argVal = "KPxn";
                    break;
                case GuideDirections.guideNorth:
                    argVal = "KPyp";
                    break;
                case GuideDirections.guideSouth:
                    argVal = "KPyn";
                    break;
                default:
                    //This should never be reached
                    throw new ASCOM.InvalidValueException("PulseGuide() called with unknown Direction parameter");
            }

            try
            {
                //The ATCL puls guide command respons quickly to comply with Meade's requirements,
                //however the ATCL does not date time stamp the state of the motors, so ... below control needed
                argVal += duration.ToString();
                CommonMembers.SendATCL_Command(argVal);
                // The latch lasts dynamicStatusLatency ms from sending, not the pulse duration, so
                // IsPulseGuiding reports true for that long whatever the pulse length.
                isPulseGuidingLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "PulseGuide");
            }
        }

        public void SetPark()
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            // The park mark is refused until the controller reports a completed alignment.
            if (!alignmentComplete())
                throw new DriverException("Cannot set SetPark until alignment is complete");

            try
            {
                CommonMembers.SendATCL_Command("AMpp");   //Mark Parked Position 

                //The ATCL park positioning commands respond slowly to comply with Meade's requirements
                Thread.Sleep(staticStatusLatency);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SetPark");
            }
        }

        public void SlewToAltAz(double azimuth, double altitude)
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (!alignmentComplete())
                throw new DriverException("Cannot set SlewToAltAz until alignment is complete");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot SlewToAltAz when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when SlewToAltAz() method called");

            // Tracking must be off for an alt/az slew, the reverse of the RA/Dec slews, which
            // require it on.
            if (Tracking)
                throw new InvalidOperationException("SlewToAltAz() when Tracking is True");

            // Altitude runs from -90 up to but not including 90, azimuth from 0 up to but not
            // including 360.
            if ((altitude >= 90.0) || (altitude < -90.0))
                throw new InvalidValueException("Altitude parameter supplied to SlewToAltAz() method is outside of the range -90.0 to +90.0");

            if ((azimuth >= 360.0) || (azimuth < 0.0))
                throw new InvalidValueException("Azimuth parameter supplied to SlewToAltAz() method is outside of the range 0.0 to 360.0");

            try
            {
                // The call blocks until motion and settling end: a sleep of dynamicStatusLatency
                // ms, polling every 250 ms while the move mode is GoTo, then SlewSettleTime
                // seconds plus dynamicStatusLatency ms. Example: with settle time 2 the shortest
                // return is about 2000 + 250 + 4000 = 6250 ms.
                goToAltAz(azimuth, altitude);

                Thread.Sleep(dynamicStatusLatency);

                do
                    Thread.Sleep(syncMethodSpinWait);
                while (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.MoveMode) == (int)EnumMoveModes.GoTo);

                slewSettleWait(dynamicStatusLatency);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SlewToAltAz");
            }
        }

        public void SlewToAltAzAsync(double azimuth, double altitude)
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (!alignmentComplete())
                throw new DriverException("Cannot set SlewToAltAzAsync until alignment is complete");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot SlewToAltAzAsync when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when SlewToAltAzAsync() method called");

            if (Tracking)
                throw new InvalidOperationException("SlewToAltAzAsync() when Tracking is True");

            if ((altitude >= 90.0) || (altitude < -90.0))
                throw new InvalidValueException("Altitude parameter supplied to SlewToAltAzAsync() method is outside of the range -90.0 to +90.0");

            if ((azimuth >= 360.0) || (azimuth < 0.0))
                throw new InvalidValueException("Azimuth parameter supplied to SlewToAltAzAsync() method is outside of the range 0.0 to 360.0");

            try
            {
                // Same guards as SlewToAltAz but returns after sending; the latch covers the gap
                // until the controller reports GoTo, after which Slewing follows the hardware.
                goToAltAz(azimuth, altitude);

                slewingLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SlewToAltAzAsync");
            }
        }

        public void SlewToCoordinates(double right_ascension, double declination)
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (!alignmentComplete())
                throw new DriverException("Cannot set SlewToCoordinates until alignment is complete");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot SlewToCoordinates when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when SlewToCoordinates() method called");

            // RA/Dec slews need tracking on, so a mount in Drift is refused before anything is
            // sent.
            if (!Tracking)
                throw new InvalidOperationException("SlewToCoordinates() when Tracking is False");

            if ((declination >= 90.0) || (declination < -90.0))
                throw new InvalidValueException("Declination parameter supplied to SlewToCoordinates() method is outside of the range -90.0 to +90.0");

            if ((right_ascension >= 24.0) || (right_ascension < 0.0))
                throw new InvalidValueException("RightAscension parameter supplied to SlewToCoordinates() method is outside of the range 0.0 to 24.0");

            //Store the reference position for the interactive dialog
            TargetDeclination = declination;
            // Stored through the properties, which repeat the connection and range checks; the
            // targets stay set even if the slew then fails, so SlewToTarget and SyncToTarget can
            // reuse them.
            TargetRightAscension = right_ascension;

            try
            {
                // goToRA_Dec sends RA as hours with hundredths of a second and Dec as degrees with
                // tenths of an arcsecond, then the go-to command; the waits below follow the same
                // pattern as SlewToAltAz.
                goToRA_Dec(right_ascension, declination);

                Thread.Sleep(dynamicStatusLatency);

                do
                    Thread.Sleep(syncMethodSpinWait);
                while (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.MoveMode) == (int)EnumMoveModes.GoTo);

                slewSettleWait(dynamicStatusLatency);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SlewToCoordinates");
            }
        }

        public void SlewToCoordinatesAsync(double right_ascension, double declination)
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (!alignmentComplete())
                throw new DriverException("Cannot set SlewToCoordinatesAsync until alignment is complete");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot SlewToCoordinatesAsync when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when SlewToCoordinatesAsync() method called");

            if (!Tracking)
                throw new InvalidOperationException("SlewToCoordinatesAsync() when Tracking is False");

            if ((declination >= 90.0) || (declination < -90.0))
                throw new InvalidValueException("Declination parameter supplied to SlewToCoordinates() method is outside of the range -90.0 to +90.0");

            if ((right_ascension >= 24.0) || (right_ascension < 0.0))
                throw new InvalidValueException("RightAscension parameter supplied to SlewToCoordinates() method is outside of the range 0.0 to 24.0");

            //Store the reference position for the interactive dialog
            TargetDeclination = declination;
            // Targets are stored before the slew, as in SlewToCoordinates, so later target calls
            // reuse them.
            TargetRightAscension = right_ascension;

            try
            {
                goToRA_Dec(right_ascension, declination);

                // Returns at once; the latch keeps Slewing true for dynamicStatusLatency ms until
                // the controller reports GoTo.
                slewingLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SlewToCoordinatesAsync");
            }
        }

        public void SlewToTarget()
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (!alignmentComplete())
                throw new DriverException("Cannot set SlewToTarget until alignment is complete");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot SlewToTarget when the mount is in a fault condition");
            
                if (AtPark)
                throw new ASCOM.ParkedException("Parked set when SlewToTarget() method called");

            if (!Tracking)
                throw new InvalidOperationException("SlewToTarget() when Tracking is False");

            // Both target flags must be set; a target written by either the properties or an
            // earlier slew or sync counts.
            if (!targetRightAscensionSet)
                throw new InvalidOperationException("Calling SlewToTarget() method prior to TargetRightAscension property being set for the first time");

            if (!targetDeclinationSet)
                throw new InvalidOperationException("Calling SlewToTarget() method prior to TargetDeclination property being set for the first time");

            try
            {
                // Same blocking sequence as SlewToCoordinates, using the stored targets instead of
                // arguments.
                goToRA_Dec(TargetRightAscension, TargetDeclination);

                Thread.Sleep(dynamicStatusLatency);

                do
                    Thread.Sleep(syncMethodSpinWait);
                while (socketClient.QueryStatus_int(SocketCom.EnumTelescopeStatusID_int.MoveMode) == (int)EnumMoveModes.GoTo);

                slewSettleWait(dynamicStatusLatency);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SlewToTarget");
            }
        }

        public void SlewToTargetAsync()
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (!alignmentComplete())
                throw new DriverException("Cannot set SlewToTargetAsync until alignment is complete");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot SlewToTargetAsync when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when SlewToTargetAsync() method called");

            if (!Tracking)
                throw new InvalidOperationException("SlewToTargetAsync() when Tracking is False");

            if (!targetRightAscensionSet)
                throw new InvalidOperationException("Calling SlewToTargetAsync() method prior to TargetRightAscension property being set for the first time");

            if (!targetDeclinationSet)
                throw new InvalidOperationException("Calling SlewToTargetAsync() method prior to TargetDeclination property being set for the first time");

            try
            {
                // Sends the stored targets and returns at once, with the Slewing latch covering
                // the start of the move.
                goToRA_Dec(TargetRightAscension, TargetDeclination);

                slewingLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SlewToTargetAsync");
            }
        }

        public void SyncToAltAz(double azimuth, double altitude)
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot SyncToAltAz when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when SyncToAltAz() method called");

            // Tracking must be off for an alt/az sync, while no alignment is required.
            if (Tracking)
                throw new InvalidOperationException("SyncToAltAz() when Tracking is True");

            if ((altitude >= 90.0) || (altitude < -90.0))
                throw new InvalidValueException("Altitude parameter supplied to SyncToAltAz() method is outside of the range -90.0 to +90.0");

            if ((azimuth >= 360.0) || (azimuth < 0.0))
                throw new InvalidValueException("Azimuth parameter supplied to SyncToAltAz() method is outside of the range 0.0 to 360.0");

            try
            {
                // Example: azimuth 123.5 goes out as "CStz123:30:00.0". Before alignment
                // completes, the alignment-confirm command is sent instead of the position
                // confirm, so this sync then serves as an alignment step.
                CommonMembers.SendATCL_Command("CStz" + dmsDecimalToString(azimuth));
                CommonMembers.SendATCL_Command("CStl" + dmsDecimalToString(altitude));

                if (alignmentComplete())
                    CommonMembers.SendATCL_Command("AClz");   //Confirm Position
                else
                    CommonMembers.SendATCL_Command("AFlz");   //Confirm Alignment Position

                // Stored after the commands so the latch makes Azimuth and Altitude return these
                // values for dynamicStatusLatency ms.
                azimuthSync = azimuth;
                altitudeSync = altitude;
                syncLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SyncToAltAz");
            }
        }

        public void SyncToCoordinates(double right_ascension, double declination)
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            // Unlike SyncToAltAz there is no tracking requirement here.
            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot SyncToCoordinates when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when SyncToCoordinates() method called");

            if ((declination >= 90.0) || (declination < -90.0))
                throw new InvalidValueException("Declination parameter supplied to SyncToCoordinates() method is outside of the range -90.0 to +90.0");

            if ((right_ascension >= 24.0) || (right_ascension < 0.0))
                throw new InvalidValueException("RightAscension parameter supplied to SyncToCoordinates() method is outside of the range 0.0 to 24.0");

            //Store the reference position for the interactive dialog
            TargetDeclination = declination;
            TargetRightAscension = right_ascension;

            try
            {
                // Example: RA 5.5 h goes out as "CStr5:30:00.00" and Dec -12.3456 as
                // "CStd-12:20:44.2"; the confirm command depends on alignment as in SyncToAltAz.
                CommonMembers.SendATCL_Command("CStr" + hmsDecimalToString(right_ascension));
                CommonMembers.SendATCL_Command("CStd" + dmsDecimalToString(declination));

                if (alignmentComplete())
                    CommonMembers.SendATCL_Command("ACrn");   //Confirm Position
                else
                    CommonMembers.SendATCL_Command("AFcn");   //Confirm Alignment Position

                rightAscensionSync = right_ascension;
                declinationSync = declination;
                syncLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SyncToCoordinates");
            }
        }

        public void SyncToTarget()
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot SyncToTarget when the mount is in a fault condition");

            if (AtPark)
                throw new ASCOM.ParkedException("Parked set when SyncToTarget() method called");


            if (!targetRightAscensionSet)
                throw new InvalidOperationException("Calling SyncToTarget() method prior to TargetRightAscension property being set for the first time");

            if (!targetDeclinationSet)
                throw new InvalidOperationException("Calling SyncToTarget() method prior to TargetDeclination property being set for the first time");

            try
            {
                // Same commands and latch as SyncToCoordinates, using the stored targets.
                CommonMembers.SendATCL_Command("CStr" + hmsDecimalToString(TargetRightAscension));
                CommonMembers.SendATCL_Command("CStd" + dmsDecimalToString(TargetDeclination));

                if (alignmentComplete())
                    CommonMembers.SendATCL_Command("ACrn");   //Confirm Position
                else
                    CommonMembers.SendATCL_Command("AFcn");   //Confirm Alignment Position

                rightAscensionSync = TargetRightAscension;
                declinationSync = TargetDeclination;
                syncLatchTimeout = System.DateTime.Now.Ticks + (dynamicStatusLatency * clockTicksPerMillisecond);
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "SyncToTarget");
            }
        }

        public void Unpark()
        {
            if (!CommonMembers.IsConnected)
                throw new ASCOM.NotConnectedException(notConnectedString);

            if (!CanUnpark)
                throw new ASCOM.MethodNotImplementedException("Cannot Unpark the telescope until the Parked position is marked");

            if (socketClient.QueryStatus_bool(SocketCom.EnumTelescopeStatusID_bool.FaultActive))
                throw new InvalidOperationException("Cannot Park when the mount is in a fault condition");

            try
            {
                // A command goes out only when alignment is not complete; an aligned mount gets no
                // command, and park state is not checked.
                if (!alignmentComplete())   //Set the ATCS alignment model in the alignment state before we move
                {
                    CommonMembers.SendATCL_Command("AFlp");   //Set to alignment state

                    //Wait until the HC prints the status (synchronous method)
                    Thread.Sleep(dynamicStatusLatency);
                }
            }
            catch (Exception e)
            {
                CommonMembers.SocketsExceptionHandler(e, "Unpark");
            }
        }

        #endregion

        #region ASCOM Registration

        // Register or unregister driver for ASCOM. This is harmless if already
        // registered or unregistered. 
        //
        /// <summary>
        /// Register or unregister the driver with the ASCOM Platform.
        /// This is harmless if the driver is already registered/unregistered.
        /// </summary>
        /// <param name="bRegister">If <c>true</c>, registers the driver, otherwise unregisters it.</param>
        private static void RegUnregASCOM(bool bRegister)
        {
            // The profile entry is keyed by the "Telescope" device type plus driverID;
            // unregistering removes the entry that Register added.
            using (var P = new ASCOM.Utilities.Profile())
            {
                P.DeviceType = "Telescope";
                if (bRegister)
                {
                    P.Register(driverID, driverDescription);
                }
                else
                {
                    P.Unregister(driverID);
                }
            }
        }

        /// <summary>
        /// COM registration hooks run when the assembly is registered or unregistered for COM; the
        /// Type argument is not used.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true);
        }

        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false);
        }

        #endregion

        /// <summary>
        /// Read the device configuration from the ASCOM Profile store
        /// </summary>
        internal void ReadProfile()
        {
            using (Profile driverProfile = new ASCOM.Utilities.Profile())
            {
                driverProfile.DeviceType = "Telescope";
            }
        }

        /// <summary>
        /// Write the device configuration to the  ASCOM  Profile store
        /// </summary>
        internal void WriteProfile()
        {
            using (Profile driverProfile = new ASCOM.Utilities.Profile())
            {
                driverProfile.DeviceType = "Telescope";
            }
        }

        /// <summary>
        /// Returns true if the ATCS mount is currently aligned
        /// </summary>
        /// <returns>true/false</returns>
        private bool alignmentComplete()
        {
            // Any AlignmentState text containing "Complete" counts as aligned. Each call is one
            // status query, and guards in the slews, rate setters, SetPark, SideOfPier and Unpark
            // call it.
            if (socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.AlignmentState).Contains("Complete"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Convert a DMS formatted Maestro string and convert it to a decimal degree
        /// </summary>
        /// <param name="dms"></param>
        /// <returns></returns>
        private double dmshStringToDecimal(string dms)
        {
            // Example: "12:30:36S" gives 12 + 30/60 + 36/3600 = 12.51, negated to -12.51 for S or
            // W.
            bool neg = false;
            switch (dms[dms.Length - 1])
            {
                case 'E':
                case 'N':
                    neg = false;
                    break;
                case 'S':
                case 'W':
                    neg = true;
                    break;
                default:
                    // An unknown trailing letter returns 0.0 before any parsing.
                    return 0.0; //bad request
            }

            dms = dms.Remove((dms.Length - 1), 1);  //strip the hemisphere character

            string[] split = dms.Split(':');
            double deg = double.Parse(split[0], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"));
            double min = double.Parse(split[1], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"));
            double sec = 0.0;

            // Two fields, or more than three, return 0.0 even though the first two were parsed.
            if (split.Length == 3)
                sec = double.Parse(split[2], NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"));
            else
                return 0.0; //bad request

            // The sign applies to all three parts, so minutes and seconds deepen a southern or
            // western value rather than offsetting it.
            if (neg)
                return (-deg - (min / 60.0) - (sec / 3600.0));
            else
                return (deg + (min / 60.0) + (sec / 3600.0));
        }

        /// <summary>
        /// Convert a decimal degree value to DMS format in ATCS format
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private string dmshDecimalToString(double val, char pos_hemi_char, char neg_hemi_char)
        {
            char hemi;

            if (val < 0)
            {
                val = -val;
                hemi = neg_hemi_char;
            }
            else
            {
                hemi = pos_hemi_char;
            }

            // Rounding to whole seconds can carry into minutes and degrees, e.g. 10.99999 → 39600
            // s → "11:00:00"; a value that rounds to a full 360° wraps to 0.
            int sec = (int)Math.Round(val * 3600.0);  //work in whole number seconds (1296000 arcsec = 360 degrees)
            if (sec >= 1296000)
            {
                sec = sec - 1296000;
            }

            // Example: 33.8688 → 121928 s → 33° with 3128 s left → 52′ with 8 s left → "33:52:08".
            int d = sec / 3600;       //seconds/(60 seconds per minute)/(60 minutes per degree)
            sec = sec - (d * 3600);
            int m = sec / 60;         //seconds/(60 seconds per minute)
            sec = sec - (m * 60);

            // Degrees are not padded, minutes and seconds are two digits, and the hemisphere
            // letter comes last.
            return d.ToString("D0") + ":" + m.ToString("D2") + ":" + sec.ToString("D2") + hemi.ToString();
        }

        /// <summary>
        /// Convert a decimal degree value to DMS format in ATCS format
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private string dmsDecimalToString(double val)
        {
            string dms = string.Empty;

            if (val < 0)
            {
                dms = "-";
                val = -val;
            }

            // Tenths of arcseconds, e.g. 12.3456 → 444442 tenths → "12:20:44.2"; a negative value
            // gets a leading '-' instead of a hemisphere letter.
            int sec = (int)Math.Round(val * 36000.0);  //work in whole number tenths of seconds (12960000 = 360 degrees)
            if (sec >= 12960000)
            {
                sec = sec - 12960000;
            }

            int d = sec / 36000;
            sec = sec - (d * 36000);
            int m = sec / 600;
            sec = sec - (m * 600);
            int s = sec / 10;
            sec = sec - (s * 10);
            dms += d.ToString("D0") + ":" + m.ToString("D2") + ":" + s.ToString("D2") + "." + sec.ToString("D1");
            return dms;
        }

        /// <summary>
        /// Convert a decimal hour value to HMS format in ATCS format
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private string hmsDecimalToString(double val)
        {
            if (val < 0)
            {
                val = 0; //can't be negative
            }

            // Example: 5.5 h → 1980000 centiseconds → "5:30:00.00"; a value that rounds to 24 h
            // wraps to "0:00:00.00", and a negative input becomes "0:00:00.00".
            int sec = (int)Math.Round(val * 360000.0);  //work in whole number centiseconds (8640000 centiseconds = 24 hours)
            if (sec >= 8640000)
            {
                sec = sec - 8640000;
            }

            int h = sec / 360000;
            sec = sec - (h * 360000);
            int m = sec / 6000;
            sec = sec - (m * 6000);
            int s = sec / 100;
            sec = sec - (s * 100);
            return h.ToString("D0") + ":" + m.ToString("D2") + ":" + s.ToString("D2") + "." + sec.ToString("D2");
        }

        /// <summary>
        /// Direct implemetation the Maestro Software choose nearest scope barn
        /// </summary>
        /// <param name="az"></param>
        /// <param name="alt"></param>
        private void goToAltAz(double az, double alt)
        {
            //Injext an command to slew to this alt/az
            CommonMembers.SendATCL_Command("CStz" + dmsDecimalToString(az));
            // Both target coordinates are sent before the go-to command so the go-to acts on the
            // values just set.
            CommonMembers.SendATCL_Command("CStl" + dmsDecimalToString(alt));
            CommonMembers.SendATCL_Command("GTlz");   //Go To Alt/Az 
        }

        /// <summary>
        /// Direct implemetation the Maestro Software choose nearest scope barn
        /// </summary>
        /// <param name="ra"></param>
        /// <param name="dec"></param>
        private void goToRA_Dec(double ra, double dec)
        {
            //Injext an command to slew to these coordinates
            CommonMembers.SendATCL_Command("CStr" + hmsDecimalToString(ra));
            // RA goes first in hours form and Dec second in signed degree form, then the go-to
            // command.
            CommonMembers.SendATCL_Command("CStd" + dmsDecimalToString(dec));
            CommonMembers.SendATCL_Command("GTrn");   //Go To RA Dec No Mer Flipv
        }

        /// <summary>
        /// Direct implemetation the Maestro set auto guider track velocity
        /// </summary>
        /// <param name="vel">Decimal Degrees</param>
        private void setAutoGuiderVel(double vel)
        {
            //change to ATCS units of asec/sec
            vel *= 3600.0;

            // Two decimals with en-US formatting and a unit suffix, e.g. 0.5 deg/s becomes
            // "1800.00asec/sec".
            string velString = vel.ToString("F2", CultureInfo.GetCultureInfo("en-US")) + "asec/sec";

            CommonMembers.SendATCL_Command("KSvg" + velString);
        }

        /// <summary>
        /// Ensure that the mount as setteled for the specified SlewSettleTime.  The adder is to incorperate 
        /// some polling factors basedon ATCS nuances.
        /// </summary>
        /// <param name="adder"></param>
        private void slewSettleWait(int adder)
        {
            //Wait the slew settle time before returning control over the ATCS
            //using a spin-wait in such a way as others can execute
            int diffMs = (slewSettleTime * 1000) + adder;
            // Example: SlewSettleTime 3 with adder 2000 gives 5000 ms, about 20 sleeps of 250 ms.
            // The loop ends at the first check at or past the deadline, so it can run up to one
            // step long, and a total of zero or less skips the wait.
            if (diffMs > 0)
            {
                System.DateTime endTime = System.DateTime.Now;
                long ticksEnd = endTime.Ticks + (diffMs * clockTicksPerMillisecond);
                do
                {
                    Thread.Sleep(syncMethodSpinWait);
                    endTime = System.DateTime.Now;
                } while (endTime.Ticks < ticksEnd);
            }
        }

        /// <summary>
        /// To be used after track rate offset is set to maintain illusion of other tracking speeds per Meade spec
        /// </summary>
        /// <param name="ra_rate_ASCOM">Time Seconds Per Second</param>
        /// <param name="dec_rate_ASCOM">Decimal Degrees Per Second</param>
        private void customTrackRateReconcile(double ra_rate_ASCOM, double dec_rate_ASCOM)
        {

            //ASCOM Progating code (placed here to centralize logic)
            if (ra_rate_ASCOM == 0.0 && dec_rate_ASCOM == 0.0)
            {
                //This resets things when a value of 0.0 is set

                if  //and return to sidereal unless drift was selected by tracking on prrior to setting RA and/or DEC tracking rate to 0
                    (socketClient.QueryStatus_string(SocketCom.EnumTelescopeStatusID_string.TrackRate) == "Custom")   //"Custom"      
                    CommonMembers.SendATCL_Command("RStrSidereal");


            }
            else
            {
                // Any non-zero rate switches to Custom. When both are zero, the rate goes back to
                // Sidereal only if it reads exactly "Custom", so Drift or a named rate is left
                // alone.
                CommonMembers.SendATCL_Command("RStrCustom");   //Force the TrackRate command is not speced as switching to it if not enabled
            }
        }
    }
}
