// Stand-in for the XDP (ITP probe) wrapper and the target-topology and bit-data types it hands
// out: the probe's view of the simulated board's cores and uncores (Stubs.Board).
using System.Collections.Generic;
using System.IO;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Services.TargetTopology;
using Intel.SSR.Services.HostInterface;
using Stubs;

namespace Intel.DAL.Services.TargetTopology
{
    /// <summary>A core or uncore of the target: its registers and its fuses (group, then field).</summary>
    public class LNode
    {
        public Dictionary<uint, ulong> Registers = new Dictionary<uint, ulong>();
        public Dictionary<string, Dictionary<string, uint>> LogicalFuses = new Dictionary<string, Dictionary<string, uint>>();
        public Dictionary<string, Dictionary<string, uint>> PhysicalFuses = new Dictionary<string, Dictionary<string, uint>>();
    }
}

namespace Intel.DAL.Common.BinaryUtilities
{
    public class BitData
    {
        public uint[] Data;
    }
}

namespace Intel.SSR.Wrappers.XDPWrapper
{
    public class ITP2commands
    {
        public List<LNode> LCores
        {
            get { Check(); return Board.Cores; }
        }

        public List<LNode> LUncores
        {
            get { Check(); return Board.Uncores; }
        }

        private static void Check()
        {
            if (!Board.Interfaces.Contains(HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP))
            {
                throw new IOException("No ITP probe is connected");
            }
        }

        private static ulong Register(LNode node, uint reg)
        {
            Check();
            ulong value;
            if (!node.Registers.TryGetValue(reg, out value))
            {
                throw new IOException(string.Format("Register {0:x} does not answer", reg));
            }
            return value;
        }

        private static List<BitData> Fuses(Dictionary<string, Dictionary<string, uint>> groups, string group, List<string> fields)
        {
            Check();
            Dictionary<string, uint> groupFuses;
            if (!groups.TryGetValue(group, out groupFuses))
            {
                throw new KeyNotFoundException("No fuse group " + group);
            }
            List<BitData> data = new List<BitData>();
            foreach (string field in fields)
            {
                data.Add(new BitData() { Data = new[] { groupFuses[field] } });
            }
            return data;
        }

        public void Initialize()
        {
            Check();
        }

        public void Unlock()
        {
            Check();
            Board.CpuUnlocked = true;
        }

        public uint ReadCRB32(LNode core, uint reg)
        {
            return (uint)Register(core, reg);
        }

        public uint ReadUCRB32(LNode uncore, uint reg)
        {
            return (uint)Register(uncore, reg);
        }

        public ulong ReadUCRB64(LNode uncore, uint reg)
        {
            return Register(uncore, reg);
        }

        public List<BitData> FuseReadLogical(LNode node, string group, List<string> fields)
        {
            return Fuses(node.LogicalFuses, group, fields);
        }

        public List<BitData> FuseReadPhysical(LNode node, string group, List<string> fields)
        {
            return Fuses(node.PhysicalFuses, group, fields);
        }

        public string GetXDPSerialNumber()
        {
            Check();
            return Board.ProbeSerialNumber;
        }

        public string GetHardwareType()
        {
            Check();
            return Board.ProbeHardwareType;
        }
    }
}
