// Stand-in for the PDU library: the power distribution unit on the simulated board
// (Stubs.Board.Pdu), which opens no network connection, and its configuration, read for real
// from PDU.ini in the current directory ([PDU] with IP= and Ports=, a comma list).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;
using tutilities;

namespace Intel.SSR.Services.PDU
{
    public enum PduConfigType
    {
        TypeIni
    }

    public class PduConfigData
    {
        public string IP;
        public List<int> PortNumbers;
    }

    public interface IPDUConfig
    {
        PduConfigData GetPduConfigData();
    }

    public interface IPDUInterface
    {
        void Open(string ip, string user, string password);
        /// <summary>The fields of the device plugged into one of the ports, joined with ';'.</summary>
        string GetDeviceInfo(string device, List<string> fields, List<int> ports);
    }

    public static class PDUConfigInterfaceControl
    {
        public const string IniFile = "PDU.ini";

        public static IPDUConfig GetPduConfigInterface(PduConfigType type)
        {
            return new IniConfig();
        }

        private sealed class IniConfig : IPDUConfig
        {
            public PduConfigData GetPduConfigData()
            {
                DeviceSectionTemplate pdu = SytemINIoperations.ReadIni(IniFile).First(s => s.Name == "PDU");
                return new PduConfigData()
                {
                    IP = pdu["IP"],
                    PortNumbers = pdu["Ports"].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p.Trim())).ToList()
                };
            }
        }
    }

    public static class PDUInterfaceControl
    {
        public static IPDUInterface GetPDUInterfaces()
        {
            return new BoardPdu();
        }

        public static void Close(IPDUInterface pdu)
        {
        }

        private sealed class BoardPdu : IPDUInterface
        {
            private PduUnit unit;

            public void Open(string ip, string user, string password)
            {
                if (Board.Pdu == null || Board.Pdu.Address != ip)
                {
                    throw new IOException("No PDU answers at " + ip);
                }
                if (Board.Pdu.User != user || Board.Pdu.Password != password)
                {
                    throw new UnauthorizedAccessException("The PDU refuses the log-in of " + user);
                }
                unit = Board.Pdu;
            }

            public string GetDeviceInfo(string device, List<string> fields, List<int> ports)
            {
                if (unit == null)
                {
                    throw new InvalidOperationException("The PDU is not open");
                }
                foreach (int port in ports)
                {
                    Dictionary<string, string> outlet;
                    if (unit.Outlets.TryGetValue(port, out outlet) && outlet["Name"] == device)
                    {
                        return string.Join(";", fields.Select(f => outlet[f.Trim()]));
                    }
                }
                throw new KeyNotFoundException("No port of the PDU feeds " + device);
            }
        }
    }
}
