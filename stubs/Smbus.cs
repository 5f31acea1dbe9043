// Stand-in for the SMBus library: the host's SMBus controller and the CPU's uncore SMBus,
// answering from the slaves on the simulated board's buses (Stubs.Board).
using System;
using System.IO;
using System.Linq;
using Intel.SSR.Services.HostInterface;
using Stubs;

namespace Intel.SSR.Services.Smbus
{
    public interface ISmbusInterface
    {
        byte[] BlockRead(byte slave, byte command);
        void BlockWrite(byte slave, byte command, byte[] data);
        byte[] BlockProcess(byte slave, byte command, byte[] data);
        byte[] Process(byte slave, byte command, byte dataLow, byte dataHigh);
        byte ByteR(byte slave);
        void ByteW(byte slave, byte value);
        byte ByteDataR(byte slave, byte command);
        void ByteDataW(byte slave, byte command, byte value);
        byte[] WordDataR(byte slave, byte command);
        void WordDataW(byte slave, byte command, byte dataLow, byte dataHigh);
        void QuickWR(byte slave);
    }

    public static class SmbusInterfaceFactory
    {
        public static ISmbusInterface OpenInterface(IHostInterface hif)
        {
            if (hif == null)
            {
                throw new ArgumentNullException("hif");
            }
            return new BoardSmbus(Board.Smbus);
        }

        public static void CloseInterface(ISmbusInterface smbus)
        {
        }
    }

    /// <summary>
    /// SMBus transactions on a board bus. Block reads and block processes give the byte count
    /// first, then the block. A block write sets the slave's pointer (little-endian); a block
    /// read the slave has no reply for gives up to 32 of its bytes from the pointer. A bridge
    /// answers a block process [address, offset, count] and a block write [address, offset,
    /// data...] with the slave at that address behind it.
    /// </summary>
    internal sealed class BoardSmbus : ISmbusInterface
    {
        private readonly Bus bus;

        public BoardSmbus(Bus bus)
        {
            this.bus = bus;
        }

        private static byte[] Block(byte[] data)
        {
            return new[] { (byte)data.Length }.Concat(data).ToArray();
        }

        public byte[] BlockRead(byte slave, byte command)
        {
            Slave device = bus.Slave(slave);
            byte[] reply = device.Reply(command, null);
            if (reply == null)
            {
                reply = bus.Read(slave, Math.Min(32, Math.Max(0, device.Data.Length - device.Pointer)));
            }
            return Block(reply);
        }

        public void BlockWrite(byte slave, byte command, byte[] data)
        {
            Slave device = bus.Slave(slave);
            if (device.Behind != null)
            {
                device.Behind.Write(data[0], data.Skip(1).ToArray());
                return;
            }
            device.Pointer = (int)tutilities.Converter.ByteArrayToUInt32(data);
        }

        public byte[] BlockProcess(byte slave, byte command, byte[] data)
        {
            Slave device = bus.Slave(slave);
            byte[] reply = device.Reply(command, data);
            if (reply == null && device.Behind != null)
            {
                Bus behind = device.Behind;
                int offsetBytes = behind.Slave(data[0]).AddressBytes;
                behind.Write(data[0], data.Skip(1).Take(offsetBytes).ToArray());
                reply = behind.Read(data[0], data[1 + offsetBytes]);
            }
            if (reply == null)
            {
                throw new IOException(string.Format("Slave {0:x2} gives no reply to block process {1}", slave, Slave.Key(command, data)));
            }
            return Block(reply);
        }

        public byte[] Process(byte slave, byte command, byte dataLow, byte dataHigh)
        {
            byte[] reply = bus.Slave(slave).Reply(command, new[] { dataLow, dataHigh });
            if (reply == null)
            {
                throw new IOException(string.Format("Slave {0:x2} gives no reply to process call {1:x2}", slave, command));
            }
            return reply;
        }

        public byte ByteR(byte slave)
        {
            return bus.Read(slave, 1)[0];
        }

        public void ByteW(byte slave, byte value)
        {
            bus.Write(slave, value);
        }

        public byte ByteDataR(byte slave, byte command)
        {
            bus.Write(slave, command);
            return bus.Read(slave, 1)[0];
        }

        public void ByteDataW(byte slave, byte command, byte value)
        {
            bus.Write(slave, command, value);
        }

        public byte[] WordDataR(byte slave, byte command)
        {
            bus.Write(slave, command);
            return bus.Read(slave, 2);
        }

        public void WordDataW(byte slave, byte command, byte dataLow, byte dataHigh)
        {
            bus.Write(slave, command, dataLow, dataHigh);
        }

        public void QuickWR(byte slave)
        {
            bus.Write(slave);
        }
    }

    /// <summary>The uncore SMBus of a CPU, reached through the ITP probe.</summary>
    public class UncoreSmbus
    {
        private readonly IHostInterface hif;
        private Bus bus;

        public UncoreSmbus(IHostInterface hif)
        {
            this.hif = hif;
        }

        /// <summary>Selects SMBus smbus (0 or 1) of CPU cpu.</summary>
        public void SMBusInit(int cpu, int smbus)
        {
            if (!Board.UncoreSmbus.TryGetValue(Tuple.Create(cpu, smbus), out bus))
            {
                throw new IOException(string.Format("CPU {0} has no uncore SMBus {1}", cpu, smbus));
            }
        }

        public uint ReadSmb(byte device, byte offset)
        {
            if (hif == null)
            {
                throw new ArgumentNullException("hif");
            }
            if (bus == null)
            {
                SMBusInit(0, 0);
            }
            bus.Write(device, offset);
            return bus.Read(device, 1)[0];
        }
    }
}
