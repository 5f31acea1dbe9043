// Stand-in for the FRU libraries: the board info area of the IPMI FRU format, parsed for real,
// read from an EEPROM over SMBus or I2C, or from the image on the disk-on-key (Stubs.Board).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Intel.SSR.Formats.Fru;
using Intel.SSR.Hardware.EEproms;
using Intel.SSR.Services.HostInterface;
using Intel.SSR.Services.I2C;
using Intel.SSR.Services.Smbus;
using Stubs;

namespace Intel.SSR.Formats.Fru
{
    /// <summary>One entry of a FRU area, as text.</summary>
    public class FruRetType
    {
        public string Sstring = string.Empty;
    }

    /// <summary>The board info area of a FRU image.</summary>
    public static class FruFormat
    {
        private const byte EndOfFields = 0xC1;

        /// <summary>
        /// Four header entries (format version, area length in bytes, language code,
        /// manufacturing date), then each field of the area in order.
        /// </summary>
        public static List<FruRetType> ReadBoardInfoArea(Func<int, int, byte[]> read)
        {
            byte[] header = Checked(read(0, 8), "common header");
            if (header[0] != 1 || header[3] == 0)
            {
                throw new InvalidDataException("The FRU image has no board info area");
            }
            int start = header[3] * 8;
            byte[] area = Checked(read(start, read(start, 2)[1] * 8), "board info area");
            DateTime made = new DateTime(1996, 1, 1).AddMinutes(area[3] | area[4] << 8 | area[5] << 16);
            List<FruRetType> entries = new List<FruRetType>();
            foreach (string entry in new[] { area[0].ToString(), area.Length.ToString(), area[2].ToString(), made.ToString("yyyy-MM-dd HH:mm") })
            {
                entries.Add(new FruRetType() { Sstring = entry });
            }
            for (int i = 6; i < area.Length && area[i] != EndOfFields; i += 1 + (area[i] & 0x3F))
            {
                byte[] field = area.Skip(i + 1).Take(area[i] & 0x3F).ToArray();
                entries.Add(new FruRetType() { Sstring = Decode(area[i] >> 6, field) });
            }
            return entries;
        }

        private static byte[] Checked(byte[] bytes, string what)
        {
            if (bytes.Length == 0 || bytes.Sum(b => b) % 256 != 0)
            {
                throw new InvalidDataException("Bad checksum of the FRU " + what);
            }
            return bytes;
        }

        // Type 3 is 8-bit text, type 2 packed 6-bit ASCII, type 1 BCD plus (a nibble a character,
        // the high one first; D-F are reserved and not read); binary fields are given in hex.
        private static string Decode(int type, byte[] field)
        {
            if (type == 1)
            {
                return string.Concat(field.SelectMany(b => new[] { b >> 4, b & 0x0F }).Select(n => "0123456789 -."[n]));
            }
            if (type == 3)
            {
                return Encoding.Latin1.GetString(field);
            }
            if (type == 2)
            {
                StringBuilder text = new StringBuilder();
                for (int bit = 0; bit + 6 <= field.Length * 8; bit += 6)
                {
                    int value = (field[bit / 8] | (bit / 8 + 1 < field.Length ? field[bit / 8 + 1] << 8 : 0)) >> (bit % 8);
                    text.Append((char)(0x20 + (value & 0x3F)));
                }
                return text.ToString();
            }
            return Convert.ToHexString(field);
        }
    }
}

namespace Intel.SSR.Hardware.Fru
{
    public enum EEpromSMBUSLocation
    {
        UNCORE_SMBUS,
        UNCORE_SMBUS_ALT,
        FX3
    }

    public interface IFruEEprom
    {
        List<FruRetType> ReadBoarInfoArea();
    }

    /// <summary>
    /// A FRU EEPROM with two-byte offsets: on the primary SMBus (UNCORE_SMBUS), behind a bridge of
    /// the primary SMBus that the block-process write buffer names (UNCORE_SMBUS_ALT: bridge
    /// address, bridge command), or on an I2C bus (FX3).
    /// </summary>
    public class FruEEprom : IFruEEprom
    {
        private const int BlockSize = 32;
        private readonly EEpromSMBUSLocation location;
        private readonly byte address;
        private readonly I2CInterface i2c;
        private ISmbusInterface smbus;
        private List<byte> blockProcessWriteBuffer = new List<byte>();

        public FruEEprom(IHostInterface hif, EEpromSMBUSLocation location, byte address)
        {
            this.location = location;
            this.address = address;
            this.smbus = SmbusInterfaceFactory.OpenInterface(hif);
        }

        public FruEEprom(I2CInterface i2c, EEpromSMBUSLocation location, byte address)
        {
            this.location = location;
            this.address = address;
            this.i2c = i2c;
        }

        public void SetBlockProcessWriteBuffer(List<byte> buffer)
        {
            blockProcessWriteBuffer = buffer;
        }

        public FruRetType BoarInfoAreaReadField(int field)
        {
            return ReadBoarInfoArea()[field + 4];
        }

        public List<FruRetType> ReadBoarInfoArea()
        {
            return FruFormat.ReadBoardInfoArea(Read);
        }

        public void Close()
        {
            SmbusInterfaceFactory.CloseInterface(smbus);
            smbus = null;
        }

        private byte[] Read(int offset, int count)
        {
            if (i2c != null)
            {
                return i2c.ReadAt(address, offset, 2, count);
            }
            if (location == EEpromSMBUSLocation.UNCORE_SMBUS_ALT)
            {
                List<byte> data = new List<byte>();
                for (int done = 0; done < count; done += BlockSize)
                {
                    int at = offset + done;
                    byte[] request = { address, (byte)(at >> 8), (byte)at, (byte)Math.Min(BlockSize, count - done) };
                    data.AddRange(smbus.BlockProcess(blockProcessWriteBuffer[0], blockProcessWriteBuffer[1], request).Skip(1));
                }
                return data.ToArray();
            }
            smbus.ByteDataW(address, (byte)(offset >> 8), (byte)offset);
            return Enumerable.Range(0, count).Select(i => smbus.ByteR(address)).ToArray();
        }
    }

    /// <summary>A FRU EEPROM read through an EEPROM driver.</summary>
    public class FruEEpromI2c : IFruEEprom
    {
        private readonly IEEpromI2c eeprom;

        public FruEEpromI2c(IEEpromI2c eeprom)
        {
            this.eeprom = eeprom;
        }

        public List<FruRetType> ReadBoarInfoArea()
        {
            return FruFormat.ReadBoardInfoArea(eeprom.Read);
        }
    }

    /// <summary>The FRU image on the disk-on-key (a device: Board.DiskOnKeyFru).</summary>
    public class FruUsb : IFruEEprom
    {
        public List<FruRetType> ReadBoarInfoArea()
        {
            byte[] image = Board.DiskOnKeyFru;
            if (image == null)
            {
                throw new IOException("No disk-on-key with a FRU image is plugged in");
            }
            return FruFormat.ReadBoardInfoArea((offset, count) => image.Skip(offset).Take(count).ToArray());
        }
    }

    public static class Factory<T>
    {
        public static T Create<U>(params object[] args) where U : T
        {
            return Intel.SSR.Hardware.EEproms.Factory<T>.Create<U>(args);
        }
    }
}
