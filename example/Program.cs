// What a caller of the library does: it fills the simulated board, then reads MDB records from
// it and writes an EEPROM record.
using System;
using Intel.SSR.Common.Templates;
using Intel.SSR.DataBase.Mdb;
using Intel.SSR.Services.HostInterface;
using Stubs;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // The board: a probe on the target, a dword in its memory, an SMBus device, a PCI
            // function and an EEPROM on the primary SMBus.
            Board.Interfaces.Add(HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_SML1PCH_1);
            Board.WriteBytes(0xFED40000, 0x78, 0x56, 0x34, 0x12);
            Board.Smbus[0x30] = new Slave(new byte[256]);
            Board.Smbus[0x30].Data[0x10] = 0xA5;
            Board.SetPciDword(0, 0x1F, 0, 0, 0x8C5A8086);
            Board.Smbus[0xA0] = new Slave(new byte[256]);

            stlibs.stlibs log = new stlibs.stlibs();
            MDBReaderWriter reader = new MDBReaderWriter(log, HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_SML1PCH_1);

            Template1 memory = new Template1() { access_type = AccessType.const_memory, offset = "0xFED40000", size = "4", mask = "ffffffff", shift = "0" };
            Template1 smbus = new Template1() { access_type = AccessType.smbusbytemode, spare1 = "30", offset = "10", size = "1", mask = "ff", shift = "0" };
            Template1 config = new Template1() { access_type = AccessType.config, bus = "0", device = "1f", function = "0", offset = "0", mask = "ffff0000", shift = "16" };
            Template1 write = new Template1() { access_type = AccessType.write_eeprom_value_primary_smbus_one_byte_offset, spare1 = "a0", offset = "20", size = "4", writeBuffer = "de,ad,be,ef" };
            Template1 readBack = new Template1() { access_type = AccessType.read_eeprom_value_primary_smbus_one_byte_offset, spare1 = "a0", offset = "20", size = "4", mask = "ffffffff", shift = "0" };

            Console.WriteLine("const_memory at FED40000: " + reader.ReadTemplate1(memory, log, null));
            Console.WriteLine("smbusbytemode 30/10:      " + reader.ReadTemplate1(smbus, log, null));
            Console.WriteLine("config 0:1f.0 device id:  " + reader.ReadTemplate1(config, log, null));
            reader.WriteTemplate1(write, log, null);
            Console.WriteLine("EEPROM a0/20 read back:   " + reader.ReadTemplate1(readBack, log, null));
        }
    }
}
