// Stand-in for the TR library: the I2C master of a TI port-expander board, found by its serial
// number among the simulated board's expanders (Stubs.Board.TiExpanders).
using System.IO;
using Stubs;

namespace Intel.SSR.Hardware.TR
{
    public class TRI2CDeviceInterface
    {
        private readonly string serialNumber;
        private Bus bus;

        public TRI2CDeviceInterface(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        public void Open()
        {
            if (!Board.TiExpanders.TryGetValue(serialNumber, out bus))
            {
                throw new IOException("No TI expander with serial number " + serialNumber);
            }
        }

        public void Write(byte address, byte[] data)
        {
            bus.Write(address, data);
        }

        public byte[] ReadBuffer(byte address, int size)
        {
            return bus.Read(address, size);
        }

        public void Close()
        {
            bus = null;
        }
    }
}
