using System;
using System.Net;
using System.Net.Sockets;
using ASCOM;
using ASCOM.DeviceInterface;
using ASCOM.MaestroTelescope;
using MaestroStandIn;
using Xunit;

namespace MaestroTelescope.Tests
{
    public class ConnectionTests : StandInTest
    {
        [Fact]
        public void ConnectsDisconnectsAndReconnects()
        {
            var scope = Connect();
            Assert.True(scope.Connected);
            Assert.Equal("BSto0x0000", Maestro.Commands[0]);
            Assert.True(scope.CanPulseGuide);   // from the firmware version read on connecting
            scope.Connected = false;
            Assert.False(scope.Connected);
            Assert.Throws<NotConnectedException>(() => scope.Declination);
            scope.Connected = true;
            Assert.True(scope.Connected);
            Assert.Equal(0.0, scope.Declination);
        }

        [Fact]
        public void RefusesAnOlderSocketServerInterface()
        {
            var e = Assert.Throws<DriverException>(() => Connect("SocketServerInterfaceVersion=999999"));
            Assert.Contains("SocketServerInterfaceVersion", e.Message);
            Assert.False(Scope.Connected);
        }

        [Fact]
        public void ReportsMaestroNotRunning()
        {
            // A listener is opened on a free port and closed again, so the port written to the
            // port file is most likely one with nothing listening on it.
            var listener = new TcpListener(SocketCom.SocketUtil.GetLocalIP_Address(), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            MaestroServer.WritePortFile(port.ToString());
            Scope = new Telescope();
            var e = Assert.Throws<NotConnectedException>(() => Scope.Connected = true);
            Assert.Contains("Is Maestro running?", e.Message);
            Assert.False(Scope.Connected);
        }

        [Fact]
        public void CommandStringPassesATCLAndKeepsLatencies()
        {
            var scope = Connect();
            Assert.Equal("", scope.CommandString("RStrLunar", true));
            Assert.Equal(DriveRates.driveLunar, scope.TrackingRate);

            scope.CommandString("BSdl4999", true);
            scope.CommandString("BSdl5000", true);
            Assert.Equal("4999", scope.CommandString("BGdl", true));
            scope.CommandString("BSsl100", true);
            scope.CommandString("BSsl99", true);
            Assert.Equal("100", scope.CommandString("BGsl", true));

            var e = Assert.Throws<DriverException>(() => scope.CommandString("ZZzz", true));
            Assert.Contains("NACK packet received: Unknown command: ZZzz", e.Message);
            Assert.False(scope.Connected);
        }
    }
}
