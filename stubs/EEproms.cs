// Stand-in for the EEPROM library: drivers that read (and write) EEPROMs through the devices
// the other stubs reach: SMBus and I2C slaves, and controller registers over an IHostInterface
// (the register layout that Stubs.EepromController and Stubs.SequencedEepromController model).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intel.SSR.Services.HostInterface;
using Intel.SSR.Services.I2C;
using Intel.SSR.Services.Smbus;
using Stubs;
using tutilities;

namespace Intel.SSR.Hardware.EEproms
{
    public enum AT24C02_AcessType
    {
        DATA_CONTROL_BUS
    }

    /// <summary>
    /// A 256-byte EEPROM, one-byte offsets: on the primary SMBus, or on the bus behind a bridge
    /// slave of the primary SMBus (bridge address, bridge command, EEPROM address).
    /// </summary>
    public class EEprom_AT24C02
    {
        private readonly ISmbusInterface smbus;
        private readonly byte address;
        private readonly byte bridge, bridgeCommand;
        private readonly bool behindBridge;

        public AT24C02_AcessType AccessType { get; set; }

        public EEprom_AT24C02(byte address, IHostInterface hif)
        {
            this.address = address;
            this.smbus = SmbusInterfaceFactory.OpenInterface(hif);
        }

        public EEprom_AT24C02(byte bridge, byte bridgeCommand, byte address, IHostInterface hif) : this(address, hif)
        {
            this.bridge = bridge;
            this.bridgeCommand = bridgeCommand;
            this.behindBridge = true;
        }

        public byte[] EepromReadByOffset(byte offset, int size)
        {
            if (behindBridge)
            {
                return smbus.BlockProcess(bridge, bridgeCommand, new byte[] { address, offset, (byte)size }).Skip(1).ToArray();
            }
            byte[] data = new byte[size];
            for (int i = 0; i < size; i++)
            {
                data[i] = smbus.ByteDataR(address, (byte)(offset + i));
            }
            return data;
        }

        public void EepromWriteByOffset(byte[] data, byte offset, int size)
        {
            if (behindBridge)
            {
                smbus.BlockWrite(bridge, bridgeCommand, new byte[] { address, offset }.Concat(data.Take(size)).ToArray());
                return;
            }
            for (int i = 0; i < size; i++)
            {
                smbus.ByteDataW(address, (byte)(offset + i), data[i]);
            }
        }
    }

    /// <summary>A 32 KB EEPROM on an I2C bus, two-byte offsets.</summary>
    public class EEprom_AT24C256
    {
        private readonly byte address;
        private readonly I2CInterface i2c;

        public EEprom_AT24C256(byte address, I2CInterface i2c)
        {
            this.address = address;
            this.i2c = i2c;
        }

        public byte[] ReadBuffer(byte offset, int size)
        {
            return i2c.ReadAt(address, offset, 2, size);
        }

        public void WriteBuffer(byte offset, byte[] buffer, int start, int size)
        {
            i2c.Write(address, new byte[] { 0, offset }.Concat(buffer.Skip(start).Take(size)).ToArray());
        }
    }

    /// <summary>An EEPROM behind a control and a data register at base + their offsets.</summary>
    public class PexEEprom85xx
    {
        private readonly ulong baseAddress;
        private readonly IHostInterface hif;
        public uint ControllReg { get; set; }
        public uint DataReg { get; set; }

        public PexEEprom85xx(ulong baseAddress, IHostInterface hif)
        {
            this.baseAddress = baseAddress;
            this.hif = hif;
        }

        public void IsEEpromPresent()
        {
            if ((hif.HTreadUint(baseAddress + ControllReg) & EepromController.Present) == 0)
            {
                throw new IOException(string.Format("No EEPROM behind control register {0:x}", baseAddress + ControllReg));
            }
        }

        public uint Plx8000_EepromReadByOffset(uint offset)
        {
            return ReadDword(hif, baseAddress + ControllReg, baseAddress + DataReg, offset);
        }

        /// <summary>The dword at offset: the read command to the control register, the result from the data register.</summary>
        internal static uint ReadDword(IHostInterface hif, ulong control, ulong data, uint offset)
        {
            hif.HTwriteUint(control, EepromController.ReadCommand | (offset & EepromController.OffsetMask));
            return hif.HTreadUint(data);
        }
    }

