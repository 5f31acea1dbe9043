/*
 * Checks the EEPROM readers and writers against stub controllers on the static Board.
 * Register-driven types find their device by access_device_id in System.ini. They take register
 * offsets from a ModulsDB.xml record or from spare1 and add them to the device's bar, which is
 * 0xF7000000 in these System.ini files. The stub placed at those absolute addresses serves its
 * Contents. SMBus types instead address slaves on Board.Smbus, behind a bridge named in
 * extrabytes, or on an adapter chosen by the extra argument, and a write that reaches no slave is
 * expected to throw.
 */
using System;
using System.Linq;
using Intel.SSR.Common.Templates;
using Stubs;
using Xunit;

namespace Mdb.Tests
{
    public class EepromTests : BoardTest
    {
        private const ulong Bar = 0xF7000000;

        /// <summary>
        /// Every record uses devid 0x8111, the devid that the module records are keyed by. With
        /// mask ffffffff and shift 0, the value is left as read unless a test passes its own mask.
        /// </summary>
        private static Template1 Record(string accessType, string offset, string size, string mask = "ffffffff")
        {
            return new Template1() { access_type = accessType, devid = "0x8111", offset = offset, size = size, mask = mask, shift = "0" };
        }

        private static void Modules(string record)
        {
            // Each call replaces the whole file, so it holds exactly one module record afterwards.
            WriteFile("ModulsDB.xml", "<ModulsDB>", record, "</ModulsDB>");
        }

        private static EepromController Controller(ulong control, ulong data, params byte[] contents)
        {
            // The stub answers only at these absolute control and data addresses, so they must
            // equal the bar plus the offsets the record names.
            EepromController controller = new EepromController(control, data, contents);
            Board.Devices.Add(controller);
            return controller;
        }

        private static byte[] Image(int offset, params byte[] bytes)
        {
            // Puts the bytes at the given offset and pads 16 zero bytes after them, so reads past
            // the last given byte see zeros.
            return new byte[offset].Concat(bytes).Concat(new byte[16]).ToArray();
        }

        [Fact]
        public void Type1ReadsThroughTheRecordsRegistersAndKeepsSizeBytes()
        {
            var reader = Connect(DwordIo);
            WriteFile("System.ini", IniDevice("Device0", "8111", "03", "00", "0", "F7000000"));
            Modules("<Type1 devid=\"8111\" access_device_id=\"8111\" bar=\"0\" Contol_reg=\"100\" Data_reg=\"104\" />");
            EepromController eeprom = Controller(Bar + 0x100, Bar + 0x104, Image(8, 0x34, 0x12, 0x78, 0x56));

            // At offset 8 with size 2, the bytes 34 12 give 0x1234.
            Assert.Equal("00001234", Read(reader, Record("type1", "8", "2")));
            eeprom.Contents = Image(8, 0, 0, 0x34, 0x12);
            Assert.Equal("00003412", Read(reader, Record("type1", "8", "2")));
            eeprom.Contents = Image(8, 0xFF, 0xFF, 0xFF, 0xFF);
            // Both all-FF contents and empty contents are expected to read as NR rather than as a
            // value.
            Assert.Equal("NR", Read(reader, Record("type1", "8", "4")));
            eeprom.Contents = new byte[0];
            Assert.Equal("NR", Read(reader, Record("type1", "8", "4")));
        }

        [Fact]
        public void Type1RecordWithOtherRegistersMissingRecordAndMissingDevice()
        {
            var reader = Connect(DwordIo);
            WriteFile("System.ini", IniDevice("Device0", "8111", "03", "00", "0", "F7000000"));
            Modules("<Type1 devid=\"8111\" access_device_id=\"8111\" bar=\"0\" Contol_reg=\"200\" Data_reg=\"204\" />");
            Controller(Bar + 0x100, Bar + 0x104, Image(8, 0x34, 0x12, 0x78, 0x56));

            // The record names registers at 0x200 and 0x204, where no controller sits, so the read
            // gives NR. type2 finds no Type2 record and gives NA. After the rewrite the registers
            // match, but 8112 is in no System.ini section, so the read gives NR again.
            Assert.Equal("NR", Read(reader, Record("type1", "8", "4")));
            Assert.Equal("NA", Read(reader, Record("type2", "8", "4")));
            Modules("<Type1 devid=\"8111\" access_device_id=\"8112\" bar=\"0\" Contol_reg=\"100\" Data_reg=\"104\" />");
            Assert.Equal("NR", Read(reader, Record("type1", "8", "4")));
        }

        [Fact]
        public void Type2ReadsADwordBehindItsControlRegister()
        {
            var reader = Connect(DwordIo);
            WriteFile("System.ini", IniDevice("Device0", "8311", "03", "00", "0", "F7000000"));
            Modules("<Type2 devid=\"8111\" access_device_id=\"8311\" bar=\"0\" Contol_reg=\"100\" />");
            // Type2 names only a control register, and the stub's data register is placed at
            // control plus 4.
            Controller(Bar + 0x100, Bar + 0x104, Image(4, 0x01, 0x02, 0x03, 0x04));

            // The dword at offset 4 is 0x04030201. Mask 00ffff00 keeps 0x00030200, and shift 0
            // leaves it unchanged.
            Assert.Equal("00030200", Read(reader, Record("type2", "4", "4", "00ffff00")));
        }

