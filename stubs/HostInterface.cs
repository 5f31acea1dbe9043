// Stand-in for the host-interface library (debug probes, DWORD I/O, FX3): a link to the
// simulated board (Stubs.Board). Only interfaces that the board has connected open.
using System;
using System.IO;
using System.Linq;
using Stubs;

namespace Intel.SSR.Services.HostInterface
{
    public enum HostInterfaceType
    {
        HOST_INTERFACE_TYPE_AUTO,
        HOST_INTERFACE_TYPE_PROBE_IPC,
        HOST_INTERFACE_TYPE_PROBE_ITP,
        HOST_INTERFACE_TYPE_PROBE_SML1PCH_1,
        HOST_INTERFACE_TYPE_DWORD_IO,
        HOST_INTERFACE_TYPE_FX3
    }

    public interface IHostInterface
    {
        HostInterfaceType GetInterfaceType();
        uint HTreadUint(ulong address);
        ulong HTreadUlong(ulong address);
        byte[] HTreadBuffer(ulong address, int size);
        void HTwriteUint(ulong address, uint value);
        byte HTIOreadByte(byte port);
        void HTIOwriteByte(byte port, byte value);
        uint ReadPciDword(byte bus, byte device, byte function, uint reg);
        void WritePciDword(byte bus, byte device, byte function, uint reg, uint value);
    }

    public static class HInterfaceFactory
    {
        /// <summary>Opens the first of the types that the board has connected; AUTO takes the board's first interface.</summary>
        public static IHostInterface OpenInterface(params HostInterfaceType[] types)
        {
            foreach (HostInterfaceType type in types)
            {
                if (type == HostInterfaceType.HOST_INTERFACE_TYPE_AUTO && Board.Interfaces.Count > 0)
                {
                    return Open(Board.Interfaces[0]);
                }
                if (Board.Interfaces.Contains(type))
                {
                    return Open(type);
                }
            }
            throw new IOException("No host interface of type " + string.Join(", ", types) + " is connected");
        }

        public static IHostInterface OpenInterface(HostInterfaceType type, object parameter)
        {
            return OpenInterface(type);
        }

        /// <summary>The debug probe connected to the board.</summary>
        public static HostInterfaceType AutoProbeTypeDiscover()
        {
            HostInterfaceType[] probes = { HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP, HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_IPC,
                                           HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_SML1PCH_1 };
            foreach (HostInterfaceType type in Board.Interfaces.Where(t => probes.Contains(t)))
            {
                return type;
            }
            throw new IOException("No debug probe is connected");
        }

        private static IHostInterface Open(HostInterfaceType type)
        {
            Board.Opens++;
            return new BoardLink(type, Board.LinkEpoch);
        }

        private sealed class BoardLink : IHostInterface
        {
            private readonly HostInterfaceType type;
            private readonly int epoch;

            public BoardLink(HostInterfaceType type, int epoch)
            {
                this.type = type;
                this.epoch = epoch;
            }

            private void Check()
            {
                if (epoch != Board.LinkEpoch || !Board.Interfaces.Contains(type))
                {
                    throw new IOException(type + " link is lost");
                }
            }

            public HostInterfaceType GetInterfaceType()
            {
                return type;
            }

            public uint HTreadUint(ulong address)
            {
                Check();
                return Board.ReadUint(address);
            }

            public ulong HTreadUlong(ulong address)
            {
                Check();
                return BitConverter.ToUInt64(Board.ReadBytes(address, 8), 0);
            }

            public byte[] HTreadBuffer(ulong address, int size)
            {
                Check();
                return Board.ReadBytes(address, size);
            }

            public void HTwriteUint(ulong address, uint value)
            {
                Check();
                Board.WriteUint(address, value);
            }

            public byte HTIOreadByte(byte port)
            {
                Check();
                return Board.ReadIoPort(port);
            }

            public void HTIOwriteByte(byte port, byte value)
            {
                Check();
                Board.IoWrites.Add(new System.Collections.Generic.KeyValuePair<byte, byte>(port, value));
            }

            public uint ReadPciDword(byte bus, byte device, byte function, uint reg)
            {
                return HTreadUint(Board.ConfigAddress(bus, device, function, reg));
            }

            public void WritePciDword(byte bus, byte device, byte function, uint reg, uint value)
            {
                HTwriteUint(Board.ConfigAddress(bus, device, function, reg), value);
            }
        }
    }
}
