// Stand-in for the I2C library: I2C masters (debug probe, DevaSys, FTDI and IPC adapters, and
// the FPGA, VCD and SOC controllers in target memory) over the simulated board's buses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intel.SSR.Services.HostInterface;
using Stubs;

namespace Intel.SSR.Services.I2C
{
    public enum I2CDevice
    {
        N_SST_IPC,
        N_SST_ITP
    }

    public enum Freq
    {
        FREQ_5000KHZ
    }

    public enum SerialBusCtlSpeed
    {
        STANDARD_MODE,
        FAST_MODE,
        HIGH_SPEED_MODE
    }

    /// <summary>An I2C master on one of the board's buses.</summary>
    public class I2CInterface
    {
        private readonly Bus bus;
        private bool closed;

        public I2CInterface(Bus bus)
        {
            this.bus = bus;
        }

        private Bus Bus
        {
            get
            {
                if (closed)
                {
                    throw new ObjectDisposedException("I2CInterface");
                }
                return bus;
            }
        }

        public void Write(byte address, params byte[] data)
        {
            Bus.Write(address, data);
        }

        public void WriteByte(byte address, byte value)
        {
            Bus.Write(address, value);
        }

        public byte ReadByte(byte address)
        {
            return Bus.Read(address, 1)[0];
        }

        /// <summary>size bytes (up to four) from offset on, the first the least significant.</summary>
        public uint ReadUInt32(byte address, byte offset, int size)
        {
            return tutilities.Converter.ByteArrayToUInt32(ReadAt(address, offset, 1, size));
        }

        /// <summary>count bytes from offset on; the offset is written in offsetBytes bytes, the most significant first.</summary>
        public byte[] ReadAt(byte address, int offset, int offsetBytes, int count)
        {
            Bus.Write(address, BitConverter.GetBytes(offset).Take(offsetBytes).Reverse().ToArray());
            return Bus.Read(address, count);
        }

        public void Close()
        {
            closed = true;
        }
    }

    public static class I2CInterfaceFactory
    {
        private static Bus Find(IList<Adapter> adapters, int index, string what)
        {
            if (index < 0 || index >= adapters.Count)
            {
                throw new IOException(string.Format("{0} {1} is not connected", what, index));
            }
            return adapters[index].Bus;
        }

        /// <summary>The I2C of the debug probe that the device names.</summary>
        public static I2CInterface OpenInterface(I2CDevice device, params object[] parameters)
        {
            HostInterfaceType probe = device == I2CDevice.N_SST_IPC ? HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_IPC : HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP;
            if (!Board.Interfaces.Contains(probe))
            {
                throw new IOException(probe + " is not connected");
            }
            return new I2CInterface(Board.ProbeI2c);
        }

        /// <summary>The FPGA's I2C controller at baseAddress + p0; p5 is the address of the device it serves.</summary>
        public static I2CInterface OpenInterfaceFpgaI2C(IHostInterface hif, ulong baseAddress, uint p0, uint p1, uint p2, uint p3, uint p4, uint p5)
        {
            return OpenController(hif, baseAddress + p0);
        }

        /// <summary>The VCD I2C IP at baseAddress + ip.</summary>
        public static I2CInterface OpenInterfaceVcdIp(IHostInterface hif, ulong baseAddress, uint ip, Freq frequency)
        {
            return OpenController(hif, baseAddress + ip);
        }

        /// <summary>The SOC's I2C controller at address.</summary>
        public static I2CInterface OpenCPUI2CInterface(ulong address, SerialBusCtlSpeed speed, IHostInterface hif)
        {
            return OpenController(hif, address);
        }

        private static I2CInterface OpenController(IHostInterface hif, ulong address)
        {
            if (hif == null)
            {
                throw new ArgumentNullException("hif");
            }
            Bus bus;
            if (!Board.ControllerI2c.TryGetValue(address, out bus))
            {
                throw new IOException(string.Format("I2C controller at {0:x} is not connected", address));
            }
            return new I2CInterface(bus);
        }

        public static I2CInterface OpenInterfaceDevaSys(int card)
        {
            return new I2CInterface(Find(Board.DevaSys, card, "DevaSys card"));
        }

        public static I2CInterface OpenIPCInteface(int index)
        {
            return new I2CInterface(Find(Board.IpcI2c, index, "IPC I2C"));
        }

        /// <summary>The I2C of FTDI device number device (in Board.Ftdi).</summary>
        public static I2CInterface OpenInterfaceFtdi(int device)
        {
            return new I2CInterface(Find(Board.Ftdi, device, "FTDI device"));
        }

        public static void CloseInterface(I2CInterface i2c)
        {
            if (i2c != null)
            {
                i2c.Close();
            }
        }
    }

    public static class FtdiDevice
    {
        /// <summary>
        /// The port indexes of the FTDI devices whose property (only "Description" is known) equals
        /// value: device k (in Board.Ftdi) has the two ports 2k and 2k+1.
        /// </summary>
        public static List<int> FindDevicesByPropertyValue(string property, string value, bool ignoreCase)
        {
            if (property != "Description")
            {
                throw new ArgumentException("Unknown FTDI property " + property);
            }
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return Enumerable.Range(0, Board.Ftdi.Count).Where(k => string.Equals(Board.Ftdi[k].Description, value, comparison))
                             .SelectMany(k => new[] { 2 * k, 2 * k + 1 }).ToList();
        }
    }

    public static class DevaSys
    {
        public static byte GetNumberOfConnectedDevices()
        {
            return (byte)Board.DevaSys.Count;
        }

        public static string GetDeviceSerialNumber(int card)
        {
            if (card < 0 || card >= Board.DevaSys.Count)
            {
                throw new IOException(string.Format("DevaSys card {0} is not connected", card));
            }
            return Board.DevaSys[card].Serial;
        }
    }
}
