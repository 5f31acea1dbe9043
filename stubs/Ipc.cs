// Stand-in for the IPC (debug port) library: the debug port's identity on the simulated board.
using System.IO;
using Stubs;

namespace Intel.Ipc
{
    public class DebugPortInfo
    {
        public string SerialNum;
        public string SwRevision;
        public string FwRevision;
        public string Type;
    }

    public class DeviceService
    {
        public DebugPortInfo DeviceDebugPortInfo
        {
            get
            {
                if (Board.DebugPort == null)
                {
                    throw new IOException("No debug port is connected");
                }
                return Board.DebugPort;
            }
        }
    }

    public static class IpcConnection
    {
        public static DeviceService DeviceService
        {
            get { return new DeviceService(); }
        }
    }
}
