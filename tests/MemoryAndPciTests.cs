/*
 * Checks reads of memory, PCI config space, I/O ports and BIOS data, and how the reader picks,
 * reuses and reopens host interfaces. Values are placed with Board.WriteBytes, SetPciDword and
 * SetIoPort. Register reads here take size bytes little-endian, apply the mask with and, shift
 * right by shift, and print eight lowercase hex digits.
 */
using System.Linq;
using System.Text;
using Intel.SSR.Common.Templates;
using Intel.SSR.DataBase.Mdb;
using Intel.SSR.Services.HostInterface;
using Stubs;
using Xunit;

namespace Mdb.Tests
{
    public class MemoryAndPciTests : BoardTest
    {
        private static Template1 Register(string accessType, string offset, string size, string mask, string shift)
        {
            return new Template1() { access_type = accessType, offset = offset, size = size, mask = mask, shift = shift };
        }

        [Fact]
        public void ConstMemoryMasksAndShiftsSizeBytes()
        {
            var reader = Connect(DwordIo);
            Board.WriteBytes(0xFED40000, 0x34, 0x12, 0x99);

            // The bytes 34 12 give 0x1234. Mask ff00 keeps 0x1200, and shift 8 gives 0x12.
            Assert.Equal("00000012", Read(reader, Register("const_memory", "0xFED40000", "2", "ff00", "8")));
        }

        [Fact]
        public void MemoryReadsAtTheBarOfEachCard()
        {
            var reader = Connect(DwordIo);
            WriteFile("System.ini", IniDevice("Device0", "1533", "04", "00", "0", "F8000000")
                .Concat(IniDevice("Device1", "1533", "03", "00", "0", "F7000000")).ToArray());
            Board.WriteBytes(0xF7000010, 0x11, 0x11, 0x11, 0x11);
            Board.WriteBytes(0xF8000010, 0x22, 0x22, 0x22, 0x22);
            Template1 record = Register("memory", "10", "4", "ffffffff", "0");
            record.access_device_id = "1533";
            record.access_vendor_id = "8086";
            record.bar = "0";
            record.total_devices_on_card = "1";
            record.device_relative_location = "0";

            // Index 0 reaches the bus-03 card at 0xF7000000 and index 1 the bus-04 card, although
            // Device0 is the bus-04 one. Without an index, the read takes Device0.
            Assert.Equal("11111111", reader.ReadTemplate1(record, 0, Log, null));
            Assert.Equal("22222222", reader.ReadTemplate1(record, 1, Log, null));
            Assert.Equal("22222222", Read(reader, record));
            record.access_device_id = "1534";
            // No System.ini device has id 1534, so the read gives NR.
            Assert.Equal("NR", Read(reader, record));
        }

        [Fact]
        public void Fx3ReadsAnAbsoluteOffsetOverTheFx3()
        {
            var reader = Connect(DwordIo);
            Board.WriteBytes(0x40, 0xCD, 0xAB);
            Template1 record = Register("fx3", "40", "2", "ffff", "0");

            // The fx3 type needs the Fx3 interface on the board even though the reader requests
            // DwordIo, and offset 0x40 is an absolute address.
            Assert.Equal("NR", Read(reader, record));
            Board.Interfaces.Add(Fx3);
            Assert.Equal("0000abcd", Read(reader, record));
        }

        [Fact]
        public void ConfigReadsTheRecordsFunctionThroughTheProbeThatAutoDiscoveryFinds()
        {
            var reader = Connect(DwordIo, Ipc);
            Board.SetPciDword(0, 0x1F, 3, 0x10, 0xA1B2C3D4);
            Template1 record = Register("config", "10", "", "ffff0000", "16");
            record.bus = "0";
            record.device = "1f";
            record.function = "3";

            // Bus 0, device 1f and function 3 come from the record. The dword 0xA1B2C3D4 with mask
            // ffff0000 and shift 16 gives 0xA1B2.
            Assert.Equal("0000a1b2", Read(reader, record));
            // The reader requested DwordIo, but the Ipc interface that discovery found replaces
            // the first requested entry.
            Assert.Equal(Ipc, reader.RequestedHInterface[0]);
        }

        [Fact]
        public void ConfigTakesBusDeviceFunctionFromSystemIniWhenTheRecordHasNone()
        {
            var reader = Connect(Itp);
            WriteFile("System.ini", IniDevice("Device0", "1533", "05", "02", "1", "F7000000"));
            Board.SetPciDword(5, 2, 1, 0, 0x15338086);
            Template1 record = Register("config", "0", "", "ffffffff", "0");
            record.access_device_id = "0x1533";

            // With no bus, device or function in the record, they come from the System.ini section
            // whose DeviceId matches, and the 0x prefix on the id still matches 1533.
            Assert.Equal("15338086", Read(reader, record));
            record.access_device_id = "1534";
            Assert.Equal("NR", Read(reader, record));
        }

        [Fact]
        public void MrcRevisionIsReadAtTheHostBridgeBasePlus5034()
        {
            var reader = Connect(Itp);
            Board.SetPciDword(0, 0, 0, 0x48, 0xFED10001);
            Board.WriteBytes(0xFED15034, 0x07, 0x00, 0x0D, 0x02);

            // Dword 0x48 of bus 0, device 0, function 0 holds 0xFED10001. The expected result
            // shows the base is taken with its low bit cleared, 0xFED10000, plus 0x5034.
            Assert.Equal("020d0007", Read(reader, new Template1() { access_type = "read_bios_mrc_revision" }));
        }

