/*
 * Tests SMBus, I2C, SPD-page and MCU access types against stub slaves on the Board's buses. Device
 * places a slave whose byte i holds i, so most expected values can be read off the offsets.
 * AddReply gives canned replies keyed by command byte and data bytes. Short results are built
 * little-endian from the bytes read, then masked and shifted into padded hex, and any read with no
 * answer gives "NR". SpdBus sets up two page-select slaves and a 512-byte SPD device to show which
 * page a read reached and which page is left selected afterwards.
 */
using System;
using System.Linq;
using System.Text;
using Intel.SSR.Common.Templates;
using Intel.SSR.DataBase.Mdb;
using Stubs;
using Xunit;

namespace Mdb.Tests
{
    public class SmbusAndI2cTests : BoardTest
    {
        /// <summary>
        /// spare1 carries the slave address as hex. Size defaults to 4 bytes and the mask to all
        /// ones, so the value passes through unchanged unless a test says otherwise.
        /// </summary>
        private static Template1 Record(string accessType, string slave, string offset, string size = "4", string mask = "ffffffff", string shift = "0")
        {
            return new Template1() { access_type = accessType, spare1 = slave, offset = offset, size = size, mask = mask, shift = shift };
        }

        private static Slave Device(byte address, int size = 256)
        {
            // Registers the slave on Board.Smbus and returns it, so a test can chain AddReply or
            // inspect its Data later.
            return Board.Smbus[address] = new Slave(Bytes(size, i => i));
        }

        [Fact]
        public void SmbusBlockModeTakesTheValueFromByteOneOn()
        {
            var reader = Connect(Sml);
            Device(0x50).AddReply(0x20, null, new byte[] { 0x78, 0x56, 0x34, 0x12 });

            // The four reply bytes read little-endian give 0x12345678. The mask 0x00FFFF00 keeps
            // 0x00345600, and shifting by 8 gives 0x3456.
            Assert.Equal("00003456", Read(reader, Record("smbusblockmode", "50", "20", mask: "00ffff00", shift: "8")));
        }

        [Fact]
        public void BlockReadStartsAtIndexStartAndAnEmptyReplyGivesNr()
        {
            var reader = Connect(Sml);
            // Offset 0x21 is given an empty reply, which the second assert uses.
            Device(0x50).AddReply(0x20, null, new byte[] { 1, 2, 3, 4, 5 }).AddReply(0x21, null, new byte[0]);
            Template1 record = Record("blockread", "50", "20");
            record.indexStart = "2";

            // The result 0x05040302 is the reply's last four bytes read little-endian, so the
            // leading byte 1 is skipped when indexStart is 2.
            Assert.Equal("05040302", Read(reader, record));
            record.offset = "21";
            // An empty block reply gives NR.
            Assert.Equal("NR", Read(reader, record));
        }

        [Fact]
        public void WordDataWBlockReadWritesTheWordThenBlockReads()
        {
            var reader = Connect(Sml);
            Slave select = Device(0x52);
            Device(0x50).AddReply(0x20, null, new byte[] { 0xAA, 0xBB });
            Template1 record = Record("worddataw_blockread", "50", "20");
            // The buffer names slave 0x52, offset 0x01 and word bytes 34 12, which are written
            // before the block read of slave 0x50.
            record.writeBuffer = "52,01,34,12";
            record.indexStart = "1";

            // With indexStart 1, reply bytes AA BB are read little-endian as 0xBBAA.
            Assert.Equal("0000bbaa", Read(reader, record));
            // The word bytes land at offsets 1 and 2 of slave 0x52, in the order given in the
            // buffer.
            Assert.Equal(new byte[] { 0x34, 0x12 }, select.Data.Skip(1).Take(2));
        }

        [Fact]
        public void SmbusProcessSendsTheExtraBytesAndTheOffset()
        {
            var reader = Connect(Sml);
            // The reply is keyed by command 0x05 with data 06 07, so it answers only if the reader
            // sends the first extra byte as the command, then the second extra byte and the offset
            // as data.
            Device(0x50).AddReply(0x05, new byte[] { 0x06, 0x07 }, new byte[] { 0xCD, 0xAB });
            Template1 record = Record("smbus_process", "50", "07");
            record.extrabytes = "0x05;0x06";

            // Reply CD AB is read little-endian as 0xABCD.
            Assert.Equal("0000abcd", Read(reader, record));
        }

        [Fact]
        public void SmbProcessTakesFourBytesOfTheWriteBufferAndFewerGiveNr()
        {
            var reader = Connect(Sml);
            Device(0x50).AddReply(0x05, new byte[] { 0x06, 0x07 }, new byte[] { 0x22, 0x11 });
            Template1 record = Record("smb_process", "", "");
            // The buffer gives slave 0x50, command 0x05 and data 06 07, which makes four bytes in
            // all.
            record.writeBuffer = "50,05;06,07";

            // Reply 22 11 is read little-endian as 0x1122.
            Assert.Equal("00001122", Read(reader, record));
            record.writeBuffer = "50,05";
            // With only slave and command given, the read gives NR.
            Assert.Equal("NR", Read(reader, record));
        }

