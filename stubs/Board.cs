// Stand-in for the hardware: the one simulated target board that every device stub answers from.
// It starts empty (nothing connected, every read fails as missing hardware does); a test, the
// example or a user's program fills it. No device stub returns a value that is not stored here.
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Services.TargetTopology;
using Intel.Ipc;
using Intel.SSR.Data.Intec;
using Intel.SSR.Services.HostInterface;
using Intel.SSR.Services.USBController;

namespace Stubs
{
    public static class Board
    {
        /// <summary>Host interfaces connected to the board, in the order AUTO tries them.</summary>
        public static List<HostInterfaceType> Interfaces;
        /// <summary>How many host interfaces have been opened.</summary>
        public static int Opens;
        /// <summary>Raised by DropLinks: interfaces opened before it fail until reopened.</summary>
        public static int LinkEpoch;

        /// <summary>Target memory, byte by byte. Bytes never written read 0xFF, as on an empty bus.</summary>
        public static Dictionary<ulong, byte> Memory;
        /// <summary>Register devices mapped into target memory (PCI config space included).</summary>
        public static List<IRegisterDevice> Devices;
        /// <summary>I/O ports: the values each one gives, in turn; the last one repeats.</summary>
        public static Dictionary<byte, Queue<byte>> IoPorts;
        public static List<KeyValuePair<byte, byte>> IoWrites;

        public static Bus Smbus;
        public static Dictionary<Tuple<int, int>, Bus> UncoreSmbus;
        public static Bus ProbeI2c;
        /// <summary>I2C buses of the controllers in target memory (FPGA, VCD IP, SOC), by controller address.</summary>
        public static Dictionary<ulong, Bus> ControllerI2c;
        public static List<Adapter> DevaSys;
        public static List<Adapter> Ftdi;
        public static List<Adapter> IpcI2c;
        /// <summary>TI port expander boards, by serial number.</summary>
        public static Dictionary<string, Bus> TiExpanders;

        public static string ProbeHardwareType;
        public static string ProbeSerialNumber;
        public static bool CpuUnlocked;
        public static List<LNode> Cores;
        public static List<LNode> Uncores;
        public static Dictionary<uint, ulong> Msrs;
        public static DebugPortInfo DebugPort;
        public static List<IntecDevice> Intec;
        public static List<string> PowerSplitters;
        /// <summary>The WMI text of each USB device plugged in.</summary>
        public static List<string> UsbDevices;
        public static USBControllerData UsbController;
        public static PduUnit Pdu;
        /// <summary>The FRU image stored on the disk-on-key, or null when none is plugged in.</summary>
        public static byte[] DiskOnKeyFru;

        static Board()
        {
            Reset();
        }

        public static void Reset()
        {
            Interfaces = new List<HostInterfaceType>();
            Opens = 0;
            LinkEpoch++;
            Memory = new Dictionary<ulong, byte>();
            Devices = new List<IRegisterDevice>();
            IoPorts = new Dictionary<byte, Queue<byte>>();
            IoWrites = new List<KeyValuePair<byte, byte>>();
            Smbus = new Bus();
            UncoreSmbus = new Dictionary<Tuple<int, int>, Bus>();
            ProbeI2c = new Bus();
            ControllerI2c = new Dictionary<ulong, Bus>();
            DevaSys = new List<Adapter>();
            Ftdi = new List<Adapter>();
            IpcI2c = new List<Adapter>();
            TiExpanders = new Dictionary<string, Bus>();
            ProbeHardwareType = null;
            ProbeSerialNumber = null;
            CpuUnlocked = false;
            Cores = new List<LNode>();
            Uncores = new List<LNode>();
            Msrs = new Dictionary<uint, ulong>();
            DebugPort = null;
            Intec = new List<IntecDevice>();
            PowerSplitters = new List<string>();
            UsbDevices = new List<string>();
            UsbController = null;
            Pdu = null;
            DiskOnKeyFru = null;
        }

        /// <summary>Every open link is lost (cable reset, power state): the next access through it fails.</summary>
        public static void DropLinks()
        {
            LinkEpoch++;
        }

        /// <summary>Where PCI configuration register (bus, device, function, reg) sits in the board's address space.</summary>
        public static ulong ConfigAddress(byte bus, byte device, byte function, uint reg)
        {
            return (1UL << 40) | ((ulong)bus << 20) | ((ulong)device << 15) | ((ulong)function << 12) | reg;
        }

        public static void WriteBytes(ulong address, params byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                Memory[address + (ulong)i] = bytes[i];
            }
        }

