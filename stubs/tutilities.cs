// Stand-in for the tutilities library: constants, hex and byte conversions, register masking,
// and the reader of System.ini, the PCI device list that a scan of the target writes.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace tutilities
{
    public static class ConstData
    {
        public const string NR = "NR";
        public const string STR_00000000 = "00000000";
        public const string STR_00000001 = "00000001";
    }

    public static class Converter
    {
        public static string Remove0x(string s)
        {
            s = s.Trim();
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s.Substring(2) : s;
        }

        public static uint HexStringToUint(string s)
        {
            return uint.Parse(Remove0x(s), NumberStyles.HexNumber);
        }

        public static ulong HexStringToUlong(string s)
        {
            return ulong.Parse(Remove0x(s), NumberStyles.HexNumber);
        }

        public static uint ByteArrayToUInt32(byte[] bytes)
        {
            return ByteArrayToUInt32(bytes, 0);
        }

        /// <summary>Up to four bytes from start on, the first the least significant.</summary>
        public static uint ByteArrayToUInt32(byte[] bytes, int start)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            if (start < 0 || start > bytes.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            uint value = 0;
            for (int i = Math.Min(4, bytes.Length - start) - 1; i >= 0; i--)
            {
                value = (value << 8) | bytes[start + i];
            }
            return value;
        }

        public static string ByteArrayToString(byte[] bytes)
        {
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        /// <summary>The values of s between the separators, each parsed as hex (or decimal when hex is false).</summary>
        public static List<byte> SplitStringToByteArray(string s, char[] separators, bool hex)
        {
            return s.Split(separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(v => byte.Parse(Remove0x(v), hex ? NumberStyles.HexNumber : NumberStyles.Integer))
                .ToList();
        }
    }

    public static class RegistersMaster
    {
        public static string GetStringValueAfterMaskAndShift(uint value, uint mask, int shift)
        {
            return ((value & mask) >> shift).ToString("x8");
        }

        public static string GetStringValueAfterMaskAndShift(ulong value, ulong mask, int shift)
        {
            return ((value & mask) >> shift).ToString("x16");
        }

        public static string GetStringValueAfterMaskAndShift(string hexValue, uint mask, int shift)
        {
            return ((ulong.Parse(Converter.Remove0x(hexValue), NumberStyles.HexNumber) & mask) >> shift).ToString("x8");
        }

        public static uint RegisterReverse(uint value)
        {
            return BinaryPrimitives.ReverseEndianness(value);
        }
    }

    public enum MemSpaceType
    {
        MemorySpaceNotFound,
        MemorySpaceMemoryMapped,
        MemorySpacePCIHost
    }

    /// <summary>One device section of System.ini: its keys and values.</summary>
    public sealed class DeviceSectionTemplate
    {
        public string Name;
        public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string key]
        {
            get
            {
                string value;
                if (!Values.TryGetValue(key, out value))
                {
                    throw new KeyNotFoundException(string.Format("System.ini [{0}] has no {1}", Name, key));
                }
                return value;
            }
        }

        internal byte Number(string key)
        {
            return byte.Parse(Converter.Remove0x(this[key]), NumberStyles.HexNumber);
        }
    }

    public sealed class BusDeviceFunction
    {
        public string Bus;
        public string Device;
        public string Function;
    }

    /// <summary>
    /// Reads System.ini from the current directory, anew on every call. Each section is one PCI
    /// device: VendorId, DeviceId, Bus, Device, Function (hex), MemSpace (MemoryMapped or
    /// PCIHost) and its BARs Bar0..Bar5 (hex).
    /// </summary>
    public static class SytemINIoperations
    {
        public const string FileName = "System.ini";

        internal static List<DeviceSectionTemplate> ReadIni(string path)
        {
            List<DeviceSectionTemplate> sections = new List<DeviceSectionTemplate>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split(';')[0].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    sections.Add(new DeviceSectionTemplate() { Name = line.Substring(1, line.Length - 2).Trim() });
                }
                else if (line.Contains('=') && sections.Count > 0)
                {
                    int eq = line.IndexOf('=');
                    sections[sections.Count - 1].Values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return sections;
        }

        private static bool SameHex(string a, string b)
        {
            return ulong.Parse(Converter.Remove0x(a), NumberStyles.HexNumber) == ulong.Parse(Converter.Remove0x(b), NumberStyles.HexNumber);
        }

        public static List<DeviceSectionTemplate> GetDevicesSectionTemplates(string did)
        {
            return ReadIni(FileName).Where(s => s.Values.ContainsKey("DeviceId") && SameHex(s["DeviceId"], did)).ToList();
        }

        private static DeviceSectionTemplate FirstDevice(string did)
        {
            DeviceSectionTemplate device = GetDevicesSectionTemplates(did).FirstOrDefault();
            if (device == null)
            {
                throw new KeyNotFoundException(string.Format("System.ini holds no device {0}", did));
            }
            return device;
        }

        private static ulong Bar(DeviceSectionTemplate device, string bar)
        {
            return Converter.HexStringToUlong(device["Bar" + bar.Trim()]);
        }

        public static MemSpaceType GetDeviceMemSpace(string did)
        {
            DeviceSectionTemplate device = GetDevicesSectionTemplates(did).FirstOrDefault();
            if (device == null)
            {
                return MemSpaceType.MemorySpaceNotFound;
            }
            return (MemSpaceType)Enum.Parse(typeof(MemSpaceType), "MemorySpace" + device["MemSpace"], true);
        }

        public static ulong GetBarAsUlong(string did, string bar)
        {
            return Bar(FirstDevice(did), bar);
        }

        public static ulong GetBarAsUlong(string did, string bus, string device, string function, string bar)
        {
            DeviceSectionTemplate section = GetDevicesSectionTemplates(did).FirstOrDefault(
                s => SameHex(s["Bus"], bus) && SameHex(s["Device"], device) && SameHex(s["Function"], function));
            if (section == null)
            {
                throw new KeyNotFoundException(string.Format("System.ini holds no device {0} at {1}:{2}.{3}", did, bus, device, function));
            }
            return Bar(section, bar);
        }

        public static byte[] GetBusDeviceFunction(string did)
        {
            DeviceSectionTemplate device = FirstDevice(did);
            return new byte[] { device.Number("Bus"), device.Number("Device"), device.Number("Function") };
        }

        public static List<BusDeviceFunction> GetBusDeviceFunctionList(string did, string vid)
        {
            return GetDevicesSectionTemplates(did)
                .Where(s => string.IsNullOrEmpty(vid) || SameHex(s["VendorId"], vid))
                .Select(s => new BusDeviceFunction() { Bus = s["Bus"], Device = s["Device"], Function = s["Function"] })
                .ToList();
        }

        /// <summary>The devices in bus, device, function order, in groups of devicesPerCard: group n is card n.</summary>
        public static List<List<BusDeviceFunction>> GetOrderedDevicesToNumberOfCards(List<BusDeviceFunction> devices, int devicesPerCard)
        {
            return devices
                .OrderBy(d => Converter.HexStringToUint(d.Bus))
                .ThenBy(d => Converter.HexStringToUint(d.Device))
                .ThenBy(d => Converter.HexStringToUint(d.Function))
                .Select((d, i) => new { d, i })
                .GroupBy(x => x.i / devicesPerCard)
                .Select(g => g.Select(x => x.d).ToList())
                .ToList();
        }

        /// <summary>Bar0 of the device at that device and function: the serial bus controller's registers.</summary>
        public static ulong GetSerialBusControlerAddress(byte device, byte function)
        {
            DeviceSectionTemplate section = ReadIni(FileName).FirstOrDefault(
                s => s.Values.ContainsKey("Device") && s.Number("Device") == device && s.Number("Function") == function);
            if (section == null)
            {
                throw new KeyNotFoundException(string.Format("System.ini holds no device at {0:x2}.{1:x}", device, function));
            }
            return Bar(section, "0");
        }
    }
}
