// Stand-in for the PSS library: the fields of a PSS EEPROM read over an I2C master. The layout
// is the plainest: field n is 16 bytes of text at offset 16 * n.
using System;
using System.Text;
using Intel.SSR.Services.I2C;

namespace Intel.SSR.Hardware.Pss
{
    /// <summary>How the PSS EEPROM is reached; the MDB access types name one of these.</summary>
    public enum AccessType
    {
        PSS_ACCESS_TYPE_FTDI,
        PSS_ACCESS_TYPE_TI,
        PSS_ACCESS_TYPE_IPC,
        bxt_rvp_faba_i2c_dbg_0 = PSS_ACCESS_TYPE_FTDI,
        bxt_rvp_fabb_i2c_dbg_0 = PSS_ACCESS_TYPE_TI,
        bxt_rvp_i2c_pti = PSS_ACCESS_TYPE_IPC,
        psscpusoci2ctwobyteoffset = 3,
        psssoci2ctwobyteoffset = 4
    }

    public enum PssFieldTypes
    {
        BOARD_NAME,
        BOARD_FAB,
        SERIAL_NUMBER,
        PART_NUMBER
    }

    public class PssField
    {
        public string FieldValue = string.Empty;
    }

    public class Pss
    {
        public const int FieldSize = 16;
        private readonly I2CInterface i2c;
        private readonly AccessType accessType;
        private readonly byte address;

        public Pss(I2CInterface i2c, AccessType accessType, byte address)
        {
            this.i2c = i2c;
            this.accessType = accessType;
            this.address = address;
        }

        /// <summary>The field as text; the SOC accesses give the offset in two bytes, the others in one.</summary>
        public PssField ReadPssField(PssFieldTypes type)
        {
            int offset = (int)type * FieldSize;
            bool twoBytes = accessType == AccessType.psscpusoci2ctwobyteoffset || accessType == AccessType.psssoci2ctwobyteoffset;
            byte[] data = i2c.ReadAt(address, offset, twoBytes ? 2 : 1, FieldSize);
            return new PssField() { FieldValue = Encoding.Latin1.GetString(data).TrimEnd('\0', '\xff') };
        }
    }
}