        [Fact]
        public void Type3ReadsSizeBytesTheFirstRightmost()
        {
            var reader = Connect(DwordIo);
            WriteFile("System.ini", IniDevice("Device0", "8311", "03", "00", "0", "F7000000"));
            Modules("<Type3 devid=\"8111\" access_device_id=\"8311\" bar=\"0\" Contol_reg=\"6c\" />");
            Controller(Bar + 0x6C, Bar + 0x70, Image(4, 0x12, 0x34, 0x56));

            // The three bytes 12 34 56, taken with the first byte as the lowest, give 0x563412.
            Assert.Equal("00563412", Read(reader, Record("type3", "4", "3")));
        }

        private static SequencedEepromController Type4Device(params byte[] contents)
        {
            WriteFile("System.ini", IniDevice("Device0", "5a5a", "03", "00", "0", "F7000000"));
            Modules("<Type4 devid=\"8111\" access_device_id=\"5a5a\" bar=\"0\" Command=\"0\" Data_Write=\"4\" Status=\"8\" Data_Read=\"c\""
                    + " Ready=\"10\" data_row=\"14\" eeprom_burn=\"18\" start_address=\"1c\" I2C_base_address=\"20\" />");
            // The stub takes the Command, Status, Data_Read, Ready and start_address registers at
            // the bar plus the record's offsets. Data_Write, data_row, eeprom_burn and
            // I2C_base_address are not passed to it.
            SequencedEepromController controller = new SequencedEepromController(Bar, Bar + 8, Bar + 0xC, Bar + 0x10, Bar + 0x1C, contents);
            Board.Devices.Add(controller);
            return controller;
        }

        [Fact]
        public void Type4ReadsSizeBytesTheFirstRightmost()
        {
            var reader = Connect(DwordIo);
            Type4Device(Image(2, 0x12, 0x34));

            Assert.Equal("00003412", Read(reader, Record("type4", "2", "2")));
        }

        [Fact]
        public void Type4RetryStartsEmptyAfterAnAttemptThatFailedPartWay()
        {
            var reader = Connect(DwordIo);
            // FailAtRead makes the stub fail an attempt part way through. Getting exactly 00003412
            // shows that the retry kept none of the bytes gathered before the failure.
            Type4Device(Image(2, 0x12, 0x34)).FailAtRead = 1;

            Assert.Equal("00003412", Read(reader, Record("type4", "2", "2")));
        }

        [Fact]
        public void Plx81xxAnd85xxVersionsAreReadAtTheBar()
        {
            var reader = Connect(DwordIo);
            WriteFile("System.ini", IniDevice("Device0", "8114", "03", "00", "0", "F7000000"));
            // The 81xx version is read through the registers at bar plus 0x1000 and 0x1004, and
            // the 85xx version at bar plus 0x2000 and 0x2004.
            Controller(Bar + 0x1000, Bar + 0x1004, 0x5A, 0x01, 0x02, 0x03);
            Controller(Bar + 0x2000, Bar + 0x2004, 0x5A, 0x85, 0x02, 0x03);
            Template1 record = new Template1() { access_type = "plx81xxeepromversion", access_device_id = "8114", bar = "0" };

            // The bytes 5A 01 02 03 read as the dword 0x0302015A.
            Assert.Equal("0302015a", Read(reader, record));
            record.access_type = "plx85xxeepromversion";
            Assert.Equal("0302855a", Read(reader, record));
            record.access_device_id = "8115";
            // 8115 names no System.ini device, so no bar is found and the read gives NR.
            Assert.Equal("NR", Read(reader, record));
        }

        [Fact]
        public void Plx82xxVersionIsReadByTheCardsFunctionElseByTheFirstDevice()
        {
            var reader = Connect(DwordIo);
            WriteFile("System.ini", IniDevice("Device0", "8224", "03", "00", "0", "F7000000")
                .Concat(IniDevice("Device1", "8224", "02", "00", "0", "F6000000")).ToArray());
            // The controllers sit in PCI config space of bus 2 and bus 3, at offsets 0x80 and
            // 0x84.
            Controller(Board.ConfigAddress(2, 0, 0, 0x80), Board.ConfigAddress(2, 0, 0, 0x84), 0x22, 0x82, 0x00, 0x01);
            Controller(Board.ConfigAddress(3, 0, 0, 0x80), Board.ConfigAddress(3, 0, 0, 0x84), 0x33, 0x82, 0x00, 0x01);
            Template1 record = new Template1() { access_type = "plx82xxeepromversion", access_device_id = "8224", bar = "0" };

            // With card index 0, the value comes from the bus-2 device, which is Device1. Without
            // an index, it comes from the bus-3 device, Device0, the first section in the file.
            Assert.Equal("01008222", reader.ReadTemplate1(record, 0, Log, null));
            Assert.Equal("01008233", Read(reader, record));
        }

