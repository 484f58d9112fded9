// Stands in for the ASCOM Platform's ASCOM.DeviceInterface assembly: only the interfaces and enums
// that the MaestroTelescope driver implements or uses.
using System;
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public enum AlignmentModes { algAltAz = 0, algPolar = 1, algGermanPolar = 2 }

    public enum DriveRates { driveSidereal = 0, driveLunar = 1, driveSolar = 2, driveKing = 3 }

    public enum EquatorialCoordinateType { equOther = 0, equLocalTopocentric = 1, equJ2000 = 2, equJ2050 = 3, equB1950 = 4 }

    public enum GuideDirections { guideNorth = 0, guideSouth = 1, guideEast = 2, guideWest = 3 }

    public enum PierSide { pierUnknown = -1, pierEast = 0, pierWest = 1 }

    public enum TelescopeAxes { axisPrimary = 0, axisSecondary = 1, axisTertiary = 2 }

    public interface IRate
    {
        double Maximum { get; set; }
        double Minimum { get; set; }
        void Dispose();
    }

    public interface IAxisRates
    {
        int Count { get; }
        IRate this[int index] { get; }
        IEnumerator GetEnumerator();
        void Dispose();
    }

    public interface ITrackingRates
    {
        int Count { get; }
        DriveRates this[int index] { get; }
        IEnumerator GetEnumerator();
        void Dispose();
    }

    /// <summary>
    /// The platform's ITelescopeV3 also declares a Dispose method; this stub leaves Dispose out of
    /// the interface, although the example client still calls Dispose on the driver by name.
    /// </summary>
    public interface ITelescopeV3
    {
        bool Connected { get; set; }
        void SetupDialog();
        string Action(string actionName, string actionParameters);
        void CommandBlind(string command, bool raw);
        bool CommandBool(string command, bool raw);
        string CommandString(string command, bool raw);
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        ArrayList SupportedActions { get; }
        AlignmentModes AlignmentMode { get; }
        double Altitude { get; }
        double ApertureArea { get; }
        double ApertureDiameter { get; }
        bool AtHome { get; }
        bool AtPark { get; }
        double Azimuth { get; }
        bool CanFindHome { get; }
        bool CanPark { get; }
        bool CanPulseGuide { get; }
        bool CanSetDeclinationRate { get; }
        bool CanSetGuideRates { get; }
        bool CanSetPark { get; }
        bool CanSetPierSide { get; }
        bool CanSetRightAscensionRate { get; }
        bool CanSetTracking { get; }
        bool CanSlew { get; }
        bool CanSlewAltAz { get; }
        bool CanSlewAltAzAsync { get; }
        bool CanSlewAsync { get; }
        bool CanSync { get; }
        bool CanSyncAltAz { get; }
        bool CanUnpark { get; }
        double Declination { get; }
        double DeclinationRate { get; set; }
        bool DoesRefraction { get; set; }
        EquatorialCoordinateType EquatorialSystem { get; }
        double FocalLength { get; }
        double GuideRateDeclination { get; set; }
        double GuideRateRightAscension { get; set; }
        bool IsPulseGuiding { get; }
        double RightAscension { get; }
        double RightAscensionRate { get; set; }
        PierSide SideOfPier { get; set; }
        double SiderealTime { get; }
        double SiteElevation { get; set; }
        double SiteLatitude { get; set; }
        double SiteLongitude { get; set; }
        bool Slewing { get; }
        short SlewSettleTime { get; set; }
        double TargetDeclination { get; set; }
        double TargetRightAscension { get; set; }
        bool Tracking { get; set; }
        DriveRates TrackingRate { get; set; }
        ITrackingRates TrackingRates { get; }
        DateTime UTCDate { get; set; }
        void AbortSlew();
        IAxisRates AxisRates(TelescopeAxes axis);
        bool CanMoveAxis(TelescopeAxes axis);
        PierSide DestinationSideOfPier(double rightAscension, double declination);
        void FindHome();
        void MoveAxis(TelescopeAxes axis, double rate);
        void Park();
        void PulseGuide(GuideDirections direction, int duration);
        void SetPark();
        void SlewToAltAz(double azimuth, double altitude);
        void SlewToAltAzAsync(double azimuth, double altitude);
        void SlewToCoordinates(double rightAscension, double declination);
        void SlewToCoordinatesAsync(double rightAscension, double declination);
        void SlewToTarget();
        void SlewToTargetAsync();
        void SyncToAltAz(double azimuth, double altitude);
        void SyncToCoordinates(double rightAscension, double declination);
        void SyncToTarget();
        void Unpark();
    }
}
