// Stand-in for the BLT format library: where each field sits in the BLT memory, and its text.
// The layout is the plainest: field n is 32 bytes of text at offset 32 * n.
using System;
using System.Text;

namespace Intel.SSR.Formats.Blt
{
    public enum BltFieldTypes
    {
        BIOS_VERSION,
        BIOS_DATE,
        MRC_VERSION
    }

    public class BltFieldLocation
    {
        public const int FieldSize = 32;
        public byte Offset;
        public int Size;

        public static BltFieldLocation GetFieldLocation(BltFieldTypes type)
        {
            return new BltFieldLocation() { Offset = (byte)((int)type * FieldSize), Size = FieldSize };
        }
    }

    public class BltField
    {
        public string FieldValue;

        /// <summary>The field named name (a BltFieldTypes name) from the bytes read at its location.</summary>
        public BltField(string name, byte[] data)
        {
            BltFieldLocation location = BltFieldLocation.GetFieldLocation((BltFieldTypes)Enum.Parse(typeof(BltFieldTypes), name));
            if (data == null || data.Length != location.Size)
            {
                throw new ArgumentException(string.Format("{0} takes {1} bytes", name, location.Size));
            }
            FieldValue = Encoding.Latin1.GetString(data).TrimEnd('\0', '\xff');
        }
    }
}