    public interface IEEpromInterface
    {
        void SetParameters(uint controlRegister);
        uint ReadUint(uint offset);
    }

    /// <summary>An EEPROM behind one control register; its data register follows it.</summary>
    public class PexEEprom8311PciEx : IEEpromInterface
    {
        private readonly ulong baseAddress;
        private readonly IHostInterface hif;
        private uint control;

        public PexEEprom8311PciEx(ulong baseAddress, IHostInterface hif)
        {
            this.baseAddress = baseAddress;
            this.hif = hif;
        }

        public void SetParameters(uint controlRegister)
        {
            control = controlRegister;
        }

        public uint ReadUint(uint offset)
        {
            return PexEEprom85xx.ReadDword(hif, baseAddress + control, baseAddress + control + 4, offset);
        }
    }

    /// <summary>An EEPROM behind one control register on the local side; its data register follows it.</summary>
    public class PexEEprom8311Lcs
    {
        private readonly ulong baseAddress;
        private readonly IHostInterface hif;
        public uint ControlReg { get; set; }

        public PexEEprom8311Lcs(ulong baseAddress, IHostInterface hif)
        {
            this.baseAddress = baseAddress;
            this.hif = hif;
        }

        public uint EepromReadByOffset(uint offset)
        {
            return PexEEprom85xx.ReadDword(hif, baseAddress + ControlReg, baseAddress + ControlReg + 4, offset);
        }
    }

    /// <summary>An EEPROM behind a sequenced I2C controller: its registers at base + each offset.</summary>
    public class U5G
    {
        private const int ReadyPolls = 100;
        private readonly ulong baseAddress;
        private readonly IHostInterface hif;

        public uint Command { get; set; }
        public uint Data_write { get; set; }
        public uint Status { get; set; }
        public uint Data_read { get; set; }
        public uint Ready { get; set; }
        public uint Data_row { get; set; }
        public uint Eeprom_burn { get; set; }
        public uint Start_address { get; set; }
        public uint I2C_baseAddress { get; set; }

        public U5G(ulong baseAddress, IHostInterface hif)
        {
            this.baseAddress = baseAddress;
            this.hif = hif;
        }

        public uint EepromReadByOffset(uint offset, byte count)
        {
            hif.HTwriteUint(baseAddress + Start_address, offset);
            hif.HTwriteUint(baseAddress + Command, count);
            int polls = 0;
            while ((hif.HTreadUint(baseAddress + Ready) & 1) == 0)
            {
                if (++polls == ReadyPolls)
                {
                    throw new TimeoutException(string.Format("EEPROM read at {0:x} never became ready", offset));
                }
            }
            if ((hif.HTreadUint(baseAddress + Status) & 1) != 0)
            {
                throw new IOException(string.Format("EEPROM read at {0:x} failed", offset));
            }
            return hif.HTreadUint(baseAddress + Data_read);
        }
    }

    /// <summary>A device behind the FPGA's I2C controller (see I2CInterfaceFactory.OpenInterfaceFpgaI2C): p5 is its address.</summary>
    public class VcdI2Cdevice
    {
        private readonly I2CInterface i2c;
        private readonly byte address;

        public VcdI2Cdevice(IHostInterface hif, ulong baseAddress, uint p0, uint p1, uint p2, uint p3, uint p4, uint p5)
        {
            i2c = I2CInterfaceFactory.OpenInterfaceFpgaI2C(hif, baseAddress, p0, p1, p2, p3, p4, p5);
            address = (byte)p5;
        }

        /// <summary>size bytes (up to four) at offset, written in offsetBytes bytes, the first read the least significant.</summary>
        public uint ReadDeviceByOffset(uint offset, int offsetBytes, byte size)
        {
            return Converter.ByteArrayToUInt32(i2c.ReadAt(address, (int)offset, offsetBytes, size));
        }
    }

