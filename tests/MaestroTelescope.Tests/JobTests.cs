using System;
using System.Linq;
using ASCOM;
using ASCOM.DeviceInterface;
using Xunit;

namespace MaestroTelescope.Tests
{
    /// <summary>The telescope's jobs, each through a new driver connected to the Maestro stand-in.</summary>
    public class JobTests : StandInTest
    {
        /// <summary>
        /// Most moves need this override. Without it the driver refuses a slew, as the end of
        /// Slewing checks.
        /// </summary>
        const string Aligned = "AlignmentState=Complete";

        [Fact]
        public void Position()
        {
            var scope = Connect("RightAscension=5.5", "Declination=-20.25", "Azimuth=120", "Altitude=45");
            Assert.Equal(5.5, scope.RightAscension);
            Assert.Equal(-20.25, scope.Declination);
            Assert.Equal(120.0, scope.Azimuth);
            Assert.Equal(45.0, scope.Altitude);
            Assert.Equal((double)Maestro["SiderealTime"], scope.SiderealTime);
            Assert.InRange(scope.UTCDate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public void MountStateAndCapabilities()
        {
            var scope = Connect();
            Assert.Equal(AlignmentModes.algGermanPolar, scope.AlignmentMode);
            Assert.Equal(PierSide.pierUnknown, scope.SideOfPier);
            Assert.Equal(EquatorialCoordinateType.equLocalTopocentric, scope.EquatorialSystem);
            Assert.True(scope.CanPulseGuide);
            // ParkMarked starts false, so no park position exists and neither Park nor Unpark is
            // offered.
            Assert.False(scope.CanPark);
            Assert.False(scope.CanUnpark);
            Assert.True(scope.CanFindHome);
            // MoveAxis is not offered, and AxisRates accordingly holds no rates.
            Assert.False(scope.CanMoveAxis(TelescopeAxes.axisPrimary));
            Assert.Equal(0, scope.AxisRates(TelescopeAxes.axisPrimary).Count);
            var rates = scope.TrackingRates;
            // The rate collection is indexed from 1, not 0, and lists three rates without
            // driveKing.
            Assert.Equal("driveSidereal driveLunar driveSolar", string.Join(" ", Enumerable.Range(1, rates.Count).Select(i => rates[i])));

            // Each override changes one answer. MeridianAvoidMethod None makes the mount plain
            // polar. An aligned mount pointing into the east is on the west side. A marked park
            // allows parking. HomeDiscovered false removes FindHome. Firmware 400101 is too old
            // for pulse guiding.
            scope = Connect("MeridianAvoidMethod=None", Aligned, "PointingIntoEast=true", "ParkMarked=true", "HomeDiscovered=false", "FirmwareVersion=400101");
            Assert.Equal(AlignmentModes.algPolar, scope.AlignmentMode);
            Assert.Equal(PierSide.pierWest, scope.SideOfPier);
            Assert.False(scope.CanPulseGuide);
            Assert.True(scope.CanPark);
            Assert.True(scope.CanUnpark);
            Assert.False(scope.CanFindHome);

            // AltAzDisc alignment reads as Alt-Az, and an aligned mount that is not pointing into
            // the east is expected on the east side.
            scope = Connect("AlignmentType=AltAzDisc", Aligned);
            Assert.Equal(AlignmentModes.algAltAz, scope.AlignmentMode);
            Assert.Equal(PierSide.pierEast, scope.SideOfPier);
        }

        [Fact]
        public void Site()
        {
            var scope = Connect();
            scope.SiteLatitude = 34.5;
            scope.SiteLongitude = -111.25;
            Assert.Equal("34:30:00N", Maestro["Site1_Latitude"]);
            Assert.Equal("111:15:00W", Maestro["Site1_Longitude"]);
            Assert.Equal(34.5, scope.SiteLatitude);
            Assert.Equal(-111.25, scope.SiteLongitude);
            // Latitudes beyond ±90 and longitudes beyond ±180 are refused.
            Assert.Throws<InvalidValueException>(() => scope.SiteLatitude = 90.5);
            Assert.Throws<InvalidValueException>(() => scope.SiteLongitude = -180.5);

            scope = Connect("UsingSiteNumber=2");
            scope.SiteLatitude = -12.5;
            Assert.Equal("12:30:00S", Maestro["Site2_Latitude"]);
            Assert.Equal("0:00:00N", Maestro["Site1_Latitude"]);
            Assert.Equal(-12.5, scope.SiteLatitude);

            // With GPS enabled the site comes from the GPS values, so 10:15:00S reads as -10.25.
            // Setting either coordinate is then not implemented.
            scope = Connect("GPS_PositionEnabled=true", "GPS_Latitude=10:15:00S", "GPS_Longitude=20:30:00E");
            Assert.Equal(-10.25, scope.SiteLatitude);
            Assert.Equal(20.5, scope.SiteLongitude);
            Assert.Throws<PropertyNotImplementedException>(() => scope.SiteLatitude = 1.0);
            Assert.Throws<PropertyNotImplementedException>(() => scope.SiteLongitude = 1.0);
        }

        [Fact]
        public void Tracking()
        {
            var scope = Connect();
            scope.Tracking = false;
            Assert.Equal("Drift", Maestro["TrackRate"]);
            Assert.False(scope.Tracking);
            scope.Tracking = true;
            Assert.True(scope.Tracking);
            foreach (DriveRates rate in new[] { DriveRates.driveLunar, DriveRates.driveSolar, DriveRates.driveSidereal })
            {
                scope.TrackingRate = rate;
                Assert.Equal(rate, scope.TrackingRate);
            }

            // A drifting Alt-Az mount can neither start tracking nor change its rate, and a parked
            // mount refuses to track with ParkedException.
            scope = Connect("AlignmentType=AltAz", "TrackRate=Drift");
            Assert.Throws<DriverException>(() => scope.Tracking = true);
            Assert.Throws<DriverException>(() => scope.TrackingRate = DriveRates.driveLunar);

            scope = Connect("AtPark=true", "TrackRate=Drift");
            Assert.Throws<ParkedException>(() => scope.Tracking = true);
        }

        [Fact]
        public void Rates()
        {
            var scope = Connect(Aligned);
            scope.RightAscensionRate = 0.01;
            Assert.Equal("Custom", Maestro["TrackRate"]);
            scope.DeclinationRate = -0.02;
            Assert.Equal(0.01, scope.RightAscensionRate, 4);
            Assert.Equal(-0.02, scope.DeclinationRate, 4);
            // A zero RA rate alone keeps Custom; once both rates are zero, the driver is expected
            // to return to Sidereal.
            scope.RightAscensionRate = 0.0;
            Assert.Equal("Custom", Maestro["TrackRate"]);
            scope.DeclinationRate = 0.0;
            Assert.Equal(DriveRates.driveSidereal, scope.TrackingRate);
            Assert.Equal("Sidereal", Maestro["TrackRate"]);

            // Guide rates are compared to six places. A rate of 2.5, and a rate of 0, are expected
            // to be refused.
            scope.GuideRateRightAscension = 0.01;
            Assert.Equal(0.01, scope.GuideRateRightAscension, 6);
            scope.GuideRateDeclination = 0.005;
            Assert.Equal(0.005, scope.GuideRateDeclination, 6);
            Assert.Throws<InvalidValueException>(() => scope.GuideRateRightAscension = 2.5);
            Assert.Throws<InvalidValueException>(() => scope.GuideRateDeclination = 0.0);
        }

        [Fact]
        public void Refraction()
        {
            var scope = Connect();
            scope.DoesRefraction = true;
            Assert.True(scope.DoesRefraction);
            scope.DoesRefraction = false;
            Assert.False(scope.DoesRefraction);
            Assert.Equal(new[] { "PSreYes", "PSreNo" }, Maestro.Commands.Where(c => c.StartsWith("PSre")));
        }

        [Fact]
        public void Targets()
        {
            var scope = Connect();
            // Targets throw ValueNotSetException until they are set. An RA of 24 hours and a
            // declination of -90.5 are refused.
            Assert.Throws<ValueNotSetException>(() => scope.TargetRightAscension);
            Assert.Throws<ValueNotSetException>(() => scope.TargetDeclination);
            scope.TargetRightAscension = 23.5;
            scope.TargetDeclination = -45.5;
            Assert.Equal(23.5, scope.TargetRightAscension);
            Assert.Equal(-45.5, scope.TargetDeclination);
            Assert.Throws<InvalidValueException>(() => scope.TargetRightAscension = 24.0);
            Assert.Throws<InvalidValueException>(() => scope.TargetDeclination = -90.5);
        }

        [Fact]
        public void Slewing()
        {
            var scope = Connect(Aligned);
            scope.SlewToCoordinates(6.25, 30.5);
            Assert.Equal(6.25, Maestro["RightAscension"]);
            Assert.Equal(30.5, Maestro["Declination"]);
            Assert.False(scope.Slewing);
            scope.TargetRightAscension = 7.0;
            scope.TargetDeclination = -10.0;
            scope.SlewToTarget();
            Assert.Equal(7.0, scope.RightAscension);
            Assert.Equal(-10.0, scope.Declination);
            scope.SlewToCoordinatesAsync(8.0, 5.0);
            Assert.True(scope.Slewing);
            Assert.Equal(8.0, Maestro["RightAscension"]);
            scope.TargetRightAscension = 7.0;
            scope.SlewToTargetAsync();
            Assert.True(scope.Slewing);
            Assert.Equal(7.0, Maestro["RightAscension"]);
            scope.AbortSlew();
            // AbortSlew sends XXam, XXlr and XXud, in that order, as its last three commands.
            Assert.Equal(new[] { "XXam", "XXlr", "XXud" }, Maestro.Commands.Skip(Maestro.Commands.Count - 3));

            // With tracking off, both equatorial slews shown here throw InvalidOperationException,
            // while the Alt-Az slews that follow still move the mount.
            Assert.Throws<InvalidOperationException>(() => { scope.Tracking = false; scope.SlewToCoordinates(1.0, 1.0); });
            Assert.Throws<InvalidOperationException>(() => scope.SlewToTargetAsync());
            scope.SlewToAltAz(120.0, 45.0);
            Assert.Equal(120.0, scope.Azimuth);
            Assert.Equal(45.0, scope.Altitude);
            scope.SlewToAltAzAsync(200.0, 10.0);
            Assert.True(scope.Slewing);
            Assert.Equal(200.0, Maestro["Azimuth"]);

            scope.SlewSettleTime = 10;
            Assert.Equal(10, scope.SlewSettleTime);
            // A settle time of 10 is accepted and 11 is refused.
            Assert.Throws<InvalidValueException>(() => scope.SlewSettleTime = 11);

            scope = Connect();
            // A fresh, unaligned mount refuses to slew with DriverException, and a parked, aligned
            // mount refuses with ParkedException.
            Assert.Throws<DriverException>(() => scope.SlewToCoordinates(1.0, 1.0));
            scope = Connect(Aligned, "AtPark=true");
            Assert.Throws<ParkedException>(() => scope.SlewToCoordinatesAsync(1.0, 1.0));
        }

        [Fact]
        public void Syncing()
        {
            var scope = Connect();
            scope.SyncToCoordinates(5.5, 20.0);
            Assert.Equal("AFcn", Maestro.Commands.Last());
            Assert.Equal(5.5, scope.RightAscension);
            Assert.Equal(20.0, scope.Declination);
            scope.TargetRightAscension = 6.5;
            scope.TargetDeclination = -30.0;
            scope.SyncToTarget();
            Assert.Equal("ACrn", Maestro.Commands.Last());
            Assert.Equal(6.5, Maestro["RightAscension"]);
            Assert.Equal(-30.0, Maestro["Declination"]);
            scope.Tracking = false;
            scope.SyncToAltAz(90.0, 30.0);
            Assert.Equal("AClz", Maestro.Commands.Last());
            Assert.Equal(90.0, scope.Azimuth);
            // Altitude is compared to six places only.
            Assert.Equal(30.0, (double)Maestro["Altitude"], 6);

            scope = Connect("TrackRate=Drift");
            // A new, unaligned mount with Drift tracking syncs Alt-Az through AFlz, which
            // completes its alignment.
            scope.SyncToAltAz(45.0, 60.0);
            Assert.Equal("AFlz", Maestro.Commands.Last());
            Assert.Equal("Complete", Maestro["AlignmentState"]);
        }

        [Fact]
        public void Park()
        {
            var scope = Connect(Aligned);
            // Park is not implemented until SetPark marks a position. SetPark, Park and Unpark
            // then send AMpp, GTop and AFlp.
            Assert.Throws<MethodNotImplementedException>(() => scope.Park());
            scope.SetPark();
            Assert.True(scope.CanPark);
            scope.Park();
            Assert.True(scope.AtPark);
            scope.Unpark();
            Assert.False(scope.AtPark);
            Assert.Equal(new[] { "AMpp", "GTop", "AFlp" }, Maestro.Commands.Skip(Maestro.Commands.Count - 3));
        }

        [Fact]
        public void FindHome()
        {
            var scope = Connect("RightAscension=3");
            // FindHome is expected to leave the mount at home and aligned, so its pier side
            // becomes known.
            scope.FindHome();
            Assert.True(scope.AtHome);
            Assert.Equal("Complete", Maestro["AlignmentState"]);
            Assert.NotEqual(PierSide.pierUnknown, scope.SideOfPier);
        }

        [Fact]
        public void PulseGuide()
        {
            var scope = Connect();
            var directions = new[] { GuideDirections.guideEast, GuideDirections.guideWest, GuideDirections.guideNorth, GuideDirections.guideSouth };
            foreach (var direction in directions)
            {
                // Each direction becomes one KP command with the duration appended: east KPxp,
                // west KPxn, north KPyp, south KPyn.
                scope.PulseGuide(direction, 250);
                Assert.True(scope.IsPulseGuiding);
            }
            Assert.Equal(new[] { "KPxp250", "KPxn250", "KPyp250", "KPyn250" }, Maestro.Commands.Skip(Maestro.Commands.Count - 4));
            // Durations of 0 and of more than 5000 are refused.
            Assert.Throws<InvalidValueException>(() => scope.PulseGuide(GuideDirections.guideEast, 0));
            Assert.Throws<InvalidValueException>(() => scope.PulseGuide(GuideDirections.guideEast, 5001));

            scope = Connect("FirmwareVersion=400101");
            // Firmware 400101 has no pulse guiding, so the call is not implemented.
            Assert.Throws<MethodNotImplementedException>(() => scope.PulseGuide(GuideDirections.guideEast, 250));
        }
    }
}
