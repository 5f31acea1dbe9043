// Stand-in for the Intec debug-port libraries: the Intec devices on the simulated board.
using System.Collections.Generic;
using System.IO;
using Stubs;

namespace Intel.SSR.Data.Intec
{
    public class IntecDevice
    {
        public string DeviceType = string.Empty;
        public string DeviceOperationMode = string.Empty;
        public string Name = string.Empty;
        public string FwBundleVersion = string.Empty;
        public string SerialNumber = string.Empty;
        public bool IsThConnected;
        public List<IntecChildDevice> Childs = new List<IntecChildDevice>();
    }

    public class IntecChildDevice
    {
        public string DeviceType = string.Empty;
        public string DeviceOperationMode = string.Empty;
        public string Name = string.Empty;
        public string Version = string.Empty;
        public bool IsThConnected;
    }
}

namespace Intel.SSR.Hardware.Intec
{
    public interface IIntecDevice
    {
        void Open(int index);
        string GetDeviceSerialNumber(int index);
    }

    public static class IntecInterfaceControl
    {
        public static IIntecDevice GetUsbInerfaceObj()
        {
            return new IntecUsb();
        }

        private sealed class IntecUsb : IIntecDevice
        {
            private readonly HashSet<int> opened = new HashSet<int>();

            public void Open(int index)
            {
                if (index < 0 || index >= Board.Intec.Count)
                {
                    throw new IOException(string.Format("Intec device {0} is not connected", index));
                }
                opened.Add(index);
            }

            public string GetDeviceSerialNumber(int index)
            {
                if (!opened.Contains(index))
                {
                    throw new IOException(string.Format("Intec device {0} is not open", index));
                }
                return Board.Intec[index].SerialNumber;
            }
        }
    }
}