        [Fact]
        public void SmbusByteDataReadReadsSizeBytesFromTheStartOffset()
        {
            var reader = Connect(Sml);
            Device(0x50);
            Template1 record = Record("smbus_bytedataread", "", "", size: "3");
            record.writeBuffer = "50,10";

            // The buffer gives slave 0x50 and start offset 0x10. Size 3 reads bytes 10 11 12,
            // which make 0x121110.
            Assert.Equal("00121110", Read(reader, record));
        }

        [Fact]
        public void SmbusWordReadAndAMissingSlave()
        {
            var reader = Connect(Sml);
            Device(0x50);

            // Offsets 0x30 and 0x31 hold 30 and 31, which read as 0x3130.
            Assert.Equal("00003130", Read(reader, Record("smbus_word_read", "50", "30")));
            // Nothing is registered at 0x51, so the read gives NR.
            Assert.Equal("NR", Read(reader, Record("smbus_word_read", "51", "30")));
        }

        [Fact]
        public void SysCtlFpgaBlockWritesTheOffsetThenDropsTheFirstReplyByte()
        {
            var reader = Connect(Sml);
            Device(0x40, 64);

            // The result is the bytes at offsets 0x20 through 0x23 read little-endian, because the
            // device stores each offset's own value.
            Assert.Equal("23222120", Read(reader, Record("sys_ctl_fpga", "40", "00000020")));
        }

        [Fact]
        public void HardwareBridgeReadsEachByteWithABlockProcessThroughF0()
        {
            var reader = Connect(Sml);
            // Only address 0xF0 is populated, and its replies are keyed by the byte offsets 08 and
            // 09, so each data byte must come from its own request through it.
            Board.Smbus[0xF0] = new Slave()
                .AddReply(0x51, new byte[] { 0x08 }, new byte[] { 0x3C })
                .AddReply(0x51, new byte[] { 0x09 }, new byte[] { 0x4D });

            // The bytes 3C and 4D are joined little-endian as 0x4D3C.
            Assert.Equal("00004d3c", reader.ReadHardwareBridgeBlockProcessByteAccess(Record("", "50", "08", size: "2"), Log));
        }

        [Fact]
        public void SmbusByteModeReadsOverTheProbeI2cUnlessTheProbeIsCcaOrDbc()
        {
            var reader = Connect(Itp);
            Board.ProbeHardwareType = "XDP3";
            // Probe I2C bytes are 0xF0 | (i & 0x0F), so results from the probe can be told apart
            // from the SMBus device at the same address.
            Board.ProbeI2c[0x50] = new Slave(Bytes(256, i => 0xF0 | i & 0x0F));
            Device(0x50);
            Template1 record = Record("smbusbytemode", "50", "4", "2", "ffff", "0");

            // With an XDP3 probe, offsets 4 and 5 come over the probe I2C as F4 F5 and give
            // 0xF5F4.
            Assert.Equal("0000f5f4", Read(reader, record));
            Board.ProbeHardwareType = "Intel DbC";
            // With "Intel DbC", the same offsets come from the SMBus device as 04 05.
            Assert.Equal("00000504", Read(reader, record));
            record.size = "6";
            // With six bytes, the result lists bytes 04 to 09 in address order, and the "ffff"
            // mask does not shorten it.
            Assert.Equal("040506070809", Read(reader, record));
        }

        [Fact]
        public void UncoreSmbusMapsTheChannelToTheSmbusOfTheCpu()
        {
            var reader = Connect(Sml, Itp);
            // The bus is keyed by the tuple (1, 1). Cpu 1 with channel 3 reaches it, while channel
            // 4 reaches no populated bus.
            Board.UncoreSmbus[Tuple.Create(1, 1)] = new Bus() { [0xA0] = new Slave(Bytes(256, i => 255 - i)) };
            Template1 record = Record("uncoresmbus", "a0", "10", "2", "ffff", "0");
            record.cpu_number = "1";
            record.channel_number = "3";

            // Bytes hold 255 - i, so offsets 0x10 and 0x11 give EF EE, which make 0xEEEF.
            Assert.Equal("0000eeef", Read(reader, record));
            record.channel_number = "4";
            Assert.Equal("NR", Read(reader, record));
        }

        /// <summary>
        /// Addresses 0x6C and 0x6E select pages 0 and 1. page1WriteBytes limits the write that page
        /// 1's select accepts. The SPD slave's first 256 bytes are 0x10 and the rest 0x20, so the
        /// dump shows which page was read. The bus starts on page 1.
        /// </summary>
        private static Bus SpdBus(Bus bus, int page1WriteBytes)
        {
            bus[0x6C] = Slave.PageSelect(0, int.MaxValue);
            bus[0x6E] = Slave.PageSelect(1, page1WriteBytes);
            bus[0xA0] = new Slave(Bytes(512, i => i < 256 ? 0x10 : 0x20));
            bus.Page = 1;
            return bus;
        }

