using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ASCOM;
using ASCOM.MaestroTelescope;
using MaestroStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MaestroTelescope.Tests
{
    public class DriverTests
    {
        [Fact]
        public void IdentityIsReadWithoutConnecting()
        {
            var scope = new Telescope();
            Assert.Equal("MaestroTelescope", scope.Name);
            Assert.Equal("Astrometric telescope control via Maestro", scope.Description);
            Assert.Contains("v." + scope.DriverVersion, scope.DriverInfo);
            Assert.Matches(@"^\d+\.\d+$", scope.DriverVersion);
            Assert.Equal(3, scope.InterfaceVersion);
            Assert.False(scope.Connected);
            // Before connecting, position reads and ATCL pass-through are expected to throw
            // NotConnectedException.
            Assert.Throws<NotConnectedException>(() => scope.RightAscension);
            Assert.Throws<NotConnectedException>(() => scope.CommandString("BGdl", true));
        }

        [Fact]
        public void ConnectingWithoutAPortFileReportsIt()
        {
            string saved = File.Exists(MaestroServer.PortFile) ? File.ReadAllText(MaestroServer.PortFile) : null;
            // An empty port file names no port, and connecting is expected to report this as a
            // port file error.
            MaestroServer.WritePortFile("");
            try
            {
                var scope = new Telescope();
                var e = Assert.Throws<DriverException>(() => scope.Connected = true);
                Assert.Contains("Maestro host port file error", e.Message);
                Assert.False(scope.Connected);
            }
            finally
            {
                if (saved == null) File.Delete(MaestroServer.PortFile); else File.WriteAllText(MaestroServer.PortFile, saved);
            }
        }
    
        [Fact]
        public void SetupDialogShowsTheVersionAndClosesOnOK()
        {
            var scope = new Telescope();
            string shown = null;
            // SetupDialog blocks while the dialog is open. A Windows Forms timer ticks on the same
            // UI thread through the dialog's message loop, so its handler can read the label and
            // click OK, which lets SetupDialog return.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, args) =>
            {
                var form = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault();
                // Ticks that come before the form is visible are skipped, and the timer keeps
                // running.
                if (form == null || !form.Visible) return;
                timer.Stop();
                shown = form.Controls["labelDriver"].Text;
                Assert.NotNull(form.Icon);
                ((Button)form.AcceptButton).PerformClick();
            };
            timer.Start();
            scope.SetupDialog();
            timer.Dispose();
            Assert.Contains("Version " + scope.DriverVersion, shown);
        }
    
        [Fact]
        public void RegistersAndUnregistersInTheProfileStore()
        {
            // A registered driver appears in the store as one tab-separated line of device type,
            // driver ID and description.
            string line = "Telescope\tASCOM.MaestroTelescope.Telescope\tAstrometric telescope control via Maestro";
            Telescope.RegisterASCOM(typeof(Telescope));
            Assert.Contains(line, File.ReadAllLines(ASCOM.Utilities.Profile.StorePath));
            Telescope.UnregisterASCOM(typeof(Telescope));
            Assert.DoesNotContain(line, File.ReadAllLines(ASCOM.Utilities.Profile.StorePath));
        }
    }
}