    /// <summary>
    /// The version of a PEX switch's EEPROM: its first dword, read through the switch's EEPROM
    /// control and data registers (81xx and 85xx at the BAR, 82xx in PCI configuration space).
    /// </summary>
    public static class EEpromVersions
    {
        public const uint Control81xx = 0x1000, Data81xx = 0x1004;
        public const uint Control85xx = 0x2000, Data85xx = 0x2004;
        public const uint Control82xx = 0x80, Data82xx = 0x84;

        public static uint Get81xxEEpromVersion(string did, ulong baseAddress, IHostInterface hif)
        {
            return PexEEprom85xx.ReadDword(hif, baseAddress + Control81xx, baseAddress + Data81xx, 0);
        }

        public static uint Get85xxEEpromVersion(string did, ulong baseAddress, IHostInterface hif)
        {
            return PexEEprom85xx.ReadDword(hif, baseAddress + Control85xx, baseAddress + Data85xx, 0);
        }

        public static uint Get82xxEEpromVersion(byte bus, byte device, byte function, IHostInterface hif)
        {
            hif.WritePciDword(bus, device, function, Control82xx, EepromController.ReadCommand);
            return hif.ReadPciDword(bus, device, function, Data82xx);
        }

        /// <summary>The same for the first device did of System.ini.</summary>
        public static uint Get82xxEEpromVersion(string did, IHostInterface hif)
        {
            byte[] bdf = SytemINIoperations.GetBusDeviceFunction(did);
            return Get82xxEEpromVersion(bdf[0], bdf[1], bdf[2], hif);
        }
    }

    /// <summary>An EEPROM that a FRU reader reads in pieces.</summary>
    public interface IEEpromI2c
    {
        void Open();
        void Close();
        byte[] Read(int offset, int count);
    }

    /// <summary>An EEPROM on an I2C bus with offsets of offsetBytes bytes.</summary>
    public abstract class I2cEEprom : IEEpromI2c
    {
        private readonly byte address;
        private readonly int offsetBytes;
        private readonly Func<I2CInterface> open;
        private I2CInterface i2c;

        protected I2cEEprom(byte address, int offsetBytes, Func<I2CInterface> open)
        {
            this.address = address;
            this.offsetBytes = offsetBytes;
            this.open = open;
        }

        public void Open()
        {
            i2c = open();
            i2c.Write(address);
        }

        public void Close()
        {
            i2c = null;
        }

        public byte[] Read(int offset, int count)
        {
            return i2c.ReadAt(address, offset, offsetBytes, count);
        }
    }

    public class I2CPriOneByteOffset : I2cEEprom
    {
        public I2CPriOneByteOffset(byte address, I2CInterface i2c) : base(address, 1, () => i2c) { }
    }

    public class I2CPriTwoBytesOffset : I2cEEprom
    {
        public I2CPriTwoBytesOffset(byte address, I2CInterface i2c) : base(address, 2, () => i2c) { }
    }

    /// <summary>An EEPROM on the primary SMBus, one-byte offsets.</summary>
    public class SmbusPriOneByteOffset : IEEpromI2c
    {
        private readonly byte address;
        private readonly IHostInterface hif;
        private ISmbusInterface smbus;

        public SmbusPriOneByteOffset(byte address, IHostInterface hif)
        {
            this.address = address;
            this.hif = hif;
        }

        public void Open()
        {
            smbus = SmbusInterfaceFactory.OpenInterface(hif);
            smbus.QuickWR(address);
        }

        public void Close()
        {
            SmbusInterfaceFactory.CloseInterface(smbus);
            smbus = null;
        }

        public byte[] Read(int offset, int count)
        {
            smbus.ByteW(address, (byte)offset);
            byte[] data = new byte[count];
            for (int i = 0; i < count; i++)
            {
                data[i] = smbus.ByteR(address);
            }
            return data;
        }
    }

    public static class Factory<T>
    {
        public static T Create<U>(params object[] args) where U : T
        {
            return (T)Activator.CreateInstance(typeof(U), args);
        }
    }
}

namespace Intel.SSR.Hardware.EEproms.Intec
{
    /// <summary>The Intec debug ports found on the board.</summary>
    public static class IntecOperations
    {
        public static List<Intel.SSR.Data.Intec.IntecDevice> Devices
        {
            get { return Board.Intec; }
        }
    }
}