        private static string SpdDump(int count)
        {
            // Gives the expected hex text: "10" for each byte below 256 and "20" for each byte
            // above.
            return string.Concat(Enumerable.Range(0, count).Select(i => i < 256 ? "10" : "20"));
        }

        [Fact]
        public void Ddr4SpdImageReadsBothPagesOverSmbusThenSelectsPageZero()
        {
            var reader = Connect(Sml);
            SpdBus(Board.Smbus, int.MaxValue);

            // 300 bytes cross into page 1, so both pages are read.
            Assert.Equal(SpdDump(300), Read(reader, Record("read_ddr4_spd_image", "a0", "", "300")));
            // Page 0 is selected again after the read.
            Assert.Equal(0, Board.Smbus.Page);
        }

        /// <summary>
        /// A page1WriteBytes of 1 makes the data write to the page-one select fail, and all 512
        /// bytes are still expected.
        /// </summary>
        [Fact]
        public void Ddr4SpdImageSelectsPageOneWithAPlainWriteWhenTheDataWriteFails()
        {
            var reader = Connect(Sml);
            SpdBus(Board.Smbus, 1);

            Assert.Equal(SpdDump(512), Read(reader, Record("read_ddr4_spd_image", "a0", "", "512")));
        }

        [Fact]
        public void Ddr4SpdImageOverTheProbeI2cReadsOnePageBelow256()
        {
            var reader = Connect(Ipc);
            Board.ProbeHardwareType = "Intel ITP";
            // Over the probe I2C, the bus starts on page 0 rather than page 1.
            SpdBus(Board.ProbeI2c, 1).Page = 0;

            // 16 bytes lie within page 0.
            Assert.Equal(SpdDump(16), Read(reader, Record("read_ddr4_spd_image", "a0", "", "16")));
            Assert.Equal(SpdDump(512), Read(reader, Record("read_ddr4_spd_image", "a0", "", "512")));
        }

        [Fact]
        public void InitDdr4SelectsPageZeroAndGivesNa()
        {
            var reader = Connect(Sml);
            SpdBus(Board.Smbus, int.MaxValue);

            // init_ddr4 gives NA and leaves page 0 selected.
            Assert.Equal("NA", Read(reader, new Template1() { access_type = "init_ddr4" }));
            Assert.Equal(0, Board.Smbus.Page);
        }

        private static Template1 Mcu(string accessType, string readDataType)
        {
            Template1 record = Record(accessType, "", "", mask: "ffffffff", shift: "0");
            // Sends slave 0x50, command 0x20 and data 01 02, which the MCU replies below are keyed
            // on.
            record.writeBuffers = "50,20,01,02";
            record.readDataType = readDataType;
            return record;
        }

        [Fact]
        public void McuCardRegisterRetriesAFailedCommandThroughItsErrorCode()
        {
            var reader = Connect(Sml);
            // The first reply has status 1 and code 0x09. The reader sends 0x09 with command 0x0B,
            // and a second try of command 0x20 then returns status 0 with data 1A 01.
            Device(0x50)
                .AddReply(0x20, new byte[] { 1, 2 }, new byte[] { 1, 0x09 })
                .AddReply(0x20, new byte[] { 1, 2 }, new byte[] { 0, 0x1A, 0x01 })
                .AddReply(0x0B, new byte[] { 0x09 }, new byte[] { 2 });

            // 1A 01 read little-endian is 0x011A, which is 282 in decimal.
            Assert.Equal("282", Read(reader, Mcu("read_mcu_card_register", "dec")));
        }

        [Fact]
        public void McuCardProxyModeGivesTextOrHexFromIndexStart()
        {
            var reader = Connect(Sml);
            Device(0x50).AddReply(0x20, new byte[] { 1, 2 }, new byte[] { 0 }.Concat(Encoding.ASCII.GetBytes("FW1.2\0")).ToArray());
            Template1 record = Mcu("mcu_card_proxy_mode", "ascii");

            // The status byte and the trailing NUL are dropped from the ASCII text.
            Assert.Equal("FW1.2", Read(reader, record));
            record.readDataType = "hex";
            record.indexStart = "2";
            // The last four reply bytes, '1', '.', '2' and NUL, read little-endian give
            // 0x00322E31.
            Assert.Equal("00322e31", Read(reader, record));
        }

        [Fact]
        public void McuThatFailsFiveTimesGivesNr()
        {
            var reader = Connect(Sml);
            // The 0x0B request also answers status 1, so no attempt succeeds and the read gives
            // NR.
            Device(0x50)
                .AddReply(0x20, new byte[] { 1, 2 }, new byte[] { 1, 0x09 })
                .AddReply(0x0B, new byte[] { 0x09 }, new byte[] { 1, 0x09 });

            Assert.Equal("NR", Read(reader, Mcu("read_mcu_card_register", "")));
        }
    }
}