        [Fact]
        public void BiosVersionIsPickedAfterTheMarkerFoundDownwardInMemory()
        {
            var reader = Connect(Itp);
            Template1 record = new Template1() { access_type = "read_bios_version_by_memory_search" };
            Assert.Equal("NR", Read(reader, record));

            // The marker sits three 0x400 steps below 0xFFFFFC04, at 0xFFFFF004. The earlier read,
            // with no marker anywhere, gave NR.
            ulong marker = 0xFFFFFC04 - 3 * 0x400;
            Board.WriteBytes(marker, Encoding.ASCII.GetBytes("$IBIOSI$"));
            byte[] text = new byte[64];
            // The version text is picked one character at each of these offsets within the 64
            // bytes after the marker.
            int[] picked = { 0, 26, 28, 30, 32, 38, 40 };
            for (int i = 0; i < picked.Length; i++)
            {
                text[picked[i]] = (byte)"X123D05"[i];
            }
            Board.WriteBytes(marker + 8, text);

            Assert.Equal("X123D05", Read(reader, record));
        }

        private static void PlatformConfig(ulong address, string xml)
        {
            Board.WriteBytes(address, Encoding.ASCII.GetBytes("$PLTCFG$"));
            if (xml != null)
            {
                // A four-byte length in the machine's byte order follows the marker, then the XML
                // text. With no XML, only the marker is written.
                Board.WriteBytes(address + 8, System.BitConverter.GetBytes(xml.Length));
                Board.WriteBytes(address + 12, Encoding.UTF8.GetBytes(xml));
            }
        }

        [Fact]
        public void PlatformConfigGivesTheSvBiosVersionBeforeTheBiosOne()
        {
            var reader = Connect(Itp);
            PlatformConfig(0xFFF80000, "<PLTCFG><BIOS VERSION=\"1.0\"/><SVBIOS VERSION=\"2.0\"/></PLTCFG>");

            // With both BIOS and SVBIOS present, the SVBIOS version is returned.
            Assert.Equal("2.0", Read(reader, new Template1() { access_type = "bios_version_plt_cfg_xml_sv" }));
        }

        [Fact]
        public void PlatformConfigWithCliFallbackGivesTheCpuSvBiosVersionFirst()
        {
            var reader = Connect(Itp);
            PlatformConfig(0xFF100000, "<PLTCFG><SVBIOS VERSION=\"2.0\"/><CPUSVBIOS VERSION=\"3.1\"/></PLTCFG>");

            // This type is expected to find the block at 0xFF100000 and to prefer CPUSVBIOS over
            // SVBIOS.
            Assert.Equal("3.1", Read(reader, new Template1() { access_type = "biosversionpltcfgxmlsv_biosversioncliaccess" }));
        }

        [Fact]
        public void PlatformConfigWithoutASizeGivesNr()
        {
            var reader = Connect(Itp);
            PlatformConfig(0xFFF80000, null);

            Assert.Equal("NR", Read(reader, new Template1() { access_type = "bios_version_plt_cfg_xml_sv" }));
        }

        [Fact]
        public void KscRevisionWaitsForTheStatusThenReadsMsbAndLsb()
        {
            var reader = Connect(Sml);
            // Port 0x66 returns 2, 2 and then 0, so the status clears on the third read. Port 0x62
            // then returns 3 and 5.
            Board.SetIoPort(0x66, 2, 2, 0);
            Board.SetIoPort(0x62, 3, 5);

            // MSB 3 and LSB 5 format as 3.05, with the LSB printed as two digits.
            Assert.Equal("3.05", Read(reader, new Template1() { access_type = "ksc_revision", offset = "66", sub_offset = "62" }));
            // The byte 0x90 must have been written to port 0x66 once the status cleared.
            Assert.Contains(new System.Collections.Generic.KeyValuePair<byte, byte>(0x66, 0x90), Board.IoWrites);
        }

        [Fact]
        public void KscWhoseStatusNeverClearsGivesNrAndWritesNothing()
        {
            var reader = Connect(Sml);
            Board.SetIoPort(0x66, 2);
            Board.SetIoPort(0x62, 3, 5);

            Assert.Equal("NR", Read(reader, new Template1() { access_type = "ksc_revision", offset = "66", sub_offset = "62" }));
            // With the status held at 2, the wait gives up without any command being written.
            Assert.Empty(Board.IoWrites);
        }

        [Fact]
        public void AnOpenInterfaceIsReusedAndReopenedWhenItsCheckReadFails()
        {
            var reader = Connect(Itp);
            Board.WriteBytes(0x1000, 0xEF, 0xBE);
            Template1 record = Register("const_memory", "1000", "2", "ffff", "0");

            Assert.Equal("0000beef", Read(reader, record));
            Assert.Equal("0000beef", Read(reader, record));
            // The second read reuses the interface that is already open.
            Assert.Equal(1, Board.Opens);
            Board.DropLinks();
            Assert.Equal("0000beef", Read(reader, record));
            // After DropLinks the check read fails, so the interface is opened a second time.
            Assert.Equal(2, Board.Opens);
        }

        [Fact]
        public void TheRequestedInterfaceIsTheOneRead()
        {
            Board.Interfaces.Add(DwordIo);
            Board.WriteBytes(0x1000, 0x5A);
            Template1 record = Register("const_memory", "1000", "1", "ff", "0");
            var reader = new MDBReaderWriter(Log, Itp);

            // Only DwordIo is on the board, so requesting Itp gives NR.
            Assert.Equal("NR", Read(reader, record));
            reader.SetRequestedHInterface(DwordIo);
            Assert.Equal("0000005a", Read(reader, record));
            var given = new MDBReaderWriter(HInterfaceFactory.OpenInterface(DwordIo), Log);
            Assert.Equal("0000005a", given.ReadTemplate1(record, Log, null));
            // The test expects two opens in all, across the switch to DwordIo and the factory
            // call.
            Assert.Equal(2, Board.Opens);
        }
    }
}
