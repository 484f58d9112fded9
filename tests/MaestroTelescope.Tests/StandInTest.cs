using System;
using ASCOM.MaestroTelescope;
using MaestroStandIn;

namespace MaestroTelescope.Tests
{
    /// <summary>Starts the Maestro stand-in and connects a new driver to it; disconnects and stops both afterwards.</summary>
    public abstract class StandInTest : IDisposable
    {
        protected MaestroServer Maestro;
        protected Telescope Scope;

        protected Telescope Connect(params string[] overrides)
        {
            Dispose();
            Maestro = new MaestroServer(overrides);
            Maestro.Start();
            Scope = new Telescope();
            Scope.Connected = true;
            Scope.CommandString("BSdl1000", true);
            Scope.CommandString("BSsl100", true);
            return Scope;
        }

        public void Dispose()
        {
            Scope?.Dispose();
            Maestro?.Dispose();
        }
    }
}
