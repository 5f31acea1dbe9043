// Stand-in for the IsoTherm library: the thermal head controller on the I2C of DevaSys card 0;
// its heatsink register is register 0 of the device.
using System.Collections;
using Intel.SSR.Services.I2C;

namespace IsoThermLibrary
{
    public interface II2cConnector
    {
        void Write(byte address, params byte[] data);
        byte ReadByte(byte address);
    }

    public class DevasysI2cProvider : II2cConnector
    {
        private readonly I2CInterface i2c = I2CInterfaceFactory.OpenInterfaceDevaSys(0);

        public void Write(byte address, params byte[] data)
        {
            i2c.Write(address, data);
        }

        public byte ReadByte(byte address)
        {
            return i2c.ReadByte(address);
        }
    }

    public class IsoThermLib
    {
        private const byte HeatsinkRegister = 0;
        private readonly II2cConnector connector;
        private readonly byte address;

        public IsoThermLib(II2cConnector connector, int address)
        {
            this.connector = connector;
            this.address = (byte)address;
        }

        /// <summary>Addresses the controller; it must answer.</summary>
        public void Reset()
        {
            connector.Write(address);
        }

        public BitArray GetHeatsink()
        {
            connector.Write(address, HeatsinkRegister);
            return new BitArray(new[] { connector.ReadByte(address) });
        }
    }
}
