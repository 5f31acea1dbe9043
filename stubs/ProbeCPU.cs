// Stand-in for the probe-CPU library: MSRs of the simulated board's CPU and the probe's
// hardware type (Stubs.Board), through the host CPU, the ITP or the IPC probe.
using System.IO;
using Intel.SSR.Services.HostInterface;
using Stubs;

namespace Intel.SSR.Services.ProbeCPU
{
    public interface IProbeCPU
    {
        ulong ReadMsr(int cpu, uint address);
        string GetProbeHardwareType();
    }

    public static class ProbeCPUInterfaceControl
    {
        public static IProbeCPU GetHostCPU()
        {
            return Open(HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_SML1PCH_1);
        }

        public static IProbeCPU GetItpProbe()
        {
            return Open(HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP);
        }

        public static IProbeCPU GetIpcProbe()
        {
            return Open(HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_IPC);
        }

        private static IProbeCPU Open(HostInterfaceType type)
        {
            if (!Board.Interfaces.Contains(type))
            {
                throw new IOException(type + " is not connected");
            }
            return new BoardCpu();
        }

        private sealed class BoardCpu : IProbeCPU
        {
            public ulong ReadMsr(int cpu, uint address)
            {
                ulong value;
                if (!Board.Msrs.TryGetValue(address, out value))
                {
                    throw new IOException(string.Format("MSR {0:x} does not answer", address));
                }
                return value;
            }

            public string GetProbeHardwareType()
            {
                return Board.ProbeHardwareType;
            }
        }
    }
}
