/*
 * Tests how the reader turns register, fuse, MSR, probe-identity and lab-device records into
 * strings, using a stub board. Tests seed the shared Board (cores, uncores, fuses, MSRs, probe and
 * debug-port identity, Intec, DevaSys, USB and PDU data) or write files, connect through
 * interfaces from BoardTest, and compare what ReadTemplate1 returns. Register results are hex
 * strings padded to the access width, identity fields come back as text, "NR" marks a read with no
 * answer and "NA" a read with no value. Several tests change Board or the record between asserts,
 * so the order of asserts matters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Intel.DAL.Services.TargetTopology;
using Intel.Ipc;
using Intel.SSR.Common.Templates;
using Intel.SSR.Data.Intec;
using Intel.SSR.Services.USBController;
using Stubs;
using Xunit;

namespace Mdb.Tests
{
    public class ProbeAndLabTests : BoardTest
    {
        /// <summary>
        /// Builds a register record from hex text; shift defaults to "0", so mask alone selects the
        /// bits.
        /// </summary>
        private static Template1 Register(string accessType, string offset, string mask, string shift = "0")
        {
            return new Template1() { access_type = accessType, offset = offset, mask = mask, shift = shift };
        }

        [Fact]
        public void CrReadsTheFirstCoreAndUcrbTheUncoreOfExtra()
        {
            var reader = Connect(Itp);
            // The first core holds offset 0x10, the register that the "cr" record reads in the
            // first assert.
            Board.Cores.Add(new LNode() { Registers = { [0x10] = 0xAABBCCDD } });
            Board.Uncores.Add(new LNode() { Registers = { [0x20] = 0x11111111 } });
            // The second uncore is the one read with index 1, so its values, not the first
            // uncore's 0x11111111, must appear in the results.
            Board.Uncores.Add(new LNode() { Registers = { [0x20] = 0x12345678, [0x28] = 0x0102030405060708 } });

            // 0xAABBCCDD masked with 0x00FFFF00 is 0x00BBCC00, and shifting right by 8 gives
            // 0xBBCC, padded to eight digits. The first core is read even though index 1 is
            // passed.
            Assert.Equal("0000bbcc", Read(reader, Register("cr", "10", "00ffff00", "8"), 1));
            // 0x12345678 & 0xFFFF gives 0x5678 from the second uncore, which shows that index 1
            // picks the uncore.
            Assert.Equal("00005678", Read(reader, Register("ucrb", "20", "ffff"), 1));
            // The 64-bit variant pads to sixteen digits: 0x0102030405060708 masked by the upper 32
            // bits and shifted by 32 gives 0x01020304.
            Assert.Equal("0000000001020304", Read(reader, Register("ucrb64", "28", "ffffffff00000000", "32"), 1));
        }

        [Fact]
        public void FusesAreReadUnderTheFirstGroupNameThatAnswers()
        {
            var reader = Connect(Itp);
            LNode uncore = new LNode();
            // Logical and physical tables hold different values under the same group and name, so
            // each assert shows which table the access type chose.
            uncore.LogicalFuses["pcu_fuses"] = new Dictionary<string, uint>() { ["core_count"] = 0x1C };
            uncore.PhysicalFuses["pcu_fuses"] = new Dictionary<string, uint>() { ["core_count"] = 0x2C };
            Board.Uncores.Add(uncore);
            Template1 record = Register("fusereadlogical", "", "ff");
            record.comments = "core_count";
            // spare3 lists group names split by ';', with a space allowed after it. punit_fuses is
            // absent, so the read falls through to pcu_fuses, and comments names the fuse inside
            // it.
            record.spare3 = "punit_fuses; pcu_fuses";

            // 0x1C & 0xFF stays 0x1C, read from the logical table.
            Assert.Equal("0000001c", Read(reader, record, 0));
            record.access_type = "fusereadphysical";
            Assert.Equal("0000002c", Read(reader, record, 0));
            record.spare3 = "punit_fuses;fuses";
            // Neither listed group exists, so no group answers and the result is NR.
            Assert.Equal("NR", Read(reader, record, 0));
        }

        [Fact]
        public void MsrIsReadThroughTheRequestedProbe()
        {
            var reader = Connect(Itp);
            // Leaves Ipc as the only interface, while the reader is still connected through Itp.
            Board.Interfaces.Remove(Itp);
            Board.Interfaces.Add(Ipc);
            Board.Msrs[0x1A2] = 0x0000000000640A00;
            Template1 record = Register("msr", "1a2", "ff0000", "16");

            // Before the requested interface is set, the MSR read gets no answer.
            Assert.Equal("NR", Read(reader, record));
            reader.SetRequestedHInterface(Ipc);
            // 0x640A00 & 0xFF0000 is 0x640000, and shifting by 16 gives 0x64, padded to sixteen
            // digits for an MSR.
            Assert.Equal("0000000000000064", Read(reader, record));
        }

        [Fact]
        public void MsrAboveSixteenBitsIsReadAtItsFullAddress()
        {
            var reader = Connect(Itp);
            Board.Msrs[0xC0000080] = 0xD01;
            // 0x80 is the low part of 0xC0000080, so a read that cut the address would return 5
            // rather than 0xD01.
            Board.Msrs[0x80] = 0x5;

            Assert.Equal("0000000000000d01", Read(reader, Register("msr", "C0000080", "ffffffffffffffff")));
        }

        [Fact]
        public void ItpIdentityAndAnAllZeroSerialNumber()
        {
            var reader = Connect(Itp);
            Board.ProbeHardwareType = "XDP3";
            Board.ProbeSerialNumber = "00A1B2";

            // Leading zeros alone do not void a serial; "00A1B2" is returned as given.
            Assert.Equal("00A1B2", Read(reader, new Template1() { access_type = "itp_serial_number" }));
            Assert.Equal("XDP3", Read(reader, new Template1() { access_type = "itp_hardware_type" }));
            // A serial made only of zeros reads as NR.
            Board.ProbeSerialNumber = "0000";
            Assert.Equal("NR", Read(reader, new Template1() { access_type = "itp_serial_number" }));
        }

        [Fact]
        public void LtbIdentityComesFromTheDebugPort()
        {
            var reader = Connect(Ipc);
            // The serial is padded with spaces, and the first assert shows they are trimmed.
            Board.DebugPort = new DebugPortInfo() { SerialNum = " LTB77 ", SwRevision = "1.2", FwRevision = "3.4", Type = "CCA" };

            Assert.Equal("LTB77", Read(reader, new Template1() { access_type = "ltb_serial_number" }));
            Assert.Equal("1.2", Read(reader, new Template1() { access_type = "ltb_software_revision" }));
            Assert.Equal("3.4", Read(reader, new Template1() { access_type = "ltb_frimware_revision" }));
            Assert.Equal("CCA", Read(reader, new Template1() { access_type = "ltb_hardware_type" }));
        }

        /// <summary>
        /// Reads an Intec field on card 0. A child of -1 addresses the parent device, and 0 or more
        /// addresses that child of the parent.
        /// </summary>
        private string Intec(Intel.SSR.DataBase.Mdb.MDBReaderWriter reader, string accessType, int child)
        {
            return reader.ReadTemplate1(new Template1() { access_type = accessType }, 0, child, Log, null);
        }

        [Fact]
        public void IntecFieldsOfAParentAndOfItsChild()
        {
            var reader = Connect(Sml);
            // Before any Intec device exists, the name read gives NA rather than NR.
            Assert.Equal("NA", Intec(reader, "intec_device_name", -1));
            Board.Intec.Add(new IntecDevice()
            {
                DeviceType = "Hub", DeviceOperationMode = "SSR", Name = "Parent", FwBundleVersion = "5.0.1", SerialNumber = "INT-1", IsThConnected = true,
                Childs = { new IntecChildDevice() { DeviceType = "Port", DeviceOperationMode = "FWUpdate", Name = "Child", Version = "2.2" } }
            });

            Assert.Equal("Hub;SSR;Parent;5.0.1;True", string.Join(";", Intec(reader, "intec_device_type", -1), Intec(reader, "intec_device_mode", -1),
                Intec(reader, "intec_device_name", -1), Intec(reader, "intec_device_version", -1), Intec(reader, "intec_device_isthconnected", -1)));
            // The child never sets IsThConnected, so its default false is printed as "False".
            Assert.Equal("Port;FWUpdate;Child;2.2;False", string.Join(";", Intec(reader, "intec_device_type", 0), Intec(reader, "intec_device_mode", 0),
                Intec(reader, "intec_device_name", 0), Intec(reader, "intec_device_version", 0), Intec(reader, "intec_device_isthconnected", 0)));
            Assert.Equal("INT-1", Intec(reader, "intec_serial_number", -1));
            // parent_serial_number read for a child returns its parent's serial.
            Assert.Equal("INT-1", Intec(reader, "parent_serial_number", 0));
        }

        [Fact]
        public void IntecSerialIsReadFromTheCardsParentAndHandedToItsChild()
        {
            var reader = Connect(Sml);
            Board.Intec.Add(new IntecDevice() { SerialNumber = "ISN-A" });
            Board.Intec.Add(new IntecDevice() { SerialNumber = "ISN-B", Childs = { new IntecChildDevice() } });

            // Card 1 selects the second Intec device, so its serial wins over ISN-A for both the
            // parent read and the child read.
            Assert.Equal("ISN-B", reader.ReadTemplate1(new Template1() { access_type = "intec_serial_number" }, 1, -1, Log, null));
            Assert.Equal("ISN-B", reader.ReadTemplate1(new Template1() { access_type = "parent_serial_number" }, 1, 0, Log, null));
        }

        [Fact]
        public void PowerSplitterSerialOfTheCardAndACardPastTheList()
        {
            var reader = Connect(Sml);
            Board.PowerSplitters.AddRange(new[] { "BW-1", "BW-2" });

            // This overload takes a card index and no child. Card 1 maps to the second list entry.
            Assert.Equal("BW-2", reader.ReadTemplate1(new Template1() { access_type = "bellwin_ps_sn" }, 1, Log, null));
            // Card 2 is past the two-entry list, so the read gives NR instead of failing.
            Assert.Equal("NR", reader.ReadTemplate1(new Template1() { access_type = "bellwin_ps_sn" }, 2, Log, null));
        }

        [Fact]
        public void DevaSysSerialAndHeatsinkBit()
        {
            var reader = Connect(Itp);
            Template1 heatsink = new Template1() { access_type = "devasys_getheatsink" };
            // With no DevaSys adapter, the heatsink read gives NR.
            Assert.Equal("NR", Read(reader, heatsink));
            // The slave at 0x80 starts with byte 0x40, which gives a heatsink bit of 1 in the
            // asserts below.
            Board.DevaSys.Add(new Adapter() { Serial = "DS-3", Bus = { [0x80] = new Slave(0x40) } });

            Assert.Equal("DS-3", reader.ReadTemplate1(new Template1() { access_type = "devasys_sn" }, 0, Log, null));
            Assert.Equal("00000001", Read(reader, heatsink));
            // The reads before this line leave the board's CPU unlocked.
            Assert.True(Board.CpuUnlocked);
            // 0xBF is the complement of 0x40: it clears just the bit that 0x40 set and sets all
            // others, so the result 0 shows that only that bit counts.
            Board.DevaSys[0].Bus[0x80].Data[0] = 0xBF;
            Assert.Equal("00000000", Read(reader, heatsink));
        }

        [Fact]
        public void TtkSerialIsTheRunThatStartsWithComments()
        {
            var reader = Connect(Sml);
            Board.UsbDevices.Add(@"USB\VID_0403&PID_6001\ttk00917&0 FTDI");

            // The serial is the run in the device string that starts with comments "ttk", ending
            // before '&', and it is returned in upper case: "ttk00917" becomes "TTK00917".
            Assert.Equal("TTK00917", reader.ReadTemplate1(new Template1() { access_type = "ttk_sn", comments = "ttk" }, 0, Log, null));
        }

        [Fact]
        public void UsbControllerDataJoinsThePortCounts()
        {
            var reader = Connect(Sml);
            Board.UsbController = new USBControllerData() { USB2PortsTotalNumber = 14, USB2EnabledPortsNumber = 12, USB3PortsTotalNumber = 10, USB3EnabledPortsNumber = 6 };

            // The four counts are joined with ';', USB2 total and enabled first, then USB3 total
            // and enabled.
            Assert.Equal("14;12;10;6", Read(reader, new Template1() { access_type = "read_usb_controller_data" }));
        }

        [Fact]
        public void PduDataOfTheDeviceOnTheConfiguredPortsAndAMissingPassword()
        {
            var reader = Connect(Sml);
            // The ini lists ports 3 and 4. Outlets 1 and 4 are both named "SUT", so only the port
            // list decides that outlet 4 is the one read.
            WriteFile("PDU.ini", "[PDU]", "IP=127.0.0.1", "Ports=3,4");
            Board.Pdu = new PduUnit() { Address = "127.0.0.1", User = "lab", Password = "s3cret" };
            Board.Pdu.Outlets[1] = new Dictionary<string, string>() { ["Name"] = "SUT", ["Power"] = "1W" };
            Board.Pdu.Outlets[4] = new Dictionary<string, string>() { ["Name"] = "SUT", ["Power"] = "95W", ["Current"] = "0.4A" };
            // spare2 holds the user, spare3 the Base64 of the password, spare4 the outlet name,
            // and arguments the outlet fields to return, in order.
            Template1 record = new Template1() { access_type = "read_pdu_data", spare2 = "lab", spare3 = Convert.ToBase64String(Encoding.UTF8.GetBytes("s3cret")),
                                                 spare4 = "SUT", arguments = "Power;Current" };

            // Only outlet 4's Power and Current are returned, joined by ';'. Outlet 1's "1W" is
            // skipped.
            Assert.Equal("95W;0.4A", Read(reader, record));
            record.spare3 = "";
            // An empty encoded password makes the read give NR.
            Assert.Equal("NR", Read(reader, record));
        }

        /// <summary>
        /// Writes the script lines to script.py and points the record at it. Each call replaces the
        /// same file.
        /// </summary>
        private static Template1 Python(string accessType, params string[] script)
        {
            WriteFile("script.py", script);
            return new Template1() { access_type = accessType, file_path = "script.py" };
        }

        [Fact]
        public void PythonScriptGivesItsLastDollarLineWithItsArguments()
        {
            var reader = Connect(Sml);
            // "$$first" comes before the last "$$" line and "done" has no prefix, so only the last
            // "$$" line is taken, without its "$$".
            Template1 record = Python("python_script", "import sys", "print('$$first')", "print('$$' + '-'.join(sys.argv[1:]))", "print('done')");
            // The arguments split on spaces, reach the script as argv, and are joined with '-' to
            // give "a-b".
            record.python_arguments = "a b";

            Assert.Equal("a-b", Read(reader, record));
        }

        [Fact]
        public void Ddr4SpdBytesPythonAndAScriptWithoutADollarLine()
        {
            var reader = Connect(Sml);

            Assert.Equal("0a0b", Read(reader, Python("read_ddr4_spd_bytes_python", "print('$$0a0b')")));
            // The same output without a "$$" prefix gives NR.
            Assert.Equal("NR", Read(reader, Python("read_ddr4_spd_bytes_python", "print('0a0b')")));
        }

        [Fact]
        public void PythonVersionWhoseInterpreterIsNotThereGivesNr()
        {
            var reader = Connect(Sml);
            Template1 record = Python("python_script", "print('$$1')");
            // An interpreter version that is not installed makes the read give NR rather than
            // throw.
            record.python_version = "Python99";

            Assert.Equal("NR", Read(reader, record));
        }
    }
}
