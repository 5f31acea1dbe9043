/*
 * Checks how the reader dispatches a record by its access type. Null records, records whose
 * comments say na, unknown types and empty results all give NA. Type names match in any case, and
 * a cr read rejects an extra that is not an int.
 */
using System;
using Intel.SSR.Common.Templates;
using Stubs;
using Xunit;

namespace Mdb.Tests
{
    public class DispatcherTests : BoardTest
    {
        private static Template1 ConstMemory(string accessType, string comments = "")
        {
            return new Template1() { access_type = accessType, comments = comments, offset = "0x1000", size = "4", mask = "ffffffff", shift = "0" };
        }

        [Fact]
        public void NullTemplateAndNaRecordGiveNaWithoutTouchingTheBoard()
        {
            var reader = Connect(Sml);
            Board.WriteBytes(0x1000, 1, 2, 3, 4);

            Assert.Equal("NA", Read(reader, null));
            Assert.Equal("NA", Read(reader, ConstMemory("const_memory", "na")));
            // Board.Opens is still zero, so both NA cases return before any interface is opened.
            Assert.Equal(0, Board.Opens);
        }

        [Fact]
        public void AccessTypeIsMatchedWhateverItsCaseAndAnUnknownOneGivesNa()
        {
            var reader = Connect(Sml);
            Board.WriteBytes(0x1000, 0x78, 0x56, 0x34, 0x12);

            // The little-endian bytes 78 56 34 12 at 0x1000 read as 0x12345678, although the type
            // name is written in mixed case.
            Assert.Equal("12345678", Read(reader, ConstMemory("CONST_Memory")));
            Assert.Equal("NA", Read(reader, ConstMemory("const_memory_typo")));
        }

        [Fact]
        public void EmptyReaderResultIsReportedAsNa()
        {
            var reader = Connect(Sml);

            Assert.Equal("NA", Read(reader, new Template1() { access_type = "read_usb_controller_data" }));
        }

        [Fact]
        public void CrReadWhoseExtraIsNotAnIntThrows()
        {
            var reader = Connect(Itp);

            // The extra is a string here, so the cast to int fails, and the test expects that
            // exception to escape the reader.
            Assert.Throws<InvalidCastException>(() => Read(reader, new Template1() { access_type = "cr", offset = "10" }, "0"));
        }
    }
}