        public static byte[] ReadBytes(ulong address, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                byte b;
                bytes[i] = Memory.TryGetValue(address + (ulong)i, out b) ? b : (byte)0xFF;
            }
            return bytes;
        }

        public static uint ReadUint(ulong address)
        {
            IRegisterDevice device = Devices.FirstOrDefault(d => d.Claims(address));
            return device != null ? device.Read(address) : BitConverter.ToUInt32(ReadBytes(address, 4), 0);
        }

        public static void WriteUint(ulong address, uint value)
        {
            IRegisterDevice device = Devices.FirstOrDefault(d => d.Claims(address));
            if (device != null)
            {
                device.Write(address, value);
            }
            else
            {
                WriteBytes(address, BitConverter.GetBytes(value));
            }
        }

        public static void SetPciDword(byte bus, byte device, byte function, uint reg, uint value)
        {
            WriteUint(ConfigAddress(bus, device, function, reg), value);
        }

        public static void SetIoPort(byte port, params byte[] values)
        {
            IoPorts[port] = new Queue<byte>(values);
        }

        public static byte ReadIoPort(byte port)
        {
            Queue<byte> values;
            if (!IoPorts.TryGetValue(port, out values) || values.Count == 0)
            {
                throw new InvalidOperationException(string.Format("Nothing answers on I/O port {0:x2}", port));
            }
            return values.Count > 1 ? values.Dequeue() : values.Peek();
        }
    }

    /// <summary>A USB adapter (DevaSys, FTDI, IPC) with its serial number, description and I2C bus.</summary>
    public sealed class Adapter
    {
        public string Serial = string.Empty;
        public string Description = string.Empty;
        public Bus Bus = new Bus();
    }

    /// <summary>A register device in the board's address space.</summary>
    public interface IRegisterDevice
    {
        bool Claims(ulong address);
        uint Read(ulong address);
        void Write(ulong address, uint value);
    }

    /// <summary>
    /// An EEPROM behind a controller's control and data registers. Writing ReadCommand | offset
    /// to the control register latches the little-endian dword at that offset in the data
    /// register; the control register reads back Present while an EEPROM is fitted.
    /// </summary>
    public sealed class EepromController : IRegisterDevice
    {
        public const uint ReadCommand = 0x01000000;
        public const uint Present = 0x80000000;
        public const uint OffsetMask = 0x00FFFFFF;

        private readonly ulong control, data;
        private uint latched = 0xFFFFFFFF;
        public byte[] Contents;

        public EepromController(ulong control, ulong data, byte[] contents)
        {
            this.control = control;
            this.data = data;
            this.Contents = contents;
        }

        public bool Claims(ulong address)
        {
            return address == control || address == data;
        }

        public uint Read(ulong address)
        {
            if (address == data)
            {
                return latched;
            }
            return Contents != null && Contents.Length > 0 ? Present : 0;
        }

        public void Write(ulong address, uint value)
        {
            if (address == control && (value & ReadCommand) != 0 && Contents != null)
            {
                uint offset = value & OffsetMask;
                latched = 0;
                for (int i = 3; i >= 0; i--)
                {
                    latched = (latched << 8) | (offset + i < Contents.Length ? Contents[offset + i] : (byte)0xFF);
                }
            }
        }
    }

    /// <summary>
    /// An EEPROM behind a sequenced controller: write the byte offset to StartAddress and a read
    /// count to Command; Ready then reads 1, Status reads 1 when the read failed, else DataRead
    /// holds the byte. The read numbered FailAtRead (from 0) fails.
    /// </summary>
    public sealed class SequencedEepromController : IRegisterDevice
    {
        private readonly ulong command, status, dataRead, ready, startAddress;
        private uint offset, statusValue, readyValue, dataValue;
        private int reads;
        public byte[] Contents;
        public int FailAtRead = -1;

        public SequencedEepromController(ulong command, ulong status, ulong dataRead, ulong ready, ulong startAddress, byte[] contents)
        {
            this.command = command;
            this.status = status;
            this.dataRead = dataRead;
            this.ready = ready;
            this.startAddress = startAddress;
            this.Contents = contents;
        }

        public bool Claims(ulong address)
        {
            return address == command || address == status || address == dataRead || address == ready || address == startAddress;
        }

        public uint Read(ulong address)
        {
            if (address == status) return statusValue;
            if (address == ready) return readyValue;
            if (address == dataRead) return dataValue;
            return address == startAddress ? offset : 0;
        }

        public void Write(ulong address, uint value)
        {
            if (address == startAddress)
            {
                offset = value;
                readyValue = 0;
            }
            else if (address == command && value > 0)
            {
                bool fail = reads++ == FailAtRead || offset >= Contents.Length;
                statusValue = fail ? 1u : 0u;
                dataValue = fail ? 0xFFu : Contents[offset];
                readyValue = 1;
            }
        }
    }

    /// <summary>
    /// An SMBus or I2C bus: its slaves by address, and the SPD page that the page-select
    /// addresses chose.
    /// </summary>
    public sealed class Bus : Dictionary<byte, Slave>
    {
        public int Page;

        public Slave Slave(byte address)
        {
            Slave slave;
            if (!TryGetValue(address, out slave))
            {
                throw new InvalidOperationException(string.Format("No acknowledge from slave {0:x2}", address));
            }
            return slave;
        }

        /// <summary>A write transaction: the first AddressBytes bytes set the slave's pointer, the rest are stored from there.</summary>
        public void Write(byte address, params byte[] bytes)
        {
            Slave slave = Slave(address);
            if (bytes.Length > slave.MaxWriteBytes)
            {
                throw new InvalidOperationException(string.Format("Slave {0:x2} does not acknowledge byte {1}", address, slave.MaxWriteBytes + 1));
            }
            if (slave.SelectsPage >= 0)
            {
                Page = slave.SelectsPage;
                return;
            }
            int i = 0;
            if (bytes.Length > 0)
            {
                slave.Pointer = 0;
                for (; i < slave.AddressBytes && i < bytes.Length; i++)
                {
                    slave.Pointer = (slave.Pointer << 8) | bytes[i];
                }
            }
            for (; i < bytes.Length; i++)
            {
                slave.Data[Index(slave)] = bytes[i];
                slave.Pointer++;
            }
        }

        /// <summary>A read transaction of count bytes from the slave's pointer on.</summary>
        public byte[] Read(byte address, int count)
        {
            Slave slave = Slave(address);
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                bytes[i] = slave.Data[Index(slave)];
                slave.Pointer++;
            }
            return bytes;
        }

        // A slave addressed by one byte that holds more than 256 bytes (an SPD) shows the selected page.
        private int Index(Slave slave)
        {
            if (slave.Data.Length == 0)
            {
                throw new InvalidOperationException("The slave holds no data");
            }
            if (slave.AddressBytes == 1 && slave.Data.Length > 256)
            {
                return (Page * 256 + (slave.Pointer & 0xFF)) % slave.Data.Length;
            }
            return slave.Pointer % slave.Data.Length;
        }
    }

    /// <summary>
    /// A slave device: its bytes with a pointer, the replies it gives to block and process
    /// commands, and, for a bridge, the bus behind it.
    /// </summary>
    public sealed class Slave
    {
        public byte[] Data;
        public int Pointer;
        /// <summary>How many bytes of a write select the pointer: 1, or 2 for larger EEPROMs.</summary>
        public int AddressBytes = 1;
        /// <summary>Longer writes are not acknowledged.</summary>
        public int MaxWriteBytes = int.MaxValue;
        /// <summary>0 or 1 for the SPD page-select addresses: any write to them selects that page.</summary>
        public int SelectsPage = -1;
        /// <summary>For a bridge: the bus it reaches.</summary>
        public Bus Behind;
        /// <summary>Replies by request (command and payload bytes, see Key); each is given in turn, the last one repeats.</summary>
        public Dictionary<string, Queue<byte[]>> Replies = new Dictionary<string, Queue<byte[]>>();

        public Slave(params byte[] data)
        {
            Data = data;
        }

        public static Slave PageSelect(int page, int maxWriteBytes)
        {
            return new Slave() { SelectsPage = page, MaxWriteBytes = maxWriteBytes };
        }

        public static string Key(byte command, byte[] payload)
        {
            return BitConverter.ToString(new[] { command }.Concat(payload ?? new byte[0]).ToArray());
        }

        public Slave AddReply(byte command, byte[] payload, byte[] reply)
        {
            string key = Key(command, payload);
            if (!Replies.ContainsKey(key))
            {
                Replies[key] = new Queue<byte[]>();
            }
            Replies[key].Enqueue(reply);
            return this;
        }

        /// <summary>The reply to a request, or null when the slave has none for it.</summary>
        public byte[] Reply(byte command, byte[] payload)
        {
            Queue<byte[]> replies;
            if (!Replies.TryGetValue(Key(command, payload), out replies) || replies.Count == 0)
            {
                return null;
            }
            return replies.Count > 1 ? replies.Dequeue() : replies.Peek();
        }
    }

    /// <summary>A power distribution unit on the lab network: its address, log-in and outlets.</summary>
    public sealed class PduUnit
    {
        public string Address = string.Empty;
        public string User = string.Empty;
        public string Password = string.Empty;
        /// <summary>Per outlet number, the fields of the device plugged into it ("Name" among them).</summary>
        public Dictionary<int, Dictionary<string, string>> Outlets = new Dictionary<int, Dictionary<string, string>>();
    }
}
