/*
 * Checks the FRU, PSS and BLT readers against stub I2C slaves on the static Board. FRU images are
 * built in the IPMI layout: an 8-byte common header, then a board info area of 8-bit text fields.
 * They are placed on the disk-on-key, on the probe I2C bus, on SMBus, or on controller buses keyed
 * by absolute address. A record names a field by number, where 0 is the first field written, and
 * the reader returns that field's text or NR. PSS slaves hold fixed 16-byte text slots, and BLT
 * text sits on a memory slave reached next to an expander slave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intel.SSR.Common.Templates;
using Stubs;
using Xunit;

namespace Mdb.Tests
{
    public class FruPssBltTests : BoardTest
    {
        private const ulong Bar = 0xF7000000;

        /// <summary>A FRU image whose board info area holds the fields as 8-bit text.</summary>
        private static byte[] Fru(params string[] fields)
        {
            // Version 1, a length placeholder that is set below, then the fixed language and date
            // bytes of a board info area.
            List<byte> area = new List<byte>() { 1, 0, 25, 0x10, 0x20, 0x30 };
            foreach (string field in fields)
            {
                // Type/length byte: the top two bits mark 8-bit text and the low six bits hold the
                // length, so fields must stay under 64 characters.
                area.Add((byte)(0xC0 | field.Length));
                area.AddRange(Encoding.ASCII.GetBytes(field));
            }
            area.Add(0xC1);
            // Pads the area so that it plus its checksum byte is a multiple of 8. For example,
            // Maker, Board X and SN42 make 26 bytes, which are padded to 31.
            while ((area.Count + 1) % 8 != 0)
            {
                area.Add(0);
            }
            // Area length in 8-byte units, counting the checksum: 4 in that example.
            area[1] = (byte)((area.Count + 1) / 8);
            // The checksum makes all the area bytes sum to zero modulo 256.
            area.Add((byte)-area.Sum(b => b));
            // Common header: version 1, and a board area offset of 1 unit, meaning 8 bytes, so the
            // area starts right after the header. Byte 7 is the header's zero-sum checksum.
            byte[] header = { 1, 0, 0, 1, 0, 0, 0, 0 };
            header[7] = (byte)-header.Sum(b => b);
            return header.Concat(area).ToArray();
        }

        private static Slave FruEeprom(Bus bus, byte address, int addressBytes, params string[] fields)
        {
            byte[] image = Fru(fields);
            // The image is zero-padded to 1024 bytes. An image longer than 1024 bytes would give a
            // negative array size and throw.
            return bus[address] = new Slave(image.Concat(new byte[1024 - image.Length]).ToArray()) { AddressBytes = addressBytes };
        }

        private static Template1 FruRecord(string accessType, string spare1, string field)
        {
            return new Template1() { access_type = accessType, spare1 = spare1, fru_field_number = field };
        }

        [Fact]
        public void DiskOnKeyFruFieldsAreReadUnderBothNames()
        {
            var reader = Connect(Sml);
            Board.DiskOnKeyFru = Fru("Maker", "Board X", "SN42");

            // Field 1 is the second field written, Board X. Both spellings of the access type are
            // expected to reach the same reader.
            Assert.Equal("Board X", Read(reader, FruRecord("readfrufieldfromdiskonkey", "", "1")));
            Assert.Equal("SN42", Read(reader, FruRecord("read_fru_field_from_diskonkey", "", "2")));
        }

        [Fact]
        public void OneByteOffsetFruFallsFromDiskOnKeyToProbeI2cToSmbusThenNr()
        {
            var reader = Connect(Itp);
            Board.ProbeHardwareType = "XDP3";
            Board.DiskOnKeyFru = Fru("Maker", "From key");
            FruEeprom(Board.ProbeI2c, 0xA0, 1, "Maker", "From probe");
            FruEeprom(Board.Smbus, 0xA0, 1, "Maker", "From SMBus");
            Template1 record = FruRecord("frusmbusprimaryaccessonebyteoffset", "a0", "1");

            // Each source is removed in turn to show the order: disk-on-key first, then the probe
            // I2C bus, then primary SMBus, and NR when none of them holds an image.
            Assert.Equal("From key", Read(reader, record));
            Board.DiskOnKeyFru = null;
            Assert.Equal("From probe", Read(reader, record));
            Board.ProbeI2c.Clear();
            Assert.Equal("From SMBus", Read(reader, record));
            Board.Smbus.Clear();
            Assert.Equal("NR", Read(reader, record));
        }

        [Fact]
        public void TwoByteOffsetFruSkipsTheProbeI2cOfADbcProbe()
        {
            var reader = Connect(Itp);
            // With this probe type, the two-byte reader is expected to skip the probe I2C copy and
            // take the SMBus one.
            Board.ProbeHardwareType = "Intel DbC";
            FruEeprom(Board.ProbeI2c, 0xA0, 2, "Maker", "From probe");
            FruEeprom(Board.Smbus, 0xA0, 2, "Maker", "From SMBus");

            Assert.Equal("From SMBus", Read(reader, FruRecord("frudiskonkeyi2csmbusprimarytwobyteoffset", "a0", "1")));
        }

        [Fact]
        public void PrimarySmbusTwoByteFruGivesNrForAnEmptyFieldOrFieldNumber()
        {
            var reader = Connect(Sml);
            FruEeprom(Board.Smbus, 0xA0, 2, "Maker", "", "SN7");

            Assert.Equal("SN7", Read(reader, FruRecord("frusmbusprimaryaccesstwobytesoffset", "a0", "2")));
            // Field 1 was written empty, and a blank field number is no number, so both reads give
            // NR.
            Assert.Equal("NR", Read(reader, FruRecord("frusmbusprimaryaccesstwobytesoffset", "a0", "1")));
            Assert.Equal("NR", Read(reader, FruRecord("frusmbusprimaryaccesstwobytesoffset", "a0", " ")));
        }

        [Fact]
        public void SecondaryProxyFruIsReadThroughTheBridgeOfExtrabytes()
        {
            var reader = Connect(Sml);
            Bus behind = new Bus();
            FruEeprom(behind, 0xAE, 2, "Maker", "Behind the bridge");
            Board.Smbus[0xF2] = new Slave() { Behind = behind };
            Template1 record = FruRecord("frusmbussecondaryaccessproxymodetwobytesoffset", "ae", "1");
            // extrabytes begins with f2, the bridge slave whose Behind bus holds the image at
            // spare1's address ae.
            record.extrabytes = "f2;30";

            Assert.Equal("Behind the bridge", Read(reader, record));
        }

        private Template1 ControllerRecord(string accessType, string spare1, string field = "")
        {
            WriteFile("System.ini", IniDevice("Device0", "0b5a", "03", "00", "0", "F7000000"));
            Template1 record = FruRecord(accessType, spare1, field);
            record.access_device_id = "0b5a";
            record.bar = "0";
            return record;
        }

        [Fact]
        public void FruBehindTheFpgaI2cAtTheBar()
        {
            var reader = Connect(DwordIo);
            Board.ControllerI2c[Bar + 0x100] = new Bus();
            FruEeprom(Board.ControllerI2c[Bar + 0x100], 0xA0, 2, "Maker", "FPGA card");
            // The first spare1 entry is the controller's offset from the bar, putting its bus at
            // Bar + 0x100. The last entry is the FRU slave address, and 0x prefixes are accepted.
            Template1 record = ControllerRecord("fruvcdi2cdevice", "0x100;1;2;3;4;0xa0", "1");

            Assert.Equal("FPGA card", Read(reader, record));
            // Calling the two-byte method directly, with -1, is expected to give the same text.
            Assert.Equal("FPGA card", reader.FruVcdI2cDeviceTwoBytesOffset(record, -1));
        }

        [Fact]
        public void FruBehindTheVcdI2cIp()
        {
            var reader = Connect(DwordIo);
            Board.ControllerI2c[Bar + 0x200] = new Bus();
            FruEeprom(Board.ControllerI2c[Bar + 0x200], 0xA2, 2, "Maker", "VCD card");

            // This spare1 has only two entries: the controller offset from the bar, then the slave
            // address.
            Assert.Equal("VCD card", Read(reader, ControllerRecord("fru_vcd_i2c_ip", "200;a2", "1")));
        }

        [Fact]
        public void FruBehindTheFpgaI2cOfTheFx3()
        {
            var reader = Connect(DwordIo, Fx3);
            Board.ControllerI2c[0x300] = new Bus();
            FruEeprom(Board.ControllerI2c[0x300], 0xA0, 2, "Maker", "FX3 card");

            // Here the first spare1 entry is used as an absolute address, 0x300, with no
            // System.ini lookup.
            Assert.Equal("FX3 card", Read(reader, FruRecord("fx3_fpga_i2c_fru_two_bytes_offset", "300;1;2;3;4;a0", "1")));
        }

        private static Template1 Masked(Template1 record, string offset, string size, string mask, string shift)
        {
            record.offset = offset;
            record.size = size;
            record.mask = mask;
            record.shift = shift;
            return record;
        }

        [Fact]
        public void VcdI2cDeviceRegisterIsMaskedAndShiftedAndNoSpare1GivesNr()
        {
            var reader = Connect(DwordIo);
            Board.ControllerI2c[Bar + 0x100] = new Bus() { [0xD2] = new Slave(Bytes(256, i => i)) };

            Template1 record = Masked(ControllerRecord("vcdi2cdevice", "100;1;2;3;4;d2"), "10", "2", "ff00", "8");

            // The bytes 10 11 at offset 0x10 give 0x1110. Mask ff00 keeps 0x1100, and shift 8
            // gives 0x11.
            Assert.Equal("00000011", Read(reader, record));
            record.spare1 = null;
            Assert.Equal("NR", Read(reader, record));
        }

        [Fact]
        public void VcdI2cIpRegisterIsReadFromTheSecondDevice()
        {
            var reader = Connect(DwordIo);
            Board.ControllerI2c[Bar + 0x200] = new Bus() { [0xD2] = new Slave(Bytes(256, i => 255 - i)) };

            // Slave byte i holds 255 - i, so offsets 0x10 and 0x11 hold EF and EE and read as
            // 0xEEEF.
            Assert.Equal("0000eeef", Read(reader, Masked(ControllerRecord("vcd_i2c_ip", "200;d2"), "10", "2", "ffff", "0")));
        }

        [Fact]
        public void Fx3VcdI2cDeviceRegisterAMissingControllerAndAShortSpare1()
        {
            var reader = Connect(DwordIo, Fx3);
            Board.ControllerI2c[0x300] = new Bus() { [0xD2] = new Slave(Bytes(256, i => i)) };
            Template1 record = Masked(FruRecord("fx3_vcd_i2c_device", "300;1;2;3;4;d2", ""), "20", "1", "ff", "0");

            Assert.Equal("00000020", Read(reader, record));
            // No controller bus is registered at 0x400.
            record.spare1 = "400;1;2;3;4;d2";
            Assert.Equal("NR", Read(reader, record));
            // A spare1 of two entries is too short for this type, so the read gives NR even though
            // the bus exists.
            record.spare1 = "300;d2";
            Assert.Equal("NR", Read(reader, record));
        }

        private static Slave Pss(params string[] fields)
        {
            byte[] data = new byte[1024];
            for (int i = 0; i < fields.Length; i++)
            {
                // Field i fills the 16-byte slot starting at 16 * i, so longer text would run into
                // the next slot.
                Encoding.ASCII.GetBytes(fields[i]).CopyTo(data, 16 * i);
            }
            return new Slave(data);
        }

        private static Template1 PssRecord(string accessType, string field, string deviceIndex)
        {
            return new Template1() { access_type = accessType, spare1 = "a8", pss_field_number = field, device_index = deviceIndex };
        }

        [Fact]
        public void PssOverFtdiOpensTheThumbkingAdapterOfHalfThePortIndex()
        {
            var reader = Connect(Sml);
            Board.Ftdi.Add(new Adapter() { Description = "Other" });
            Board.Ftdi.Add(new Adapter() { Description = "Other" });
            Board.Ftdi.Add(new Adapter() { Description = "Thumbking", Bus = { [0xA8] = Pss("RVP", "FAB B") } });

            // BOARD_FAB is slot 1. Port indexes 0 and 1 both halve to 0 and reach the first
            // adapter with the wanted description, which is the third in the list. Index 2 halves
            // to 1, and there is no second such adapter, so the read gives NR.
            Assert.Equal("FAB B", Read(reader, PssRecord("bxt_rvp_faba_i2c_dbg_0", "BOARD_FAB", "0")));
            Assert.Equal("FAB B", Read(reader, PssRecord("bxt_rvp_fabb_i2c_dbg_0", "BOARD_FAB", "1")));
            Assert.Equal("NR", Read(reader, PssRecord("bxt_rvp_faba_i2c_dbg_0", "BOARD_FAB", "2")));
        }

        [Fact]
        public void PssOverIpcAndAnAccessTypeThatNamesNoPath()
        {
            var reader = Connect(Sml);
            Board.IpcI2c.Add(new Adapter());
            Board.IpcI2c.Add(new Adapter() { Bus = { [0xA8] = Pss("RVP", "FAB A", "SN-9") } });

            // A numeric field number picks the slot directly, so 2 gives SN-9, and device_index 1
            // picks the second IPC adapter.
            Assert.Equal("SN-9", Read(reader, PssRecord("bxt_rvp_i2c_pti", "2", "1")));
            // Unknown types give NA, so this NR shows that the upper-case name still reaches the
            // PSS reader but selects no transport.
            Assert.Equal("NR", Read(reader, PssRecord("BXT_RVP_I2C_PTI", "2", "1")));
        }

        [Fact]
        public void PssOverTheSocI2cControllerOfSystemIni()
        {
            var reader = Connect(Sml);
            WriteFile("System.ini", IniDevice("Device0", "5aac", "00", "16", "1", "FE010000"));
            Slave pss = Pss("SOC board");
            // The slave is set to two address bytes to match the two-byte-offset reader.
            pss.AddressBytes = 2;
            Board.ControllerI2c[0xFE010000] = new Bus() { [0xA8] = pss };
            // The System.ini section is chosen by the record's device and function, 16 and 1. That
            // section's bar, 0xFE010000, is where the controller bus sits, and BOARD_NAME is slot
            // 0.
            Template1 record = PssRecord("psscpusoci2ctwobyteoffset", "BOARD_NAME", "");
            record.device = "16";
            record.function = "1";
            record.speed = "FAST_MODE";

            Assert.Equal("SOC board", Read(reader, record));
        }

        [Fact]
        public void PssOverTheSocIpcI2c()
        {
            var reader = Connect(Sml);
            WriteFile("System.ini", IniDevice("Device0", "5aac", "00", "16", "1", "FE010000"));
            Slave pss = Pss("IPC board", "", "", "PN-1");
            pss.AddressBytes = 2;
            Board.IpcI2c.Add(new Adapter() { Bus = { [0xA8] = pss } });
            Template1 record = PssRecord("psssoci2ctwobyteoffset", "PART_NUMBER", "0");
            record.device = "16";
            record.function = "1";

            // PART_NUMBER is slot 3, after two empty slots.
            Assert.Equal("PN-1", Read(reader, record));
        }

        private static Template1 BltRecord(string accessType)
        {
            byte[] memory = new byte[256];
            Encoding.ASCII.GetBytes("BIOS 7.1").CopyTo(memory, 0);
            Encoding.ASCII.GetBytes("MRC 0.9").CopyTo(memory, 64);
            // spare3 names the bus TI123. spare4 gives the expander slave 0x40, and spare1 gives
            // the memory slave 0x50, which holds the BIOS text at offset 0 and the MRC text at 64.
            Board.TiExpanders["TI123"] = new Bus() { [0x40] = new Slave(new byte[8]), [0x50] = new Slave(memory) };
            return new Template1() { access_type = accessType, spare1 = "50", spare3 = "TI123", spare4 = "40" };
        }

        [Fact]
        public void BltDataGivesTheFieldOfBltFieldAndNrForANameThatIsNoField()
        {
            var reader = Connect(Sml);
            Template1 record = BltRecord("read_blt_data");
            record.blt_field = "MRC_VERSION";

            Assert.Equal("MRC 0.9", Read(reader, record));
            // The read leaves 6 in byte 1 of the expander slave, and the test checks this.
            Assert.Equal(6, Board.TiExpanders["TI123"][0x40].Data[1]);
            record.blt_field = "ME_VERSION";
            // ME_VERSION is not a field this reader knows, so the read gives NR.
            Assert.Equal("NR", Read(reader, record));
        }

        [Fact]
        public void BltDataGenericJoinsTheFieldsOfCommentsWithNrForAnEmptyOne()
        {
            var reader = Connect(Sml);
            Template1 record = BltRecord("read_blt_data_generic");
            // Both ',' and ';' separate names in comments, and the results are joined with ';' in
            // the same order. bios_date has no text here, so it gives NR.
            record.comments = "bios_version,bios_date;mrc_version";

            Assert.Equal("BIOS 7.1;NR;MRC 0.9", Read(reader, record));
        }
    }
}
