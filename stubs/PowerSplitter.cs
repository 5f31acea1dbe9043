// Stand-in for the power-splitter library: the splitters on the simulated board, by serial number.
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Intel.SSR.Services.PowerSplitter
{
    public interface IPowerSplitterInterface
    {
        string GetDeviceSerialNumber();
    }

    public static class PowerSplitterInterfcaeControl
    {
        public static List<IPowerSplitterInterface> GetPowerSplitterInterfaces()
        {
            return Board.PowerSplitters.Select(sn => (IPowerSplitterInterface)new Splitter(sn)).ToList();
        }

        private sealed class Splitter : IPowerSplitterInterface
        {
            private readonly string serialNumber;

            public Splitter(string serialNumber)
            {
                this.serialNumber = serialNumber;
            }

            public string GetDeviceSerialNumber()
            {
                return serialNumber;
            }
        }
    }
}