        [Fact]
        public void PlxEepromValuesAreReadThroughTheRegistersOfSpare1()
        {
            var reader = Connect(DwordIo);
            WriteFile("System.ini", IniDevice("Device0", "8311", "03", "00", "0", "F7000000"));
            Controller(Bar + 0x6C, Bar + 0x70, Image(4, 0x11, 0x22, 0x33, 0x44));
            Controller(Bar + 0x260, Bar + 0x268, Image(4, 0x55, 0x66, 0x77, 0x88));
            Template1 record = Record("plx82xxeepromvalue", "4", "4");
            record.access_device_id = "8311";
            record.bar = "0";
            // For 82xx, spare1 holds only the control offset, and the data register is read four
            // bytes after it, at 0x70.
            record.spare1 = "6c";

            Assert.Equal("44332211", Read(reader, record));
            record.access_type = "readplx85xxeepromvalue";
            // For 85xx, spare1 gives the control and data offsets separated by a semicolon, here
            // 0x260 and 0x268.
            record.spare1 = "0x260;0x268";
            Assert.Equal("88776655", Read(reader, record));
        }

        private static Template1 Eeprom(string accessType, string offset, string size)
        {
            Template1 record = Record(accessType, offset, size);
            record.spare1 = "a0";
            return record;
        }

        [Fact]
        public void PrimarySmbusEepromIsWrittenAndReadBackAsValueAndTextAndAFailedWriteThrows()
        {
            var reader = Connect(Sml);
            Board.Smbus[0xA0] = new Slave(new byte[256]);
            Template1 write = Eeprom("write_eeprom_value_primary_smbus_one_byte_offset", "10", "3");
            // Both ';' and ',' separate bytes here, so 41 42 43 are written from offset 0x10.
            write.writeBuffer = "41;42,43";

            reader.WriteTemplate1(write, Log, null);
            Assert.Equal("00434241", Read(reader, Eeprom("read_eeprom_value_primary_smbus_one_byte_offset", "10", "3")));
            // Read as text, the bytes 41 42 43 plus the zero in the fourth byte give ABC.
            Assert.Equal("ABC", Read(reader, Eeprom("read_eeprom_value_primary_smbus_one_byte_offset_convert_to_ascii", "10", "4")));
            write.spare1 = "a2";
            // No slave answers at a2, so the write is expected to throw rather than return a
            // status.
            Assert.ThrowsAny<Exception>(() => reader.WriteTemplate1(write, Log, null));
        }

        [Fact]
        public void SecondarySmbusEepromBehindTheBridgeIsWrittenAndReadBackAndAFailedWriteThrows()
        {
            var reader = Connect(Sml);
            Bus secondary = new Bus() { [0xA4] = new Slave(new byte[256]) };
            Board.Smbus[0xF2] = new Slave() { Behind = secondary };
            Template1 write = Eeprom("write_eeprom_value_secondary_smbus_one_byte_offset", "20", "2");
            write.writeBuffer = "be,ef";
            // extrabytes starts with f2, where Board.Smbus holds the slave that fronts the
            // secondary bus, and ends with the EEPROM address a4 on that bus.
            write.extrabytes = "f2;30;a4";
            Template1 read = Eeprom("read_eeprom_value_secondary_smbus_one_byte_offset", "20", "2");
            read.extrabytes = "f2;30;a4";

            reader.WriteTemplate1(write, Log, null);
            // The written bytes must land in the slave behind the bridge, not on the primary bus.
            Assert.Equal(new byte[] { 0xBE, 0xEF }, secondary[0xA4].Data.Skip(0x20).Take(2));
            Assert.Equal("0000efbe", Read(reader, read));
            // a6 is not on the secondary bus, so the write is expected to throw.
            write.extrabytes = "f2;30;a6";
            Assert.ThrowsAny<Exception>(() => reader.WriteTemplate1(write, Log, null));
        }

        [Fact]
        public void DevaSysEepromIsWrittenAndReadBackOnItsCardAndAFailedWriteThrows()
        {
            var reader = Connect(Sml);
            Board.DevaSys.Add(new Adapter());
            // The first adapter is empty, and the second holds a 32 KiB EEPROM with two address
            // bytes, so only extra 1 reaches it.
            Board.DevaSys.Add(new Adapter() { Bus = { [0xA0] = new Slave(new byte[32768]) { AddressBytes = 2 } } });
            Template1 write = Eeprom("write_eeprom_value_devasys_two_bytes_offset", "40", "2");
            write.writeBuffer = "12,34";

            reader.WriteTemplate1(write, Log, 1);
            Assert.Equal("00003412", Read(reader, Eeprom("read_eeprom_value_devasys_two_bytes_offset", "40", "2"), 1));
            // Index 2 is past the last adapter: the read gives NR, while the matching write
            // throws.
            Assert.Equal("NR", Read(reader, Eeprom("read_eeprom_value_devasys_two_bytes_offset", "40", "2"), 2));
            Assert.ThrowsAny<Exception>(() => reader.WriteTemplate1(write, Log, 2));
        }
    }
}
