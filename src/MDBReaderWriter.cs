/*
 * Reads and writes hardware values described by database template records, dispatching on each
 * record's access_type string to a reader or writer that talks to EEPROMs, SMBus and I2C devices,
 * PCI and memory-mapped registers, debug probes, USB-attached units and Python scripts.
 * ReadTemplate1 and WriteTemplate1 are the entry points. Most readers get a host interface through
 * GetTargetHostInterface, which reuses entries of hostInterfacesCashe in the order given by
 * requestedHInterface, then turn raw bytes or registers into a hex string with
 * RegistersMaster.GetStringValueAfterMaskAndShift using the record's mask and shift. Readers
 * mostly report failure as ConstData.NR, while the dispatcher turns a null or empty result into
 * "NA". Shared state includes the interface caches, the lazily created ITP2commands object, the
 * pythonRetType slot filled from script output, and a static parent serial that child Intec reads
 * depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Collections;
using System.Globalization;

using tutilities;
using stlibs;
using Intel.SSR.Services.I2C;
using Intel.SSR.Services.HostInterface;
using Intel.DAL.Services.TargetTopology;
using Intel.SSR.Hardware.TR;
using Intel.SSR.Hardware.EEproms;
using Intel.SSR.Hardware.PlatformCfgXml;
using Intel.SSR.Hardware.Intec;
using Intel.SSR.Formats.Fru;
using Intel.SSR.Services.Smbus;
using Intel.SSR.Hardware.Fru;
using Intel.SSR.Common.Templates;
using Intel.SSR.Hardware.Pss;
using Intel.SSR.Hardware.Usb;
using Intel.SSR.Common.Paths;
using Intel.SSR.Wrappers.PythonWrapper;
using Intel.SSR.Wrappers.XDPWrapper;
using Intel.SSR.Services.PowerSplitter;
using Intel.SSR.Services.ProbeCPU;
using Intel.SSR.Services.PDU;
using Intel.SSR.Services.USBController;
using Intel.Ipc;
using Intel.SSR.Formats.Blt;

namespace Intel.SSR.DataBase.Mdb
{
    public class MDBReaderWriter
    {
        stlibs.stlibs m = null;
        /// <summary>
        /// Requested host-interface types, searched in array order when a cached interface is
        /// looked up and passed whole to HInterfaceFactory.OpenInterface when a new one is opened.
        /// Element [0] alone drives the probe-specific branches in GetI2CHostInterface,
        /// ReadMSRRegister, ReadDebugPortHardwareType and ReadConfigurationSpace, so a null or
        /// empty array makes those throw or skip their probe paths.
        /// </summary>
        private HostInterfaceType[] requestedHInterface = null;
        /// <summary>
        /// The getter and setter hand out and store the array object itself rather than a copy, so
        /// a later write to element [0] by ReadConfigurationSpace is visible through both this
        /// property and any reference the caller kept.
        /// </summary>
        public HostInterfaceType[] RequestedHInterface
        {
            get { return this.requestedHInterface; }
            set { this.requestedHInterface = value; }
        }
        /// <summary>
        /// Set the requested interface in order to handle multiple clients connected concurrencly
        /// </summary>
        /// <param name="requestedHInterface"></param>
        public void SetRequestedHInterface(params HostInterfaceType[] requestedHInterface)
        {
            // Stores the params array exactly as passed; when a caller supplies an existing array
            // rather than separate arguments, ReadConfigurationSpace's in-place rewrite of element
            // [0] also changes that caller's array.
            this.requestedHInterface = requestedHInterface;
        }

        /// <summary>
        /// Created and initialized on first use by GetItp2Obj and then shared by every ITP-based
        /// reader of this instance: fuse, CR and UCRB reads, the probe serial number and hardware
        /// type, and UnlockCPU.
        /// </summary>
        ITP2commands itp2 = null;

        // kind of cash. every tiem we open HInterface with value HostInterfaceType.HOST_INTERFACE_TYPE_AUTO or we inizialize the class wiith new HostInterface,
        // we are save it in hostInterfacesCashe to ensure that we read from the last active HostInterface.
        private List<IHostInterface> hostInterfacesCashe = null;

        // cash for  easy access to i2c inerfaces
        private IDictionary<Intel.SSR.Services.I2C.I2CDevice, Intel.SSR.Services.I2C.I2CInterface> i2cConnectorsCashe = null;

        #region C'tor
        /// <summary>
        /// Result slot for the Python-based readers: reset to ConstData.NR before each script runs
        /// and overwritten by m_Wtinfo whenever the script reports a line that starts with "$$";
        /// the reader returns whatever the slot holds when the script finishes.
        /// </summary>
        private string pythonRetType = ConstData.NR;
        /// <summary>
        /// Leaves the caches, requestedHInterface and the stlibs reference null; only the other
        /// constructors create hostInterfacesCashe and i2cConnectorsCashe, which
        /// GetTargetHostInterface and GetI2CHostInterface use directly.
        /// </summary>
        public MDBReaderWriter()
        {
        }
        /// <summary>
        /// Shared setup chained by the public constructors: creates empty interface caches, so the
        /// first lookup of each interface type opens a new interface.
        /// </summary>
        private MDBReaderWriter(stlibs.stlibs m)
        {
            this.m = m;
            this.hostInterfacesCashe = new List<IHostInterface>();
            this.i2cConnectorsCashe = new Dictionary<Intel.SSR.Services.I2C.I2CDevice,
                Intel.SSR.Services.I2C.I2CInterface>();
        }
        /// <summary>
        /// requestedHInterface may list several types; lookups return the first of them that is
        /// already cached, in the order given here.
        /// </summary>
        public MDBReaderWriter(stlibs.stlibs m, params HostInterfaceType[] requestedHInterface)
            : this(m)
        {
            this.m = m;
            this.requestedHInterface = requestedHInterface;
        }
        /// <summary>
        /// Seeds the cache with an already opened interface and narrows requestedHInterface to that
        /// interface's own type, so later lookups find it first. The AUTO entry only sizes the
        /// one-element array and is replaced on the next line; with a null hif the requested types
        /// stay null.
        /// </summary>
        public MDBReaderWriter(IHostInterface hif, stlibs.stlibs m) : this(m)
        {
            if (hif != null)
            {
                this.hostInterfacesCashe.Add(hif);
                this.requestedHInterface = new HostInterfaceType[] { HostInterfaceType.HOST_INTERFACE_TYPE_AUTO };
                this.requestedHInterface[0] = hif.GetInterfaceType();
            }
        }
        #endregion C'tor

        #region Helpers

        /// <summary>
        /// Get the ITP2commands object
        /// </summary>
        /// <returns></returns>
        private ITP2commands GetItp2Obj()
        {
            // Initialize runs only on the call that creates the object; every later call returns
            // the same cached instance without initializing again.
            if (this.itp2 == null)
            {
                this.itp2 = new ITP2commands();
                this.itp2.Initialize();
                return this.itp2;
            }
            else
            {
                return this.itp2;
            }
        }

        /// <summary>
        /// Return I2C connector interface
        /// </summary>
        /// <param name="_params">[address,bus,offset]</param>
        /// <returns></returns>
        private I2CInterface GetI2CHostInterface(params object[] _params)
        {
            I2CDevice deviceType;
            // Only element [0] of requestedHInterface chooses the I2C device: the IPC probe maps
            // to N_SST_IPC, the ITP probe to N_SST_ITP, and any other type throws here.
            if (this.requestedHInterface[0] == HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_IPC)
            {
                deviceType = I2CDevice.N_SST_IPC;
            }
                // We assume that only IPC and ITP I2C interfaces are supported
            else if (this.requestedHInterface[0] == HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP)
            {
                deviceType = I2CDevice.N_SST_ITP;
            }
            else
            {
                throw new Exception("Unsupported I2C interface type");
            }
            // One connector is cached per device type for the life of this object. _params are
            // used only when a type is first opened, so a later call with different parameters
            // still receives the connector opened by the first call.
            if (i2cConnectorsCashe.ContainsKey(deviceType) == true)
            {
                return i2cConnectorsCashe[deviceType];
            }
            else
            {
                I2CInterface i2cInterface = I2CInterfaceFactory.OpenInterface(deviceType, _params);
                i2cConnectorsCashe.Add(deviceType, i2cInterface);
                return i2cInterface;
            }
        }

        /// <summary>
        /// In case of probe obj=null, in case of target device we return the first host interface we have opened.
        /// </summary>
        /// <param name="memType"></param>
        /// <returns></returns>
        private IHostInterface GetTargetHostInterface(MemSpaceType memType, params HostInterfaceType[] requestedHInterface)
        {
            try
            {
                
                // PCI host accesses get a fresh DWORD_IO interface on each call of this overload;
                // it is neither looked up in nor added to hostInterfacesCashe.
                if (memType == MemSpaceType.MemorySpacePCIHost)
                {
                    return HInterfaceFactory.OpenInterface(HostInterfaceType.HOST_INTERFACE_TYPE_DWORD_IO, null);
                }

                //Check if the host interface is alrady opened. 
                
                int i, j;
                // The outer loop runs over requested types and the inner one over the cache, so
                // request order sets priority: with requested {ITP, IPC} and both cached, the ITP
                // interface is returned even if IPC was opened first. A hit is returned without
                // the liveness read that the overload without memType performs.
                for (i = 0; i < requestedHInterface.Length; i++)
                {
                    for (j = 0; j < hostInterfacesCashe.Count; j++)
                    {
                        if (hostInterfacesCashe[j].GetInterfaceType() == requestedHInterface[i])
                        {
                            return hostInterfacesCashe[j];
                        }
                    }
                }

                // If not, open new one, if fail throw exception. 
                IHostInterface storeHI = HInterfaceFactory.OpenInterface(requestedHInterface);
                // The newly opened interface is appended so the next lookup for its type finds it
                // instead of opening another one.
                this.hostInterfacesCashe.Add(storeHI);
                return storeHI;
                
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private IHostInterface GetTargetHostInterface(params HostInterfaceType[] requestedHInterface)
        {
            try
            {
                //Check if the host interface is alrady opened. 
                IHostInterface storeHI;
                int i, j;
                // Same request-ordered search as the memType overload, but each hit is first
                // tested with a 32-bit read at address 0x20000; only whether that read throws
                // matters, its value is discarded.
                for (i = 0; i < requestedHInterface.Length; i++)
                {
                    for (j = 0; j < hostInterfacesCashe.Count; j++)
                    {
                        if (hostInterfacesCashe[j].GetInterfaceType() == requestedHInterface[i])
                        {
                            // We openned it but the connection could get lost (cable was reset,power state etc...). 
                            // If the connection is lost, we try to openn it gain (if exception we was throw a new excpetion). 
                            try
                            {
                                hostInterfacesCashe[j].HTreadUint(0x20000);
                            }
                            catch (Exception)
                            {
                                // We try to reopen the connection
                                storeHI = HInterfaceFactory.OpenInterface(requestedHInterface);
                                // The replacement takes the stale entry's slot, so the cache does
                                // not grow on reconnects; if reopening throws, the exception
                                // reaches the caller and the stale entry stays in place.
                                hostInterfacesCashe[j] = storeHI;
                                return storeHI;
                            }
                            return hostInterfacesCashe[j];
                        }
                    }
                }
                // If we have get here, it is time to open new interface and store in the list. 
                storeHI = HInterfaceFactory.OpenInterface(requestedHInterface);
                this.hostInterfacesCashe.Add(storeHI);
                return storeHI;
                
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Open Host Interface and store it in the list
        /// </summary>
        /// <param name="memType"></param>
        /// <returns></returns>
        private IHostInterface GetTargetHostInterface(MemSpaceType memType)
        {
            try
            {
                // Delegates with the instance's own requestedHInterface, so PCI host accesses
                // still bypass the cache and other memory spaces get a cached interface without a
                // liveness read.
                return GetTargetHostInterface(memType, this.requestedHInterface);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Open Host Interface and store it in the list
        /// </summary>
        /// <returns></returns>
        private IHostInterface GetTargetHostInterface()
        {
            try
            {
                // Delegates to the overload that probes cached interfaces with a test read; most
                // readers in this class reach the target through this call.
                return GetTargetHostInterface(this.requestedHInterface);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion Helpers

        #region Write Funcitons

        /// <summary>
        /// Handle layer between the callee and write_eeprom_value_x_x_x_x functions.
        /// </summary>
        public void WriteTemplate1(Template1 template, stlibs.stlibs m, object extra)
        {
            // Card number -1 marks a write with no card context; _WriteTemplate1 does not use
            // cardNumber in any of its cases.
            _WriteTemplate1(template, -1, m, extra);
        }
        public void WriteTemplate1(Template1 template, int cardNumber, stlibs.stlibs m, object extra)
        {
            _WriteTemplate1(template, cardNumber, m, extra);
        }
        /// <summary>
        /// Matches access_type after ToLower, so the stored casing does not matter. Only the
        /// DevaSys case reads extra, which must hold a boxed int (the card number); anything else
        /// makes the cast throw InvalidCastException, which reaches the caller.
        /// </summary>
        private void _WriteTemplate1(Template1 template, int cardNumber, stlibs.stlibs m, object extra)
        {
            try
            {
                // Unknown access types are ignored silently; a writer's failure is thrown to the
                // caller.
                switch (template.access_type.ToLower())
                {
                    case "write_eeprom_value_primary_smbus_one_byte_offset":
                        WriteEEpromValuePrimarySmbusOneByteOffset(template);
                        break;
                    case "write_eeprom_value_devasys_two_bytes_offset":
                        WriteEEpromValueDevaSysTwoBytesOffset(template, m, (int)extra);
                        break;
                    case "write_eeprom_value_secondary_smbus_one_byte_offset":
                        WriteEepromValueSecondarySmbusOneByteOffset(template);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region Read Functions
        /// <summary>
        /// Both card and child indexes are -1 here, meaning no card context; readers that index by
        /// card, such as the Intec and power-splitter ones, need an overload that passes real
        /// numbers.
        /// </summary>
        public string ReadTemplate1(Template1 template, stlibs.stlibs m, object extra)
        {
            return _ReadTemplate1(template, -1, -1, m, extra);
        }

        public string ReadTemplate1(Template1 template, int cardNumber, stlibs.stlibs m, object extra)
        {
            return _ReadTemplate1(template, cardNumber, -1, m, extra);
        }

        /// <summary>
        /// childCard matters only to the Intec readers, where -1 selects the parent device at
        /// cardNumber and any other value selects that child of the parent.
        /// </summary>
        public string ReadTemplate1(Template1 template, int cardNumber, int childCard, stlibs.stlibs m, object extra)
        {
            return _ReadTemplate1(template, cardNumber, childCard, m, extra);
        }

        /// <summary>
        /// Handle layer between the callee and HW generic functions. 
        /// </summary>
        /// <param name="template"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private string _ReadTemplate1(Template1 template, int cardNumber, int childCard, stlibs.stlibs m, object extra)
        {
            // Two no-result markers exist: "NA" comes from this dispatcher (null template, a
            // record whose comments field is "NA" in any casing, an unmatched access_type, a
            // Type1-4 id absent from the XML database, init_ddr4, or an empty reader result),
            // while the readers report their own failures as ConstData.NR.
            string retData = "NA";
            try
            {
                if (template == null)
                    return "NA";

                // fast way to check Template record state. If it's not "NA" I read from register, otherwise I do nothing
                if (template.comments.ToUpper() == "NA")
                    return "NA";

                // Matching is on the lowercased access_type. The cr, ucrb, ucrb64,
                // fusereadphysical, fusereadlogical and DevaSys EEPROM read cases cast extra to
                // int, so callers must pass a boxed int there: an index into the ITP uncore list
                // for the ITP readers, or the DevaSys card number.
                switch (template.access_type.ToLower())
                {
                    case "read_eeprom_value_devasys_two_bytes_offset":
                        // extra is the DevaSys card number here; the other arguments of the record
                        // choose address, offset and size.
                        retData = ReadEEpromValueDevaSysTwoBytesOffset(template, m, (int)extra);
                        break;
                    case "const_memory":
                        retData = ReadConstMemoryMapped(template, cardNumber, m);
                        break;
                    case "memory":
                        retData = ReadMemoryMapped(template, cardNumber, m);
                        break;
                    case "fx3":
                        retData = ReadFx3Interface(template, cardNumber, m);
                        break;
                    case "smbusblockmode":
                        retData = ReadSMBUSblockMode(template, m);
                        break;
                    case "smbusbytemode":
                        retData = ReadSMBUSbyteMode(template, m);
                        break;
                    case "read_ddr4_spd_image":
                        retData = ReadDDR4SpdImage(template, m);
                        break;
                    case "init_ddr4":
                        // Runs only for its side effect of selecting SPD page 0; retData keeps its
                        // initial "NA", so this record reads back as "NA".
                        InitDDR4();
                        break;
                    case "type1":
                        // The device id is looked up without its 0x prefix in the XML database at
                        // DefaultPaths.pathToXmlDB; when no Type1 entry exists, retData keeps "NA"
                        // and no hardware is touched. The type2, type3 and type4 cases follow the
                        // same pattern with their own lookup.
                        Type1 tp1 = ModulesDBMaster.GetType1(Converter.Remove0x(template.devid), DefaultPaths.pathToXmlDB);
                        if (tp1 == null)
                        {
                            break;
                        }

                        retData = ReadType1(tp1, template, m);
                        break;
                    case "type2":
                        Type2 tp2 = ModulesDBMaster.GetType2(Converter.Remove0x(template.devid), DefaultPaths.pathToXmlDB);
                        if (tp2 == null)
                        {
                            break;
                        }

                        retData = ReadType2(tp2, template, m);
                        break;
                    case "type4":
                        Type4 tp4 = ModulesDBMaster.GetType4(Converter.Remove0x(template.devid), DefaultPaths.pathToXmlDB);
                        if (tp4 == null)
                        {
                            break;
                        }

                        retData = ReadType4(tp4, template, m);
                        break;
                    case "type3":
                        Type3 tp3 = ModulesDBMaster.GetType3(Converter.Remove0x(template.devid), DefaultPaths.pathToXmlDB);
                        if (tp3 == null)
                        {
                            break;
                        }
                        retData = ReadType3(tp3, template, m);
                        break;
                    case "cr":
                        // ReadCRregister receives extra as did but reads from core 0 regardless of
                        // its value.
                        retData = ReadCRregister(template, m, (int)extra);
                        break;
                    case "ucrb":
                        retData = ReadUCRBregister(template, m, (int)extra);
                        break;
                    case "ucrb64":
                        retData = ReadUCRB64register(template, m, (int)extra);
                        break;
                    case "fusereadphysical":
                        retData = FuseReadPhysical(template, m, (int)extra);
                        break;
                    case "fusereadlogical":
                        retData = FuseReadLogical(template, m, (int)extra);
                        break;
                    case "config":
                        retData = ReadConfigurationSpace(template, m);
                        break;
                    case "vcdi2cdevice":
                        // The two VCD readers take their interface from the device's PCI BAR,
                        // chosen per card when cardNumber is not -1.
                        retData = VcdI2cDevice(template, cardNumber, m);
                        break;
                    case "vcd_i2c_ip":
                        retData = VcdI2cIp(template, cardNumber, m);
                        break;
                    case "fx3_fpga_i2c_fru_two_bytes_offset":
                        // Unlike the other VCD FRU readers, this one opens an FX3 interface
                        // instead of resolving a PCI BAR.
                        retData = Fx3FruVcdI2cDeviceTwoBytesOffset(template, cardNumber);
                        break;
                    case "fx3_vcd_i2c_device":
                        retData = Fx3VcdI2cDevice(template, cardNumber, m);
                        break;
                    case "plx81xxeepromversion":
                        retData = ReadPLX81xxEEpromVersion(template, cardNumber, m);
                        break;
                    case "plx82xxeepromversion":
                        retData = ReadPLX82xxEEpromVersion(template, cardNumber, m);
                        break;
                    case "plx85xxeepromversion":
                        retData = ReadPLX85xxEEpromVersion(template, cardNumber, m);
                        break;
                    case "plx82xxeepromvalue":
                        retData = PLX82xxEEpromValue(template, m);
                        break;
                    case "readplx85xxeepromvalue":
                        retData = ReadPLX85xxEEpromValue(template, m);
                        break;
                    case "biosversioncliaccess":
                        retData = BiosVersionCliAccess(template, m);
                        break;
                    case "read_bios_version_by_memory_search":
                        retData = ReadBiosVersionByMemorySearch(template, m);
                        break;
                    case "biosversionpltcfgxmlsv_biosversioncliaccess":
                        retData = BiosversionPltcfgXmlSvBiosversionCliAccess(template, m);
                        break;
                    case "msr":
                        retData = ReadMSRRegister(template, m);
                        break;
                    case "blockread":
                        retData = BlockRead(template, m);
                        break;
                    case "worddataw_blockread":
                        retData = WordDataWBlockread(template, m);
                        break;
                    case "uncoresmbus":
                        retData = UncoreSmbus(template, m);
                        break;
                    case "bios_version_plt_cfg_xml_sv":
                        retData = BiosVersionPltcfgXmlSv(template);
                        break;
                    case "fruvcdi2cdevice":
                        retData = FruVcdI2cDevice(template, cardNumber);
                        break;
                    case "fru_vcd_i2c_ip":
                        retData = FruVcdI2cIp(template, cardNumber);
                        break;
                    case "frusmbusprimaryaccessonebyteoffset":
                        retData = ReadFruFieldPrimarySmbusOneByteOffset(template);
                        break;
                    case "frusmbussecondaryaccessproxymodetwobytesoffset":
                        retData = ReadFruSmbusSecondaryAccessProxyModeTwoBytesOffset(template);
                        break;
                    case "smbus_process":
                        retData = ReadSmbusProcess(template);
                        break;
                    case "smb_process":
                        retData = ReadSmbProcess(template);
                        break;
                    case "smbus_bytedataread":
                        retData = ReadSmbusByteDataRead(template);
                        break;
                    case "smbus_word_read":
                        retData = ReadSmbusWordRead(template);
                        break;
                    case "read_mcu_card_register":
                        retData = ReadMcuCardRegister(template);
                        break;
                    case "mcu_card_proxy_mode":
                        retData = ReadMcuCardProxyMode(template);
                        break;
                    case "itp_serial_number":
                        retData = ReadItpSerialNumber();
                        break;
                    case "itp_hardware_type":
                        retData = ReadItpHardwareType();
                        break;
                    case "ltb_hardware_type":
                        retData = ReadLTBHardwareType();
                        break;
                    case "ltb_serial_number":
                        retData = ReadLTBSerialNumber();
                        break;
                    case "ltb_software_revision":
                        retData = ReadLTBSwRevision();
                        break;
                    case "ltb_frimware_revision":
                        retData = ReadLTBFwRevision();
                        break;
                    case "intec_device_mode":
                        // The Intec readers receive both indexes; they are the only cases in this
                        // switch that use childCard.
                        retData = ReadIntecMode(cardNumber, childCard);
                        break;
                    case "parent_serial_number":
                        retData = ReadParentIntecSerial(cardNumber, childCard);
                        break;
                    case "intec_serial_number":
                        retData = ReadIntecSerial(cardNumber, childCard);
                        break;
                    case "intec_device_name":
                        retData = ReadIntecName(cardNumber, childCard);
                        break;
                    case "intec_device_version":
                        retData = ReadIntecVersion(cardNumber, childCard);
                        break;
                    case "intec_device_isthconnected":
                        retData = ReadIntecThStatus(cardNumber, childCard);
                        break;
                    case "intec_device_type":
                        retData = ReadIntecHardwareType(cardNumber, childCard);
                        break;
                    case "bellwin_ps_sn":
                        // cardNumber picks the power splitter by position in the list returned by
                        // PowerSplitterInterfcaeControl.
                        retData = ReadBellwinPsSerialNumber(template, cardNumber);
                        break;
                    case "devasys_sn":
                        retData = ReadDevaSysSerialNumber(template, cardNumber);
                        break;
                    case "devasys_getheatsink":
                        retData = ReadDevaSysHeatsink(template, cardNumber);
                        break;
                    case "read_eeprom_value_primary_smbus_one_byte_offset":
                        retData = ReadEEpromValuePrimarySmbusOneByteOffset(template);
                        break;
                    case "read_eeprom_value_secondary_smbus_one_byte_offset":
                        retData = ReadEepromValueSecondarySmbusOneByteOffset(template);
                        break;
                    case "frusmbusprimaryaccesstwobytesoffset":
                        retData = frusmbusprimaryaccesstwobytesoffset(template);
                        break;
                    case "frudiskonkeyi2csmbusprimarytwobyteoffset":
                        retData = ReadFruDiskOnKeyI2CSmbusPrimaryTwoByteOffset(template);
                        break;
                    case "readfrufieldfromdiskonkey":
                        retData = ReadFruFieldFromDiskOnKey(template);
                        break;
                    case "ttk_sn":
                        // cardNumber picks an entry of the connected-device list, so the default
                        // -1 from the two-argument ReadTemplate1 overload gives ConstData.NR.
                        retData = ReadTtkSerialNumber(template, cardNumber);
                        break;
                    case "ksc_revision":
                        retData = ReadKscVersion(template, cardNumber);
                        break;
                    case "python_script":
                        // cardNumber is passed but not used by the script runner.
                        retData = PythonScript(template, cardNumber);
                        break;
                    case "sys_ctl_fpga":
                        retData = ReadSysCtlFpga(template, cardNumber);
                        break;
                    // Three access types share one reader; it passes the original access_type
                    // string to Enum.Parse, so the stored casing matters there even though this
                    // switch ignores it.
                    case "bxt_rvp_faba_i2c_dbg_0":
                    case "bxt_rvp_fabb_i2c_dbg_0":
                    case "bxt_rvp_i2c_pti":
                        retData = ReadBXTRVPPssDeviceFields(template);
                        break;
                    case "psscpusoci2ctwobyteoffset":
                        retData = ReadPssDeviceFieldSocCpuI2c(template);
                        break;
                    case "read_eeprom_value_primary_smbus_one_byte_offset_convert_to_ascii":
                        retData = ReadEEpromValuePrimarySmbusOneByteOffsetConvertToAscii(template);
                        break;
                    // Both spellings of the DiskOnKey FRU read map to the same method as the
                    // "readfrufieldfromdiskonkey" case above.
                    case "read_fru_field_from_diskonkey":
                        retData = ReadFruFieldFromDiskOnKey(template);
                        break;
                    case "read_ddr4_spd_bytes_python":
                        retData = ReadDdr4SpdBytesPython(template);
                        break;
                    case "psssoci2ctwobyteoffset":
                        retData = ReadPssDeviceFieldSocIpcI2c(template);
                        break;
                    case "read_usb_controller_data":
                        retData = ReadUSBControllerData(template);
                        break;
                    case "read_bios_mrc_revision":
                        retData = ReadMrcRevision(template);
                        break;
                    case "read_pdu_data":
                        // The PDU reader suppresses every failure, including an absent PDU, and
                        // returns ConstData.NR.
                        retData = ReadPDUData(template);
                        break;
                    case "read_blt_data":
                        retData = ReadBltData(template);
                        break;
                    case "read_blt_data_generic":
                        retData = ReadBltDataGeneric(template);
                        break;
                    default:
                        break;
                }

                // Empty results become "NA", for example an empty PDU reply or a script that
                // reported "$$$$"; ConstData.NR from a reader passes through unchanged.
                if (String.IsNullOrEmpty(retData))
                {
                    return "NA";
                }

                return retData;
            }
            catch (Exception e)
            {
                // Exceptions that escape a reader, such as Intec index errors or an invalid cast
                // of extra, reach the caller of ReadTemplate1.
                throw e;
            }
        }

        /// <summary>
        ///     Read the requested device information from the PDU
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private string ReadPDUData(Template1 template)
        {
            string retData = string.Empty;
            IPDUConfig config = null;
            IPDUInterface pdu = null;
            try
            {
                // The PDU object is obtained before the credential check so the finally block can
                // close it on every later failure.
                pdu = PDUInterfaceControl.GetPDUInterfaces();


                // Empty credentials throw here, but the catch-all below turns that into
                // ConstData.NR like any other failure.
                if (string.IsNullOrEmpty(template.spare3) || string.IsNullOrEmpty(template.spare2))
                {
                    throw new Exception("No username or password provided");
                }

                // spare3 holds the password as Base64 of its UTF-8 bytes; text that is not valid
                // Base64 throws FormatException and also ends as ConstData.NR.
                var readBytes = Convert.FromBase64String(template.spare3);
                string pwd = Encoding.UTF8.GetString(readBytes);
                config = PDUConfigInterfaceControl.GetPduConfigInterface(PduConfigType.TypeIni);

                PduConfigData pduConfigData = config.GetPduConfigData();

                // The PDU address comes from the INI-based PDU configuration, not from the
                // template; spare2 is the user name.
                pdu.Open(pduConfigData.IP, template.spare2, pwd);

                string databaseArguments = template.arguments;
                string pduRetVal = string.Empty;

                // Splits on both ',' and ';', so "a,b;c" becomes three arguments; a null arguments
                // field throws and the method returns ConstData.NR.
                string[] arguments = databaseArguments.Split(new char[] { ',', ';' });
                if (arguments != null && arguments.Length > 0)
                {
                    // spare4, the argument list and the configured port numbers are all handed to
                    // GetDeviceInfo, whose reply is returned as is.
                    pduRetVal = pdu.GetDeviceInfo(template.spare4, new List<string>(arguments), pduConfigData.PortNumbers);
                }

                return pduRetVal;
            }
            // Suppress exception when PDU is not on site
            catch
            {
                return ConstData.NR;
            }
            finally
            {
                // The PDU is closed even when opening or reading failed, as long as
                // GetPDUInterfaces returned an object.
                if(pdu != null)
                {
                    PDUInterfaceControl.Close(pdu);
                }
            }

        }

        /// <summary>
        /// This method remove u-control over itp-cpu in order to run it in D3 mode. 
        /// </summary>
        private void UnlockCPU()
        {
            // Uses the shared ITP2commands instance; every failure, including ITP initialization
            // inside GetItp2Obj, is swallowed so that ReadDevaSysHeatsink continues regardless.
            ITP2commands itp2 = null;
            try
            {
                itp2 = GetItp2Obj();
                itp2.Unlock();
            }
            catch (Exception)
            {
            }
        }

        private string ReadDdr4SpdBytesPython(Template1 template)
        {
            // A private stlibs instance routes the script's text output to m_Wtinfo, which stores
            // any "$$"-marked line in pythonRetType; the method returns that field after the
            // script finishes, or ConstData.NR when nothing was reported or the run threw.
            stlibs.stlibs mStlibs = new stlibs.stlibs();
            PythonProcess pp = null;
            mStlibs.Wtinfo += new stlibs.IInfoEventHandler(m_Wtinfo);

            try
            {
                pythonRetType = ConstData.NR; // by default we return NR
                // Interpreter choice: version and arguments give C:\<version>\python.exe with
                // arguments; arguments alone use the arguments-only constructor; neither uses the
                // default constructor; version alone gives the explicit executable without
                // arguments. For example python_version "Python27" resolves to
                // C:\Python27\python.exe.
                if (!string.IsNullOrEmpty(template.python_version) && !string.IsNullOrEmpty(template.python_arguments))
                {
                    pp = new PythonProcess(mStlibs, @"C:\" + template.python_version + @"\python.exe", template.python_arguments);
                }
                else if (string.IsNullOrEmpty(template.python_version) && !string.IsNullOrEmpty(template.python_arguments))
                {
                    pp = new PythonProcess(template.python_arguments, mStlibs);
                }
                else if (string.IsNullOrEmpty(template.python_version))
                {
                    pp = new PythonProcess(mStlibs);
                }
                else
                {
                    pp = new PythonProcess(mStlibs, @"C:\" + template.python_version + @"\python.exe");
                }

                // file_path is combined with Paths.CurrentDirectory; Path.Combine returns
                // file_path unchanged when it is already rooted.
                pp.PyAcriptsExecute(Path.Combine(Intel.SSR.Common.Paths.Paths.CurrentDirectory, template.file_path));
                // If the script reports several "$$" lines, each overwrites the previous one in
                // pythonRetType, so only the last is returned.
                return pythonRetType;
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        private string ReadSysCtlFpga(Template1 template, int cardNumber)
        {
            byte[] retBuffer = null, address, readData = null;
            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            byte i2cLocation;
            uint sample;
            try
            {
                _hif = GetTargetHostInterface();
                // spare1 is the one-byte hex I2C address and offset a hex 32-bit register address.
                i2cLocation = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
                sample = uint.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber);
                // BitConverter lays the 32-bit address out in host byte order; those four bytes
                // form the block write with command 1, and the block read with command 0 then
                // returns the register value.
                address = BitConverter.GetBytes(sample);
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                i2cInterface.BlockWrite(i2cLocation, 1, address);
                retBuffer = i2cInterface.BlockRead(i2cLocation, 0);
                if (retBuffer.Length > 0)
                {
                    // The first reply byte is skipped and the rest copied; an empty reply leaves
                    // readData null, and any resulting conversion failure returns ConstData.NR.
                    readData = new byte[retBuffer.Length - 1];
                    System.Buffer.BlockCopy(retBuffer, 1, readData, 0, readData.Length);
                }
                // The copied bytes become a 32-bit value that is masked and shifted by the
                // template.
                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(readData),
                                                                    Converter.HexStringToUint(template.mask),
                                                                    Int32.Parse(template.shift)); 
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                // The SMBus interface is closed on every path, including parse failures before it
                // was opened.
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
        }

        /// <summary>
        /// Same flow and interpreter choice as ReadDdr4SpdBytesPython; cardNumber is not used.
        /// </summary>
        private string PythonScript(Template1 template, int cardNumber)
        { 
            stlibs.stlibs mStlibs = new stlibs.stlibs();
            PythonProcess pp = null;
            mStlibs.Wtinfo += new stlibs.IInfoEventHandler(m_Wtinfo);

            try
            {
                // Reset before each run so a value reported by an earlier script cannot be
                // returned when this one reports nothing.
                pythonRetType = ConstData.NR; // by default we return NR
                if (!string.IsNullOrEmpty(template.python_version) && !string.IsNullOrEmpty(template.python_arguments))
                {
                    pp = new PythonProcess(mStlibs, @"C:\" + template.python_version + @"\python.exe", template.python_arguments);
                }
                else if (string.IsNullOrEmpty(template.python_version) && !string.IsNullOrEmpty(template.python_arguments))
                {
                    pp = new PythonProcess(template.python_arguments, mStlibs);
                }
                else if (string.IsNullOrEmpty(template.python_version))
                {
                    pp = new PythonProcess(mStlibs);
                }
                else
                {
                    pp = new PythonProcess(mStlibs, @"C:\" + template.python_version + @"\python.exe");
                }

                pp.PyAcriptsExecute(Path.Combine(Intel.SSR.Common.Paths.Paths.CurrentDirectory, template.file_path));
                return pythonRetType;
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        /// <summary>
        /// Receives each text line the script's stlibs reports; only lines starting with "$$"
        /// change the result. Trim('$') strips every leading and trailing '$' but no spaces, so
        /// "$$0x1F$$" becomes "0x1F", "$$ok" becomes "ok" and "$$ a $$" becomes " a ".
        /// </summary>
        private void m_Wtinfo(string s)
        {
            if (s.StartsWith(@"$$"))
            {
                this.pythonRetType = s.Trim(new char[] { '$' }).Trim(new char[] { '$' });
            }
        }

        private string ReadDevaSysHeatsink(Template1 template, int cardNumber)
        {
            try
            {
                // With no DevaSys device attached the method returns ConstData.NR without touching
                // the CPU.
                Byte num = DevaSys.GetNumberOfConnectedDevices();
                
                if (num > 0)
                {
                    // Remove U-contorl over itp-cpu 
                    // DevaSys resets cpu via bmc (MFR_DAB_SWI_STRAPS), and in this case
                    // u-control over itp-cpu should be removed before DevaSys init in order to be able to read HFM
                    UnlockCPU();
                    // IsoThermLib is built on a DevaSys I2C provider with the value 0x80 and reset
                    // before reading; bit 6 of the returned BitArray alone decides the result,
                    // STR_00000001 when set and STR_00000000 when clear.
                    IsoThermLibrary.II2cConnector connector = new IsoThermLibrary.DevasysI2cProvider();
                    IsoThermLibrary.IsoThermLib DevasysInstance = new IsoThermLibrary.IsoThermLib(connector, 0x80);
                    DevasysInstance.Reset();
                    BitArray protectionRegister = DevasysInstance.GetHeatsink();
                    if (protectionRegister[6] == true)
                    {
                        return ConstData.STR_00000001;
                    }
                    return ConstData.STR_00000000;
                }
                return ConstData.NR;
            }
            catch (Exception)
            {
                return ConstData.NR;

            }
        }

        private string ReadKscVersion(Template1 template, int cardNumber)
        {
            IHostInterface _hif = null;
            byte commandOffset;
            byte getCommand = 0x00;
            byte dataMSB, dataLSB;
            byte kscEnable = 0x90;	//0x80 or 0x10 returns a Bad Command code 

            try
            {
                // offset is the port used for status and command, sub_offset the port the two
                // version bytes are read from; both are one-byte hex values.
                commandOffset = byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber);
                getCommand = byte.Parse(Converter.Remove0x(template.sub_offset), System.Globalization.NumberStyles.HexNumber);
                _hif = GetTargetHostInterface();

                // Waits until bit 1 (mask 2) of the status port reads 0 before sending the
                // command; if it never does, KscCheckStatus throws and the method returns
                // ConstData.NR.
                KscCheckStatus(_hif, commandOffset, 2, 0);

                _hif.HTIOwriteByte(commandOffset, kscEnable);

                // Two back-to-back reads of the same port give the high part, then the low part;
                // no status poll sits between them.
                dataMSB = _hif.HTIOreadByte(getCommand);
                dataLSB = _hif.HTIOreadByte(getCommand);

                // High part in uppercase hex without padding, low part as two lowercase digits:
                // MSB 0x1 and LSB 0x0A give "1.0a", MSB 0x1C and LSB 0x05 give "1C.05".
                return String.Format("{0:X}.{1:x2}", dataMSB, dataLSB);

            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        private void KscCheckStatus(IHostInterface _hif, byte commandOffset, byte mask, byte validPolarity)
        {
            // Up to ten status values are tested, with a 100 ms sleep after each failing one, so a
            // port that never settles takes about one second before the exception.
            int delay = 100;
            int timeout = 10;
            byte status;
            bool validStatus = false;
            try
            {
                status = _hif.HTIOreadByte(commandOffset);
                for (int i = 0; i < timeout; i++)
                {
                    // The masked bits must equal validPolarity exactly: with mask 2 and polarity
                    // 0, status 0x03 fails and 0x01 passes.
                    if ((status & mask) == validPolarity)
                    {
                        validStatus = true;
                        break;
                    }
                    Thread.Sleep(delay);
                    status = _hif.HTIOreadByte(commandOffset);
                }
                if (validStatus == false)
                {
                    throw new Exception();
                }
            }
            catch (Exception e)
            {
                throw e;
            }            
        }

        

        private string ReadTtkSerialNumber(Template1 template, int cardNumber)
        {
            int iIndex = 0;
            string retData = string.Empty;
            try
            {
                IUsbDevices usbDevices = new UsbDevicesHost();
                // template.comments is both the filter for the connected-device query and the text
                // whose first occurrence starts the serial number.
                List<System.Management.ManagementBaseObject> devicesList = usbDevices.GetConnectedDevices(template.comments);

                // cardNumber indexes the returned list directly; -1 or an index past the end
                // throws and gives ConstData.NR.
                if (Convert.ToString(devicesList[cardNumber]).Contains(template.comments))
                {
                    iIndex = Convert.ToString(devicesList[cardNumber]).IndexOf(template.comments);
                    char[] chars = Convert.ToString(devicesList[cardNumber]).ToUpper().ToCharArray();
                    // Scans from the match over the uppercased text while characters are A-Z or
                    // 0-9, so the matched text itself is included: comments "SN" in the device
                    // text "ID SN12ab-7" gives "SN12AB", stopping at '-'.
                    for (; iIndex < chars.Length && ((chars[iIndex] >= 'A' && chars[iIndex] <= 'Z') || (chars[iIndex] >= '0' && chars[iIndex] <= '9')); iIndex++)
                    {
                        retData += chars[iIndex];
                    }
                }
                if (!string.IsNullOrEmpty(retData))
                {
                    return retData;
                }
                // A device entry that does not contain the filter text leaves retData empty and
                // returns ConstData.NR.
                return ConstData.NR;
            }
            catch (Exception)
            {
                return ConstData.NR;
            }

        }

        private string ReadDevaSysSerialNumber(Template1 template, int cardNumber)
        {
            try
            {
                // cardNumber selects the DevaSys device; any failure, including a bad index,
                // returns ConstData.NR.
                return DevaSys.GetDeviceSerialNumber(cardNumber);
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        private string ReadBellwinPsSerialNumber(Template1 template, int cardNumber)
        {
            try
            {
                var powerSplitterList = PowerSplitterInterfcaeControl.GetPowerSplitterInterfaces();
                // Count <= cardNumber rejects indexes past the end; a negative cardNumber passes
                // this check and fails on the indexer instead, which also ends as ConstData.NR.
                if(powerSplitterList.Count <= cardNumber)
                {
                    this.m.wtdebug("Requested cardNumber does not exist! function: ReadBellwinPsSerialNumber");
                    return ConstData.NR;
                }
                return powerSplitterList[cardNumber].GetDeviceSerialNumber();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        /// <summary>
        /// Return LTB serial Number
        /// </summary>
        /// <returns></returns>
        private string ReadLTBSerialNumber()
        {
            try
            {
                // Each LTB reader trims one field of IpcConnection's debug-port info; any failure,
                // including a null field, returns ConstData.NR.
                return IpcConnection.DeviceService.DeviceDebugPortInfo.SerialNum.Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        /// <summary>
        /// Return LTB Software Revision
        /// </summary>
        /// <returns></returns>
        private string ReadLTBSwRevision()
        {
            try
            {
                return IpcConnection.DeviceService.DeviceDebugPortInfo.SwRevision.Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        /// <summary>
        /// Return LTB Firmware Revision
        /// </summary>
        /// <returns></returns>
        private string ReadLTBFwRevision()
        {
            try
            {
                return IpcConnection.DeviceService.DeviceDebugPortInfo.FwRevision.Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        /// <summary>
        /// Return LTB Hardware Type
        /// </summary>
        /// <returns></returns>
        private string ReadLTBHardwareType()
        {
            try
            {
                return IpcConnection.DeviceService.DeviceDebugPortInfo.Type.Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        private string ReadIntecHardwareType(int cardNumber, int childCardNumber)
        {
            // The Intec readers share one rule: childCardNumber -1 reads the parent at index
            // cardNumber, any other value reads that child of the parent. Index errors are not
            // caught here and reach the caller of ReadTemplate1.
            List<Intel.SSR.Data.Intec.IntecDevice> intecDevices = Intel.SSR.Hardware.EEproms.Intec.IntecOperations.Devices;

            //Null or empty list means that no intec device is connected
            if (intecDevices == null || intecDevices.Count == 0)
                return "NA";

            if (childCardNumber == -1)
                return intecDevices[cardNumber].DeviceType.ToString();
            else
                return intecDevices[cardNumber].Childs[childCardNumber].DeviceType.ToString();
        }
       
        /// <summary>
        /// Read the intec current operation mode(SSR/FWUpdate/Etc.)
        /// </summary>
        /// <param name="cardNumber">cardNumber==-1 for parents, otherwise specify child id</param>
        /// <param name="childCardNumber"></param>
        /// <returns></returns>
        private string ReadIntecMode(int cardNumber, int childCardNumber)
        {
            List<Intel.SSR.Data.Intec.IntecDevice> intecDevices = Intel.SSR.Hardware.EEproms.Intec.IntecOperations.Devices;

            //Null or empty list means that no intec device is connected
            if (intecDevices == null || intecDevices.Count == 0)
                return "NA";

            if (childCardNumber == -1)
                return intecDevices[cardNumber].DeviceOperationMode.ToString();
            else
                return intecDevices[cardNumber].Childs[childCardNumber].DeviceOperationMode.ToString();
        }

        /// <summary>
        /// Reads the Debug ports Name
        /// </summary>
        /// <param name="cardNumber">cardNumber==-1 for parents, otherwise specify child id</param>
        /// <param name="childCardNumber"></param>
        /// <returns></returns>
        private string ReadIntecName(int cardNumber, int childCardNumber)
        {
            List<Intel.SSR.Data.Intec.IntecDevice> intecDevices = Intel.SSR.Hardware.EEproms.Intec.IntecOperations.Devices;

            //Null or empty list means that no intec device is connected
            if (intecDevices == null || intecDevices.Count == 0)
                return "NA";

            if (childCardNumber == -1)
                return intecDevices[cardNumber].Name.ToString();
            else
                return intecDevices[cardNumber].Childs[childCardNumber].Name.ToString();
        }
       
        /// <summary>
        /// Reads the Debug ports SW revision and returns a string as <Major>.<Minor>.<Revision number>
        /// </summary>
        /// <param name="cardNumber">cardNumber==-1 for parents, otherwise specify child id</param>
        /// <param name="childCardNumber"></param>
        /// <returns></returns>
        private string ReadIntecVersion(int cardNumber, int childCardNumber)
        {
            List<Intel.SSR.Data.Intec.IntecDevice> intecDevices = Intel.SSR.Hardware.EEproms.Intec.IntecOperations.Devices;

            //Null or empty list means that no intec device is connected
            if (intecDevices == null || intecDevices.Count == 0)
                return "NA";

            // Parents report their FwBundleVersion, children their own Version.
            if (childCardNumber == -1)
                return intecDevices[cardNumber].FwBundleVersion.ToString();
            else
                return intecDevices[cardNumber].Childs[childCardNumber].Version.ToString();
        }
        /// <summary>
        /// Returns true if a TH module is Connected
        /// </summary>
        /// <param name="cardNumber">cardNumber==-1 for parents, otherwise specify child id</param>
        /// <param name="childCardNumber"></param>
        /// <returns></returns>
        private string ReadIntecThStatus(int cardNumber, int childCardNumber)
        {
            List<Intel.SSR.Data.Intec.IntecDevice> intecDevices = Intel.SSR.Hardware.EEproms.Intec.IntecOperations.Devices;

            //Null or empty list means that no intec device is connected
            if (intecDevices == null || intecDevices.Count == 0)
                return "NA";

            if (childCardNumber == -1)
            {
                // IsThConnected is a bool, so the result is "True" or "False".
                return intecDevices[cardNumber].IsThConnected.ToString();
            }
            else
                return intecDevices[cardNumber].Childs[childCardNumber].IsThConnected.ToString();
        }

        /// <summary>
        /// Static, so every MDBReaderWriter shares it: the last parent serial read through
        /// ReadIntecSerial by any instance is what ReadParentIntecSerial hands to children. Reads
        /// must therefore run parent first, then that parent's children.
        /// </summary>
        private static string intecParentsn = ConstData.NR;
        /// <summary>
        /// Reads the serial number of the parent card if childCardNumber == -1 (we are in the parent context).
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="childCardNumber">cardNumber==-1 for parents, otherwise specify child id</param>
        /// <returns></returns>
        private string ReadIntecSerial(int cardNumber, int childCardNumber)
        {
            // Only the parent context reads hardware; a child record returns ConstData.NR and
            // leaves intecParentsn untouched.
            if (childCardNumber == -1)
            {
                //Access the parent intec device
                IIntecDevice device = IntecInterfaceControl.GetUsbInerfaceObj();
                // Open and the serial queries sit outside any try, so a failing device throws to
                // the caller instead of returning ConstData.NR.
                device.Open(cardNumber);

                //Save the serial number for future calls by childs, if exist
                intecParentsn = device.GetDeviceSerialNumber(cardNumber);

                return device.GetDeviceSerialNumber(cardNumber);
            }
            return ConstData.NR;

        }
        
        /// <summary>
        /// Reads the serial number of the parent card on the child card
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="childCardNumber"></param>
        /// <returns></returns>
        private string ReadParentIntecSerial(int cardNumber, int childCardNumber)
        {
            // Children get the stored parent serial; before any parent read it still holds its
            // initial ConstData.NR.
            if (childCardNumber != -1)
                return intecParentsn;
            else
                return ConstData.NR;
        }

        /// <summary>
        /// Read ItpSn from XdpTool
        /// </summary>
        /// <returns></returns>
        private string ReadItpSerialNumber()
        {
            try
            {
                string ittId = GetItp2Obj().GetXDPSerialNumber().ToString();
                // An empty serial or one made only of zeros, such as "0000", counts as not read.
                if (string.IsNullOrEmpty(ittId) || string.IsNullOrEmpty(ittId.TrimStart(new char[] { '0' })))
                {
                    return ConstData.NR;
                }
                return ittId;
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }
        /// <summary>
        /// Read Hardware type of Xdp pod
        /// </summary>
        /// <returns></returns>
        private string ReadItpHardwareType()
        {
            try
            {
                return GetItp2Obj().GetHardwareType();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        #region MSR

        /// <summary>
        /// Read MSR Register
        /// </summary>
        /// <param name="template"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private string ReadMSRRegister(Template1 template, stlibs.stlibs m)
        {
            // The MSR address is parsed outside the try, so a malformed offset throws to the
            // caller. Inside, only the SML1PCH_1, ITP and IPC probe types read an MSR, each with 0
            // as the first argument.
            uint msrAddress = Converter.HexStringToUint(template.offset);
            ulong msrValue = 0;
            try
            {
                if (this.requestedHInterface != null)
                {
                    if (this.requestedHInterface[0] == HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_SML1PCH_1)
                    {
                        msrValue = ProbeCPUInterfaceControl.GetHostCPU().ReadMsr(0, msrAddress);
                    }
                    else if (this.requestedHInterface[0] == HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP)
                    {
                        msrValue = ProbeCPUInterfaceControl.GetItpProbe().ReadMsr(0, msrAddress);
                    }
                    else if (this.requestedHInterface[0] == HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_IPC)
                    {
                        msrValue = ProbeCPUInterfaceControl.GetIpcProbe().ReadMsr(0, msrAddress);
                    }
                }
                // When no branch matched, msrValue is still 0, so the masked and shifted 0 is
                // returned rather than ConstData.NR; the 64-bit mask overload keeps the upper 32
                // bits.
                return RegistersMaster.GetStringValueAfterMaskAndShift(msrValue,
                                                                            Converter.HexStringToUlong(template.mask),
                                                                            Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }
        #endregion

        #region BIOS Version

        /// <summary>
        /// Read Bios Version by Memory Search
        /// </summary>
        /// <param name="template"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private string ReadBiosVersionByMemorySearch(Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            int searchIndex = 1;
            uint searchAddressStart, searchAddressEnd;
            uint searchAddress;
            uint searchStep = 0x400;
            ulong readVersion;
            string biosVersion = ConstData.NR;
            bool biosVersionFound = false;
            uint counter = 0;

            try
            {
                _hif = GetTargetHostInterface();

                if (searchIndex == 1)
                {
                    // Start = 0xFFFFFFFF - 0x400 + 1 + 4 = 0xFFFFFC04; each step goes down 0x400,
                    // so every probe sits 4 bytes past a 1 KB boundary. The last address not below
                    // 0xFF800000 is 0xFF800004, giving at most 8192 reads.
                    searchAddressStart = 0xFFFFFFFF - searchStep + 1 + 4;
                    searchAddressEnd = 0xFF800000;
                }
                else
                {
                    searchAddressStart = 0xFFFF0;
                    searchAddressEnd = 0xE0000;
                }
                
                for (searchAddress = searchAddressStart; searchAddress >= searchAddressEnd; )
                {
                    readVersion = _hif.HTreadUlong(searchAddress);
                    // The 8-byte value at each address is compared with a fixed signature
                    // constant; on a match the break skips the step, so searchAddress still points
                    // at the signature.
                    if (readVersion == 0x2449534F49424924)	//"$IBIOSI$"
                    {
                        biosVersionFound = true;
                        break;
                    }
                    searchAddress -= searchStep;
                    counter++;
                }
                if (biosVersionFound == true)
                {
                    // Of the 64 bytes after the signature, the bytes at offsets 0, 26, 28, 30, 32,
                    // 38 and 40 are each taken as one character of the 7-character version string.
                    byte[] buf = _hif.HTreadBuffer(searchAddress + 8, 64);

                    char[] retVal = new char[7];
                    retVal[0] = (char)buf[0];
                    retVal[1] = (char)buf[26];
                    retVal[2] = (char)buf[28];
                    retVal[3] = (char)buf[30];
                    retVal[4] = (char)buf[32];
                    retVal[5] = (char)buf[38];
                    retVal[6] = (char)buf[40];
                    biosVersion = new string(retVal);
                }
                // Without a match this is ConstData.NR, returned after the full scan.
                return biosVersion;
            }
            catch (Exception e)
            {
                m.wtdebug(e.Message);
                return ConstData.NR;
            }
        }

        /// <summary>
        /// Read Bios Version from PltcfgXmlSv
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private string BiosVersionPltcfgXmlSv(Template1 template)
        {
            IHostInterface _hif = null;
            try
            {
                _hif = GetTargetHostInterface();
                ulong pltBaseAddress;
                int pltsize;
                // The platform-config reader works through the probing host interface; its base
                // address locates the XML table.
                PltCfgXml pc = new PltCfgXml(_hif);
                pltBaseAddress = pc.GetPltCfgBaseAddress();
                // The table size comes from the structure at the base address; -1 marks it
                // unusable and is turned into ConstData.NR through the catch.
                pltsize = pc.GetPltCfgXmlSize(pltBaseAddress);

                if (pltsize == -1)
                {
                    throw new Exception("BiosVersionPltcfgXmlSv: The size is invalid");
                }

                System.Xml.XmlDocument doc = pc.GetPltCfgXml(pltBaseAddress, pltsize);

                // Logic is to first check for CPUSVBIOS area in PLTCFG and then SVBIOS area in PLTCFG. 
                // This is done as we need BIOS version programmed by SV team.


                System.Xml.XmlNodeList BIOSNodes = doc.SelectNodes(@"//CPUSVBIOS");
                // XPath "//" searches the whole document, and only the first node of the first
                // non-empty tag set is used; a first node without a VERSION attribute gives
                // ConstData.NR even when a later node has one.
                if(BIOSNodes.Count == 0)
                {
                    BIOSNodes = doc.SelectNodes(@"//SVBIOS");
                }
                if (BIOSNodes.Count == 0)
                {
                    BIOSNodes = doc.SelectNodes(@"//BIOS");
                }
                if (BIOSNodes.Count > 0)
                {
                    if (BIOSNodes[0].Attributes.GetNamedItem("VERSION") != null)
                    {
                        return BIOSNodes[0].Attributes["VERSION"].Value;
                    }
                    return ConstData.NR;
                }
                return ConstData.NR;
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        private string BiosversionPltcfgXmlSvBiosversionCliAccess(Template1 template, stlibs.stlibs m)
        {
            // Falls back to BiosVersionCliAccess only when the platform-config read gave null,
            // empty or ConstData.NR.
            string retData = BiosVersionPltcfgXmlSv(template);
            if (string.IsNullOrEmpty(retData) || retData == ConstData.NR)
            {
                retData = BiosVersionCliAccess(template, m);
            }
            return retData;
        }

        /// <summary>
        /// Read Bios Version from CLI Access
        /// </summary>
        /// <param name="template"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private string BiosVersionCliAccess(Template1 template, stlibs.stlibs m)
        {
            return ConstData.NR;
        }

        #endregion

        #region Uncore SMBUS

        private string ReadSmbusWordRead(Template1 template)
        {

            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            try
            {
                // spare1 holds the slave address and offset the command byte, both one-byte hex;
                // the word returned by WordDataR is converted with ByteArrayToUInt32 and then
                // masked and shifted.
                byte slaveId = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
                byte offset = byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber);
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                byte[] buffer = i2cInterface.WordDataR(slaveId, offset);

                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(buffer), Converter.HexStringToUint(template.mask), Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
        }

        private string ReadSmbusByteDataRead(Template1 template)
        {
            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            byte[] retBuffer;
            byte retByte = 0;
            List<byte> writeBuffer;
            int size = 1;
            char[] sep = new char[2] { ',', ';' };
            try
            {
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                // writeBuffer gives the slave address in element 0 and the start offset in element
                // 1, separated by ',' or ';'.
                writeBuffer = Converter.SplitStringToByteArray(template.writeBuffer, sep, true);
                size = int.Parse(template.size);
                retBuffer = new byte[size];
                for (int i = 0; i < size; i++)
                {
                    // The start offset in element 1 is incremented after each read, so size 3 with
                    // bytes 0xA0 and 0x10 reads offsets 0x10, 0x11 and 0x12 from slave 0xA0; past
                    // 0xFF the byte wraps to 0x00.
                    retByte = i2cInterface.ByteDataR(writeBuffer[0], writeBuffer[1]++);
                    retBuffer[i] = retByte;
                }
                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(retBuffer), Converter.HexStringToUint(template.mask), Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
        }
        
        private string ReadSmbProcess(Template1 template)
        {
            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            byte[] retBuffer;
            List<byte> writeBuffer;
            char[] sep = new char[2] { ',', ';' };
            try
            {
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                // writeBuffer must give at least four bytes, passed in order as the four Process
                // arguments; fewer make the indexer throw and return ConstData.NR.
                writeBuffer = Converter.SplitStringToByteArray(template.writeBuffer, sep, true);
                retBuffer = i2cInterface.Process(writeBuffer[0], writeBuffer[1], writeBuffer[2], writeBuffer[3]);
                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(retBuffer), Converter.HexStringToUint(template.mask), Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
        }

        private string ReadSmbusProcess(Template1 template)
        {
            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            byte[] retBuffer;
            byte slaveId, offset;
            List<byte> writeBuffer;
            char[] sep = new char[1] { ';' };
            try
            {
                slaveId = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
                offset = byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber);
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                // extrabytes is split on ';' only; Process gets the spare1 slave address first,
                // the two extrabytes values in the middle and the offset last.
                writeBuffer = Converter.SplitStringToByteArray(template.extrabytes, sep, true);
                retBuffer = i2cInterface.Process(slaveId, writeBuffer[0], writeBuffer[1], offset);
                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(retBuffer), Converter.HexStringToUint(template.mask), Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
        }

        private string ReadFruSmbusSecondaryAccessProxyModeTwoBytesOffset(Template1 template)
        {
            IHostInterface _hif = null;
            char[] sep = new char[1] { ';' };
            FruEEprom fru = null;
            FruRetType retData;
            try
            {
                _hif = GetTargetHostInterface();
                // The FruEEprom on the alternate uncore SMBus is created before the field-number
                // check, so even the early ConstData.NR return goes through the finally that
                // closes it.
                fru = new FruEEprom(_hif,
                                        EEpromSMBUSLocation.UNCORE_SMBUS_ALT,
                                        byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber));

                if (string.IsNullOrEmpty(template.fru_field_number.Trim()))
                {
                    return ConstData.NR;
                }
                // extrabytes, ';' separated, is set as the block-process write buffer before the
                // board info field is read.
                fru.SetBlockProcessWriteBuffer(Converter.SplitStringToByteArray(template.extrabytes, sep, true));
                retData = fru.BoarInfoAreaReadField(Int32.Parse(template.fru_field_number));
                // Spaces and NUL padding count as empty; the value returned is trimmed of both, in
                // the order spaces, NULs, spaces.
                if (string.IsNullOrEmpty(retData.Sstring.Trim().Trim(new char[] { '\0' })))
                {
                    return ConstData.NR;
                }
                return retData.Sstring.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                if (fru != null)
                {
                    fru.Close();
                }
            }

        }
        #endregion

        #region BARs

        private string ReadPLX85xxEEpromVersion(Template1 template, int cardNumber, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            string retData = ConstData.NR;
            ulong baseAddress = 0;
            try
            {
                // The base address comes from the device's BAR, chosen per card when cardNumber is
                // not -1; any failure there returns ConstData.NR before the EEPROM is touched.
                GetHostIfAndFindBaseAddress(template, cardNumber, ref baseAddress, ref _hif);
            }
            catch (Exception)
            {
                return retData;
            }
            try
            {
                // The version is formatted as eight lowercase hex digits.
                return String.Format("{0:x8}", EEpromVersions.Get85xxEEpromVersion(template.access_device_id, baseAddress, _hif));
            }
            catch (Exception)
            {
                return retData;
            }
        }

        private string ReadPLX82xxEEpromVersion(Template1 template, int cardNumber, stlibs.stlibs m)
        {
            ulong baseAddress = 0;
            IHostInterface _hif = null;
            string retData = ConstData.NR;
            byte bus = 255, device = 255, function = 255;
            try
            {
                // The first attempt addresses the device by bus, device and function, which
                // requires cardNumber other than -1 because the helper throws for -1; any failure
                // falls back to the access_device_id lookup below.
                GetHostIfAndFindBusDeviceFunction(template, cardNumber, ref bus, ref device, ref function, ref _hif);
                return String.Format("{0:x8}", EEpromVersions.Get82xxEEpromVersion(bus, device, function, _hif));

            }
            catch (Exception)
            {

                try
                {
                    // The fallback re-resolves the host interface through
                    // GetHostIfAndFindBaseAddress before reading.
                    GetHostIfAndFindBaseAddress(template, cardNumber, ref baseAddress, ref _hif);
                    return String.Format("{0:x8}", EEpromVersions.Get82xxEEpromVersion(template.access_device_id, _hif));
                }
                catch (Exception)
                {
                    return retData;
                }
            }
        }

        private string ReadPLX81xxEEpromVersion(Template1 template, int cardNumber, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            string retData = ConstData.NR;
            ulong baseAddress = 0;
            try
            {
                GetHostIfAndFindBaseAddress(template, cardNumber, ref baseAddress, ref _hif);
            }
            catch (Exception)
            {
                return retData;
            }
            try
            {
                return String.Format("{0:x8}", EEpromVersions.Get81xxEEpromVersion(template.access_device_id, baseAddress, _hif));

            }
            catch (Exception)
            {
                return retData;
            }
        }

        /// <summary>
        /// Read memory mapped. Address is constant!
        /// </summary>
        /// <param name="template"></param>
        /// <param name="cardNumber"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private string ReadConstMemoryMapped(Template1 template, int cardNumber, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            string retData = ConstData.NR;
            try
            {
                _hif = GetTargetHostInterface();
                // offset is an absolute address here with no BAR added; size bytes are read and
                // converted with ByteArrayToUInt32 before mask and shift.
                byte[] buffer = _hif.HTreadBuffer(Converter.HexStringToUint(template.offset), Int32.Parse(template.size));
                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(buffer),
                                                                                   Converter.HexStringToUint(template.mask),
                                                                                   Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return retData;
            }
        }

        /// <summary>
        /// Read buffer from FX3 device
        /// </summary>
        /// <param name="template"></param>
        /// <param name="cardNumber"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private string ReadFx3Interface(Template1 template, int cardNumber, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            string retData = ConstData.NR;
            ulong baseAddress = 0;
            try
            {
                // A new FX3 interface is opened on every call straight from the factory, bypassing
                // hostInterfacesCashe; with baseAddress 0 the offset is absolute.
                _hif = HInterfaceFactory.OpenInterface(HostInterfaceType.HOST_INTERFACE_TYPE_FX3);
            }
            catch (Exception)
            {
                return retData;
            }
            try
            {
                byte[] buffer = _hif.HTreadBuffer(baseAddress + Converter.HexStringToUint(template.offset), Int32.Parse(template.size));
                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(buffer),
                                                                                    Converter.HexStringToUint(template.mask),
                                                                                    Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return retData;
            }
        }

        /// <summary>
        /// Read memory mapped from memory location. the location is constant.
        /// Notice the bar must be 0 and spare1 must be 0xffffffff
        /// </summary>
        /// <param name="template"></param>
        /// <param name="cardNumber"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private string ReadMemoryMapped(Template1 template, int cardNumber, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            string retData = ConstData.NR;
            ulong baseAddress = 0;
            try
            {
                GetHostIfAndFindBaseAddress(template, cardNumber, ref baseAddress, ref _hif);
            }
            catch (Exception)
            {
                return retData;
            }
            try
            {
                // Address = BAR base + offset; for example a BAR at 0xF7000000 and offset 0x1C
                // read from 0xF700001C.
                byte[] buffer = _hif.HTreadBuffer(baseAddress + Converter.HexStringToUint(template.offset), Int32.Parse(template.size));
                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(buffer),
                                                                                    Converter.HexStringToUint(template.mask),
                                                                                    Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return retData;
            }
        }
        #endregion

        #region SMBUS

        private string ReadSMBUSblockMode(Template1 template, stlibs.stlibs m)
        {
            ISmbusInterface i2cInterface = null;
            IHostInterface _hif = null;
            try
            {
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                // Block read from the spare1 slave with the offset as command; the value is built
                // from reply bytes 1 to 4, byte 0 skipped.
                byte[] retBuffer = i2cInterface.BlockRead(byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber), (byte)Converter.HexStringToUint(template.offset));
                // A reply shorter than five bytes throws and gives ConstData.NR; on a
                // little-endian host the reply 04 78 56 34 12 becomes 0x12345678.
                return RegistersMaster.GetStringValueAfterMaskAndShift(BitConverter.ToUInt32(retBuffer, 1),
                                                                                                        Converter.HexStringToUint(template.mask),
                                                                                                        Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
        }

        private string UncoreSmbus(Template1 template, stlibs.stlibs m)
        {
            int cpuAddress;
            int temp;
            uint data;
            byte[] byteData = null;
            IHostInterface w_SMBUShif = null;
            byte deviceAdderss, offset;

            try
            {
                // Always uses the ITP probe interface, whatever requestedHInterface holds.
                w_SMBUShif = GetTargetHostInterface(new HostInterfaceType[] { HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP });
            }
            catch (Exception e)
            {
                m.wterror(e.Message);
                return ConstData.NR;

            }
            // The UncoreSmbus helper is built on that interface; SMBusInit runs below only when
            // cpu_number is given.
            Intel.SSR.Services.Smbus.UncoreSmbus uncoreSmbus = new Intel.SSR.Services.Smbus.UncoreSmbus(w_SMBUShif);
            try
            {
                // cpu_number is optional; when given, channel_number must be 0 to 3: channels 0
                // and 1 initialise SMBus 0 for cpuAddress, channels 2 and 3 SMBus 1, and anything
                // else or a missing channel returns ConstData.NR.
                if (string.IsNullOrEmpty(template.cpu_number) == false)
                {
                    cpuAddress = int.Parse(template.cpu_number);
                    if (string.IsNullOrEmpty(template.channel_number) == false)
                    {
                        temp = int.Parse(template.channel_number);

                        switch (temp)
                        {
                            case 0:
                            case 1: uncoreSmbus.SMBusInit(cpuAddress, 0); break;
                            case 2:
                            case 3: uncoreSmbus.SMBusInit(cpuAddress, 1); break;
                            default:
                                return ConstData.NR;

                        }
                    }
                    else
                    {
                        return ConstData.NR;
                    }
                }
                // spare1 is parsed as a hex uint and cast to byte, so only its low byte is used as
                // the device address.
                deviceAdderss = (byte)uint.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
                offset = (byte)Converter.HexStringToUint(template.offset);
                temp = int.Parse(template.size);
                // Sizes up to 4 use a 4-byte buffer so BitConverter always has four bytes: size 2
                // fills bytes 0 and 1 from offsets o and o+1 and leaves bytes 2 and 3 zero.
                if (temp <= 4)
                {
                    byteData = new byte[4];
                }
                else
                {
                     byteData = new byte[temp];
                }
              
                for (int i = 0; i < temp; i++)
                {
                    // The offset sum is cast to byte, so offsets wrap past 0xFF; only the low byte
                    // of each ReadSmb result is kept.
                    byteData[i] = (byte) (uncoreSmbus.ReadSmb(deviceAdderss, (byte) (offset + i)) & 0xFF);
                }
                if (temp <= 4)
                {
                    data = BitConverter.ToUInt32(byteData, 0);
                    return RegistersMaster.GetStringValueAfterMaskAndShift(data, Converter.HexStringToUint(template.mask), Int32.Parse(template.shift));
                }
                else
                {
                    // Longer reads return the raw bytes as a hex string without mask or shift.
                    return Converter.ByteArrayToString(byteData);
                }
            }
            catch (Exception)
            {
                return ConstData.NR;
            }

        }
        /// <summary>
        /// Returns true when the caller must still select SPD page 0 over SMBus: no probe type
        /// reported, one of the two excluded port types, both I2C writes failing, or any other
        /// exception. It returns false only when a probe I2C write succeeded.
        /// </summary>
        private bool InitDDR4I2cProbe()
        {
            I2CInterface I2CWR = null;
            bool isSetPage0Needed = false;
            try
            {
                // Lets see which debug port we have:
                string feedbackVal = ReadDebugPortHardwareType();
                if (feedbackVal != string.Empty)
                {
                    // we need use I2C access only for ddrt spd via XDP. otherwise we are not using I2C.
                    if (! feedbackVal.Equals("Intel CCA") && !feedbackVal.Equals("Intel DbC"))
                    {
                        I2CWR = GetI2CHostInterface(0);
                        try
                        {
                            // A three-argument write to 0x6c is tried first and a two-argument
                            // write second; the log text calls this selecting page 0.
                            I2CWR.Write(0x6c, 0, 0);
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                I2CWR.Write(0x6c, 0);
                            }
                            catch (Exception e1)
                            {
                                isSetPage0Needed = true;
                                m.wtdebug("Cannot set page0 for SPD device with size > 256. (I2CDevice.Write(0x6c, 0, 0). error: {0},{1}", e.Message, e1.Message);
                            }
                        }
                    }
                    else
                    {
                        isSetPage0Needed = true;
                    }
                }
                else
                {
                    isSetPage0Needed = true;
                }
            }
            catch (Exception)
            {
                m.wtwarning("InitDDR4I2cProbe failed");
                isSetPage0Needed = true;
            }
            return isSetPage0Needed;
        }

        private void InitDDR4()
        {
            IHostInterface w_SMBUShif = null;
            ISmbusInterface smbInterfcae = null;
            try
            {
                // The SMBus page-0 write is attempted only when the probe path did not already do
                // it; ByteDataW is tried before QuickWR, and every failure is only logged.
                if (InitDDR4I2cProbe() == true)
                {
                    w_SMBUShif = GetTargetHostInterface();
                    smbInterfcae = SmbusInterfaceFactory.OpenInterface(w_SMBUShif);
                    try
                    {
                        smbInterfcae.ByteDataW(0x6c, 0x0, 0x0);
                    }
                    catch (Exception e1)
                    {
                        try
                        {
                            smbInterfcae.QuickWR(0x6c);
                        }
                        catch (Exception e2)
                        {
                            m.wtdebug("Cannot set page0 for SPD device with size > 256. (smbInterfcae.ByteDataW(0x6c, 0, 0) or (smbInterfcae.ByteW(0x6c, 0));. error: {0},{1}", e1.Message, e2.Message);
                        }
                    }
                }
            }
            catch (Exception e3)
            {
                m.wtdebug("Cannot set page0 for SPD device with size > 256. (smbInterfcae.ByteDataW(0x6c, 0, 0). error: {0}", e3.Message);
            }
            finally
            {
                // The SMBus interface is closed even when it was never opened because the probe
                // path succeeded.
                SmbusInterfaceFactory.CloseInterface(smbInterfcae);
            }
        }
        private string ReadDD4SpdImageProbeI2C(Template1 template, stlibs.stlibs m)
        {
            I2CInterface i2cInterface = null;
            byte deviceAddress = 0;
            int size = 0;
            byte[] readData;

            try
            {
                // Uses the cached probe I2C connector for bus 0; the SPD address comes from spare1
                // and size sets how many bytes are returned as a hex string.
                i2cInterface = GetI2CHostInterface(0);
                size = Int32.Parse(template.size);
                deviceAddress = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
                readData = new byte[size];
                // Below 256 bytes one pass suffices: the address pointer is set to 0 and
                // consecutive ReadByte calls return bytes 0 to size-1.
                if (size < 256)
                {
                    i2cInterface.WriteByte(deviceAddress, 0);
                    for (int i = 0; i < size; i++)
                    {
                        readData[i] = i2cInterface.ReadByte(deviceAddress);
                    }
                }
                else
                {
                    // At 256 bytes or more the read is split by page: select page 0 via 0x6c, read
                    // bytes 0 to 255, select page 1 via 0x6e, reset the pointer and read the
                    // remaining size-256 bytes into readData[256..]; size 512 gives two passes of
                    // 256. Page-select failures are only logged, so the reads still run.
                    try
                    {
                        i2cInterface.Write(0x6c, 0, 0);
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            i2cInterface.Write(0x6c, 0);
                        }
                        catch (Exception e1)
                        {
                            m.wtdebug("Cannot set page0 for SPD device with size > 256. (smbInterfcae.ByteDataW(0x6c, 0, 0) or (smbInterfcae.ByteW(0x6c, 0));. error: {0},{1}", e.Message, e1.Message);
                        }
                    }
                    //read page 0 (0-255)
                    i2cInterface.WriteByte(deviceAddress, 0);
                    for (int i = 0; i < 256; i++)
                    {
                        readData[i] = i2cInterface.ReadByte(deviceAddress);
                    }
                    try
                    {
                        i2cInterface.Write(0x6e, 0, 0);
                    }
                    catch (Exception e1)
                    {
                        try
                        {
                            i2cInterface.Write(0x6e, 0);
                        }
                        catch (Exception e2)
                        {
                            m.wtdebug("Cannot set page1 for SPD device with size > 256. (I2CDevice.ByteDataW(0x6e, 0, 0). error: {0} , {1}", e1.Message, e2.Message);
                        }
                    }
                    //read page 1 (256-512)
                    i2cInterface.WriteByte(deviceAddress, 0);
                    for (int i = 0; i < (size - 256); i++)
                    {
                        readData[i + 256] = i2cInterface.ReadByte(deviceAddress);
                    }

                    // Page 0 is selected again at the end so later readers that start from page 0
                    // see the lower half.
                    try
                    {
                        i2cInterface.Write(0x6c, 0, 0);
                    }
                    catch (Exception e1)
                    {
                        try
                        {
                            i2cInterface.Write(0x6c, 0);
                        }
                        catch (Exception e2)        
                        {
                            m.wtdebug("Cannot set page0 for SPD device with size > 256. (smbInterfcae.ByteDataW(0x6c, 0, 0) or (smbInterfcae.ByteW(0x6c, 0));. error: {0} , {1}", e1.Message, e2.Message);
                        }
                    }
                }
                return Converter.ByteArrayToString(readData);
            }
            catch (Exception e)
            {
                // Exceptions go back to ReadDDR4SpdImage, whose inner catch then repeats the whole
                // read over SMBus.
                throw e;
            }
        }
        /// <summary>
        /// Read the ddr spd dump
        /// </summary>
        /// <param name="template"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private String ReadDDR4SpdImage(Template1 template, stlibs.stlibs m)
        {
            IHostInterface w_SMBUShif = null;
            byte deviceAddress = 0;
            ISmbusInterface smbInterfcae = null;
            byte[] readData;
            int size;
            bool isSetPage0Needed = false;

            try
            {
                try
                {
                    // Lets see which debug port we have:
                    string feedbackVal = ReadDebugPortHardwareType();
                    // Probe ports other than the two excluded types read through
                    // ReadDD4SpdImageProbeI2C; since that call sits inside this try, an I2C
                    // failure lands in the catch below and the read is repeated over SMBus.
                    if (feedbackVal != string.Empty)
                    {
                        // we need use I2C access only for ddrt spd via XDP. otherwise we are not using I2C.
                        if (!feedbackVal.Equals("Intel CCA") && !feedbackVal.Equals("Intel DbC"))
                        {
                            return ReadDD4SpdImageProbeI2C(template, m);
                        }
                        else
                        {
                            isSetPage0Needed = true;
                        }
                    }
                    else
                    {
                        isSetPage0Needed = true;
                    }
                }
                catch (Exception)
                {
                    isSetPage0Needed = true;
                }
                // This flag is true on every path that reaches here. The SMBus read mirrors the
                // I2C one: ByteW sets the pointer, ByteR returns consecutive bytes, with the same
                // page 0, page 1, page 0 sequence for 256 bytes or more.
                if (isSetPage0Needed)
                {
                    w_SMBUShif = GetTargetHostInterface();
                    smbInterfcae = SmbusInterfaceFactory.OpenInterface(w_SMBUShif);
                    size = Int32.Parse(template.size);
                    deviceAddress = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
                    readData = new byte[size];
                    if (size < 256)
                    {
                        smbInterfcae.ByteW(deviceAddress, 0);
                        for (int i = 0; i < size; i++)
                        {
                            readData[i] = smbInterfcae.ByteR(deviceAddress);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Page selects try ByteDataW first and ByteW second; failures are
                            // logged and the read goes on.
                            smbInterfcae.ByteDataW(0x6c, 0x0, 0x0);
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                smbInterfcae.ByteW(0x6c, 0x0);
                            }
                            catch (Exception e1)
                            {
                                m.wtdebug("Cannot set page0 for SPD device with size > 256. (smbInterfcae.ByteDataW(0x6c, 0, 0). error: {0},{1}", e.Message, e1.Message);
                            }
                        }
                        //read page 0 (0-255)
                        smbInterfcae.ByteW(deviceAddress, 0);
                        for (int i = 0; i < 256; i++)
                        {
                            readData[i] = smbInterfcae.ByteR(deviceAddress);
                        }
                        try
                        {
                            smbInterfcae.ByteDataW(0x6e, 0x0, 0x0);
                        }
                        catch (Exception e1)
                        {
               
                            try
                            {
                                smbInterfcae.ByteW(0x6e, 0x0);
                            }
                            catch (Exception e2)
                            {
                                m.wtdebug("Cannot set page1 for SPD device with size > 256. (smbInterfcae.ByteDataW(0x6e, 0, 0). error: {0},{1}", e1.Message, e2.Message);
                            }
                            
                        }
                        //read page 1 (256-512)
                        smbInterfcae.ByteW(deviceAddress, 0);

                        for (int i = 0; i < (size - 256); i++)
                        {
                            readData[i + 256] = smbInterfcae.ByteR(deviceAddress);
                        }
                        try
                        {
                            smbInterfcae.ByteDataW(0x6c, 0x0, 0x0);
                        }
                        catch (Exception e1)
                        {
                            try
                            {
                                smbInterfcae.ByteW(0x6c, 0x0);
                            }
                            catch (Exception e2)
                            {
                                m.wtdebug("Cannot set page0 for SPD device with size > 256. (smbInterfcae.ByteDataW(0x6c, 0, 0). error: {0},{1}", e1.Message, e2.Message);
                            }
                            
                        }
                    }
                    // The whole image is returned as a hex string; mask and shift are not applied
                    // to SPD images.
                    return Converter.ByteArrayToString(readData);
                }
                return ConstData.NR;
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(smbInterfcae);
            }
        }
        private void ReadI2CbyteMode(byte deviceAddress, byte[] readData, byte offset, int size)
        {
            I2CInterface i2CInterface = null;
            try
            {
                // Default bus is 0, default host interface for this access (I2C) is probe, thus I2CInterface is IPC or ITP.
                i2CInterface = GetI2CHostInterface(0);
                // The offset is written once, then size sequential ReadByte calls fill the
                // caller's array in place; exceptions go to the caller.
                i2CInterface.WriteByte(deviceAddress, offset);
                for (int i = 0; i < size; i++)
                {
                    readData[i] = i2CInterface.ReadByte(deviceAddress);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Read via smbus
        /// </summary>
        /// <param name="template"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private String ReadSMBUSbyteMode(Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            byte deviceAddress = 0, offset;
            ISmbusInterface smbInterfcae = null;
            try
            {
                int size;
                byte[] readData;
                // Parsed before the probe decision, so a malformed size, spare1 or offset returns
                // ConstData.NR before any bus access.
                size = Int32.Parse(template.size);
                deviceAddress = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
                offset = (byte)Converter.HexStringToUint(template.offset);

                // Read via smBusController
                readData = new byte[size];
                bool isSetPage0Needed = false;
                try
                {
                    // Lets see which debug port we have:
                    string feedbackVal = ReadDebugPortHardwareType();
                    if (feedbackVal != string.Empty)
                    {
                        // we need use I2C access only for vr log via XDP. otherwise we are not using I2C.
                        if (!feedbackVal.Equals("Intel CCA") && !feedbackVal.Equals("Intel DbC"))
                        {
                            // Probe I2C fills readData directly; if it throws part-way, the SMBus
                            // pass below overwrites every byte from the same offset.
                            ReadI2CbyteMode(deviceAddress, readData, offset, size);
                        }
                        else
                        {
                            isSetPage0Needed = true;
                        }
                    }
                    else
                    {
                        isSetPage0Needed = true;
                    }
                }
                catch
                {
                    isSetPage0Needed = true;
                }
                if (isSetPage0Needed)
                {
                    _hif = GetTargetHostInterface();
                    smbInterfcae = SmbusInterfaceFactory.OpenInterface(_hif);
                    
                    // ByteW sets the device pointer to the offset, then size ByteR calls read
                    // consecutive bytes.
                    smbInterfcae.ByteW(deviceAddress, offset);
                    for (int i = 0; i < size; i++)
                    {
                        readData[i] = smbInterfcae.ByteR(deviceAddress);
                    }
                }
                // Up to four bytes become a masked, shifted value; longer reads return the raw
                // bytes as a hex string without mask or shift.
                if (size <= 4)
                {
                    return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(readData),
                                                                                   Converter.HexStringToUint(template.mask),
                                                                                   Int32.Parse(template.shift));
                }
                return Converter.ByteArrayToString(readData);
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(smbInterfcae);
            }
        }
        #endregion

        #region Type1_2_3_4

        private string ReadType1(Type1 tp1, Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ulong ebase = 0;
            uint temp_data;
            string retVal = ConstData.NR;
            string retData = string.Empty;
            int mask = 0;
            // Only memory-mapped and PCI-host devices get a host interface and BAR here; any other
            // memory space falls through with a null interface and base 0.
            MemSpaceType memType = SytemINIoperations.GetDeviceMemSpace(tp1.access_device_id);
            switch (memType)
            {
                case MemSpaceType.MemorySpaceNotFound:
                    return ConstData.NR;
                case MemSpaceType.MemorySpaceMemoryMapped:
                case MemSpaceType.MemorySpacePCIHost:
                    try
                    {
                        _hif = GetTargetHostInterface(memType);
                    }
                    catch (Exception)
                    {
                        return ConstData.NR;
                    }
                    try
                    {
                        // The BAR is looked up by device id and the Type1 record's bar field, with
                        // no per-card selection.
                        ebase = SytemINIoperations.GetBarAsUlong(tp1.access_device_id, tp1.bar);
                    }
                    catch (Exception)
                    {
                        return ConstData.NR;
                    }
                    break;
            }

            try
            {
                PexEEprom85xx pex_plx = new PexEEprom85xx(ebase, _hif);

                // Control and data register offsets come from the Type1 record as hex text with an
                // optional 0x prefix.
                pex_plx.ControllReg = uint.Parse(Converter.Remove0x(tp1.Contol_reg), NumberStyles.HexNumber);
                pex_plx.DataReg = uint.Parse(Converter.Remove0x(tp1.Data_reg), NumberStyles.HexNumber);
                try
                {
                    // IsEEpromPresent throws when no EEPROM answers; that case returns
                    // ConstData.NR.
                    pex_plx.IsEEpromPresent();

                }
                catch (Exception)
                {
                    m.wtdebug(string.Format("EEprom type1 not preset! address: {0:x8} ,memspace: {1:x8}", ebase, template.memSpace == "h" ? "host" : "target"));
                    return retVal;
                }
                // Builds a mask of size bytes of 0xFF: size 1 gives 0xFF, size 2 gives 0xFFFF,
                // size 3 gives 0xFFFFFF, size 0 leaves 0. At size 4 the int arithmetic wraps to
                // -1, which as a long mask keeps all 32 bits of temp_data.
                for (int i = 0; i < Int32.Parse(template.size); i++)
                {
                    mask = mask * 256 + 255;
                }

                temp_data = pex_plx.Plx8000_EepromReadByOffset(Converter.HexStringToUint(template.offset));

                // All-ones and all-zero words are returned as ConstData.NR.
                if (temp_data == 0xffffffff || temp_data == 0x00000000)
                {
                    return ConstData.NR;
                }
                else
                {
                    // When the low 16 bits are zero, the word is passed through
                    // RegistersMaster.RegisterReverse before masking.
                    if ((temp_data & 0x0000ffff) == 0x00000000)
                    {
                        temp_data = RegistersMaster.RegisterReverse(temp_data);
                    }

                    retData = string.Format("{0:x8}", (temp_data & mask));
                }

                // The masked word, formatted as eight hex digits, then goes through the string
                // overload with the template's own mask and shift.
                return RegistersMaster.GetStringValueAfterMaskAndShift(retData,
                                                                                    Converter.HexStringToUint(template.mask),
                                                                                    Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                m.wtwarning(string.Format("Can not read type1 eeprom! address: {0:x8} ,memspace: {1:x8}", ebase, template.memSpace == "h" ? "host" : "target"));
                return retVal;
            }
        }

        private string ReadType2(Type2 tp2, Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ulong ebase = 0;
            uint temp_data;
            string retVal = ConstData.NR;
            string retData = string.Empty;
            MemSpaceType memType = SytemINIoperations.GetDeviceMemSpace(tp2.access_device_id);
            switch (memType)
            {
                case MemSpaceType.MemorySpaceNotFound:
                    return ConstData.NR;
                case MemSpaceType.MemorySpaceMemoryMapped:
                case MemSpaceType.MemorySpacePCIHost:
                    try
                    {
                        _hif = GetTargetHostInterface(memType);
                    }
                    catch (Exception e)
                    {
                        m.wterror(e.Message);
                        return ConstData.NR;
                    }
                    try
                    {
                        ebase = SytemINIoperations.GetBarAsUlong(tp2.access_device_id, tp2.bar);
                    }
                    catch (Exception)
                    {
                        return ConstData.NR;
                    }
                    break;
            }

            try
            {
                // Uses PexEEprom8311PciEx with the Type2 control register; one 32-bit word is read
                // at offset, and template.size is not consulted.
                IEEpromInterface pex8311 = new PexEEprom8311PciEx(ebase, _hif);
                pex8311.SetParameters(uint.Parse(Converter.Remove0x(tp2.Contol_reg), NumberStyles.HexNumber));
                temp_data = pex8311.ReadUint(Converter.HexStringToUint(template.offset));
                retData = string.Format("{0:x8}", temp_data);
                
                return RegistersMaster.GetStringValueAfterMaskAndShift(retData,
                                                                                    Converter.HexStringToUint(template.mask),
                                                                                    Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                m.wtwarning(string.Format("Can not read type2 eeprom! address: {0:x8} ,memspace: {1:x8}", ebase, template.memSpace == "h" ? "host" : "target"));
                return retVal;
            }
        }

        private string ReadPLX85xxEEpromValue(Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ulong ebase = 0;
            uint temp_data;
            string retVal = ConstData.NR;
            string retData = string.Empty;
            string[] cr_dr;
            MemSpaceType memType = SytemINIoperations.GetDeviceMemSpace(template.access_device_id);
            char[] sep = new char[] { ';' };
            switch (memType)
            {
                case MemSpaceType.MemorySpaceNotFound:
                    return ConstData.NR;
                case MemSpaceType.MemorySpaceMemoryMapped:
                case MemSpaceType.MemorySpacePCIHost:
                    try
                    {
                        _hif = GetTargetHostInterface(memType);
                    }
                    catch (Exception)
                    {
                        return ConstData.NR;
                    }
                    try
                    {
                        ebase = SytemINIoperations.GetBarAsUlong(template.access_device_id, template.bar);
                    }
                    catch (Exception)
                    {
                        return ConstData.NR;
                    }
                    break;
            }

            try
            {
                PexEEprom85xx pex_plx = new PexEEprom85xx(ebase, _hif);
                // spare1 holds "control;data" register offsets in hex, for example "10;14"; a
                // missing second value throws and returns ConstData.NR. Unlike ReadType1 there is
                // no presence check and no size mask.
                cr_dr = template.spare1.Trim().Split(sep);
                pex_plx.ControllReg = uint.Parse(Converter.Remove0x(cr_dr[0]), NumberStyles.HexNumber);
                pex_plx.DataReg = uint.Parse(Converter.Remove0x(cr_dr[1]), NumberStyles.HexNumber);
                temp_data = pex_plx.Plx8000_EepromReadByOffset(Converter.HexStringToUint(template.offset));
                retData = string.Format("{0:x8}", temp_data);
                return RegistersMaster.GetStringValueAfterMaskAndShift(retData,
                                                                                    Converter.HexStringToUint(template.mask),
                                                                                    Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                m.wtwarning(string.Format("Can not read type1 eeprom! address: {0:x8} ,memspace: {1:x8}", ebase, template.memSpace == "h" ? "host" : "target"));
                return retVal;
            }

        }

        private string PLX82xxEEpromValue(Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ulong ebase = 0;
            uint temp_data;
            string retVal = ConstData.NR;
            string retData = string.Empty;
            MemSpaceType memType = SytemINIoperations.GetDeviceMemSpace(template.access_device_id);
            switch (memType)
            {
                case MemSpaceType.MemorySpaceNotFound:
                    return ConstData.NR;
                case MemSpaceType.MemorySpaceMemoryMapped:
                case MemSpaceType.MemorySpacePCIHost:
                    try
                    {
                        _hif = GetTargetHostInterface(memType);
                    }
                    catch (Exception)
                    {
                        return ConstData.NR;
                    }
                    try
                    {
                        ebase = SytemINIoperations.GetBarAsUlong(template.access_device_id, template.bar);
                    }
                    catch (Exception)
                    {
                        return ConstData.NR;
                    }
                    break;
            }

            try
            {
                PexEEprom8311Lcs pex_plx = new PexEEprom8311Lcs(ebase, _hif);
                // spare1 is the control register for the PexEEprom8311Lcs reader; one word at
                // offset is formatted as eight hex digits and masked.
                pex_plx.ControlReg = uint.Parse(Converter.Remove0x(template.spare1), NumberStyles.HexNumber);
                temp_data = pex_plx.EepromReadByOffset(Converter.HexStringToUint(template.offset));
                retData = string.Format("{0:x8}", temp_data);
                return RegistersMaster.GetStringValueAfterMaskAndShift(retData,
                                                                                    Converter.HexStringToUint(template.mask),
                                                                                    Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                m.wtwarning(string.Format("Can not read type3 eeprom! address: {0:x8} ,memspace: {1:x8}", ebase, template.memSpace == "h" ? "host" : "target"));
                return retVal;
            }

        }

        private string ReadType3(Type3 tp3, Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ulong ebase = 0;
            uint temp_data;
            string retVal = ConstData.NR;
            string retData = string.Empty;
            MemSpaceType memType = SytemINIoperations.GetDeviceMemSpace(tp3.access_device_id);
            switch (memType)
            {
                case MemSpaceType.MemorySpaceNotFound:
                    return ConstData.NR;
                case MemSpaceType.MemorySpaceMemoryMapped:
                case MemSpaceType.MemorySpacePCIHost:
                    try
                    {
                        _hif = GetTargetHostInterface(memType);
                    }
                    catch (Exception e)
                    {
                        m.wterror(e.Message);
                        return ConstData.NR;
                    }
                    try
                    {
                        ebase = SytemINIoperations.GetBarAsUlong(tp3.access_device_id, tp3.bar);
                    }
                    catch (Exception)
                    {
                        return ConstData.NR;
                    }
                    break;
            }

            try
            {
                // The Type3 record's control register configures the reader; the template supplies
                // offset and size.
                PexEEprom8311Lcs pex_plx = new PexEEprom8311Lcs(ebase, _hif);
                pex_plx.ControlReg = uint.Parse(Converter.Remove0x(tp3.Contol_reg), NumberStyles.HexNumber);

                // Reads size single bytes at offset, offset+1 and so on, prepending each low byte,
                // so the first byte ends up least significant: bytes 0x34 then 0x12 give "1234".
                for (int i = 0; i < Int32.Parse(template.size); i++)
                {
                    temp_data = pex_plx.EepromReadByOffset(Converter.HexStringToUint(template.offset) + (uint)i);

                    retData = string.Format("{0:x2}", temp_data & 0xff) + retData;
                }
                return RegistersMaster.GetStringValueAfterMaskAndShift(retData,
                                                                                    Converter.HexStringToUint(template.mask),
                                                                                    Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                m.wtwarning(string.Format("Can not read type3 eeprom! address: {0:x8} ,memspace: {1:x8}", ebase, template.memSpace == "h" ? "host" : "target"));
                return retVal;
            }

        }

        private string ReadType4(Type4 tp4, Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ulong ebase = 0;
            uint temp_data;
            string retVal = ConstData.NR;
            string retData = string.Empty;
            int loop_count = 20;
            MemSpaceType memType = SytemINIoperations.GetDeviceMemSpace(tp4.access_device_id);
            switch (memType)
            {
                case MemSpaceType.MemorySpaceNotFound:
                    return ConstData.NR;
                case MemSpaceType.MemorySpaceMemoryMapped:
                case MemSpaceType.MemorySpacePCIHost:
                    try
                    {
                        _hif = GetTargetHostInterface(memType);
                    }
                    catch (Exception e1)
                    {
                        m.wtdebug(e1.Message);
                        return ConstData.NR;
                    }
                    try
                    {
                        ebase = SytemINIoperations.GetBarAsUlong(tp4.access_device_id, tp4.bar);
                    }
                    catch (Exception)
                    {
                        return ConstData.NR;
                    }
                    break;
            }
            try
            {
                // U5G receives every register offset of the Type4 record, each parsed with
                // Converter.HexStringToUint, before any read.
                U5G u5g = new U5G(ebase, _hif);
                u5g.Command = Converter.HexStringToUint(tp4.Command);
                u5g.Data_write = Converter.HexStringToUint(tp4.Data_Write);
                u5g.Status = Converter.HexStringToUint(tp4.Status);
                u5g.Data_read = Converter.HexStringToUint(tp4.Data_Read);
                u5g.Ready = Converter.HexStringToUint(tp4.Ready);
                u5g.Data_row = Converter.HexStringToUint(tp4.data_row);
                u5g.Eeprom_burn = Converter.HexStringToUint(tp4.eeprom_burn);
                u5g.Start_address = Converter.HexStringToUint(tp4.start_address);
                u5g.I2C_baseAddress = Converter.HexStringToUint(tp4.I2C_base_address);


                // Retries the whole multi-byte read up to 20 times; any exception restarts it from
                // the first byte, with retData empty again.
                for (int j = 0; j < loop_count; j++)
                {
                    try
                    {
                        retData = string.Empty;
                        for (int i = 0; i < Int32.Parse(template.size); i++)
                        {
                            // Same byte order as ReadType3: each single-byte read is prepended, so
                            // offset+0 ends up least significant.
                            temp_data = u5g.EepromReadByOffset(Converter.HexStringToUint(template.offset) + (uint)i, 1);

                            retData = string.Format("{0:x2}", temp_data & 0xff) + retData;

                        }
                        return RegistersMaster.GetStringValueAfterMaskAndShift(retData,
                                                                                            Converter.HexStringToUint(template.mask),
                                                                                            Int32.Parse(template.shift));
                    }
                    catch (Exception)
                    {
                    }
                }
                // Reached only after all 20 attempts threw.
                return retVal;
            }
            catch (Exception)
            {
                return retVal;
            }
        }
        #endregion

        #region FUSE
        private string FuseReadLogicalItp2(Template1 template, stlibs.stlibs m, int did)
        {
            ITP2commands itp2 = null;
            List<string> fieldName = new List<string>();
            fieldName.Add(template.comments);
            List<Intel.DAL.Common.BinaryUtilities.BitData> fuseData = null;
            itp2 = GetItp2Obj();

            // spare3 lists alternative names for the same fuse group, ';' separated and trimmed;
            // they are tried in order and the first that reads without throwing wins. With none
            // succeeding the last exception is rethrown; an empty spare3 still yields one attempt
            // with an empty name.
            string[] sameFieldDifferentNames = template.spare3.Split(new char[] { ';' });
            Exception fuseReadLogicalException = null;
            bool fuseDataRecieved = false;
            for (int i = 0; i < sameFieldDifferentNames.Length; i++)
            {
                try
                {
                    // did selects the uncore from itp2.LUncores; the field list holds one name,
                    // template.comments.
                    fuseData = itp2.FuseReadLogical(itp2.LUncores[did], sameFieldDifferentNames[i].Trim(), fieldName);
                    fuseDataRecieved = true;
                    break;
                }
                catch (Exception e)
                {
                    fuseReadLogicalException = e;
                }
            }
            if(fuseDataRecieved == false)
            {
                throw fuseReadLogicalException;
            }
            // Only Data[0] of the first returned BitData is formatted, as eight hex digits.
            return String.Format("{0:x8}", fuseData[0].Data[0]);
        }

        private string FuseReadPhysicalItp2(Template1 template, stlibs.stlibs m, int did)
        {
            ITP2commands itp2 = null;
            List<string> fieldName = new List<string>();
            fieldName.Add(template.comments);
            List<Intel.DAL.Common.BinaryUtilities.BitData> fuseData = null;
            itp2 = GetItp2Obj();
            Exception fuseReadPhysicalException = null;
            // Same name-fallback loop as FuseReadLogicalItp2, using FuseReadPhysical.
            string[] sameFieldDifferentNames = template.spare3.Split(new char[] { ';' });
            bool fuseDataRecieved = false;

            for (int i = 0; i < sameFieldDifferentNames.Length; i++)
            {
                try
                {
                    fuseData = itp2.FuseReadPhysical(itp2.LUncores[did], sameFieldDifferentNames[i].Trim(), fieldName);
                    fuseDataRecieved = true;
                    break;
                }
                catch (Exception e)
                {
                    fuseReadPhysicalException = e;
                }
            }
            if (fuseDataRecieved == false)
            {
                throw fuseReadPhysicalException;
            }
            return String.Format("{0:x8}", fuseData[0].Data[0]);
        }

        private string ReadUCRBregisterItp2(Template1 template, stlibs.stlibs m, int did)
        {

            ITP2commands itp2 = null;

            try
            {
                itp2 = GetItp2Obj();
                // Reads 32 bits from uncore did at offset; the hex text is parsed back by
                // ReadUCRBregister.
                uint buf = itp2.ReadUCRB32(itp2.LUncores[did],
                                                    Converter.HexStringToUint(template.offset));
                return String.Format("{0:x8}", buf);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private string ReadUCRB64registerItp2(Template1 template, stlibs.stlibs m, int did)
        {

            ITP2commands itp2 = null;

            try
            {
                itp2 = GetItp2Obj();
                // 64-bit variant, formatted as sixteen hex digits for ReadUCRB64register.
                ulong buf = itp2.ReadUCRB64(itp2.LUncores[did],
                                                    Converter.HexStringToUint(template.offset));
                return String.Format("{0:x16}", buf);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private string ReadUCRBregister(Template1 template, stlibs.stlibs m, int did)
        {
            string regv = string.Empty;
            try
            {
                // Any failure in the ITP read, the hex round-trip or the mask and shift gives
                // ConstData.NR.
                regv = ReadUCRBregisterItp2(template, m, did);
                return RegistersMaster.GetStringValueAfterMaskAndShift(
                                                                                UInt32.Parse(regv, NumberStyles.HexNumber),
                                                                                Converter.HexStringToUint(template.mask),
                                                                                Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        private string FuseReadLogical(Template1 template, stlibs.stlibs m, int did)
        {
            string regv = string.Empty;
            try
            {
                // The fuse text from the ITP helper is parsed back as hex before mask and shift; a
                // failure of every alternative name ends here as ConstData.NR.
                regv = FuseReadLogicalItp2(template, m, did);
                return RegistersMaster.GetStringValueAfterMaskAndShift(
                                                                                UInt32.Parse(regv, NumberStyles.HexNumber),
                                                                                Converter.HexStringToUint(template.mask),
                                                                                Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        private string FuseReadPhysical(Template1 template, stlibs.stlibs m, int did)
        {
            string regv = string.Empty;
            try
            {
                regv = FuseReadPhysicalItp2(template, m, did);
                return RegistersMaster.GetStringValueAfterMaskAndShift(
                    UInt32.Parse(regv, NumberStyles.HexNumber),
                    Converter.HexStringToUint(template.mask),
                    Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        private string ReadUCRB64register(Template1 template, stlibs.stlibs m, int did)
        {
            string regv = string.Empty;
            try
            {
                // Parsed back as a 64-bit value with a 64-bit mask so bits above 31 survive.
                regv = ReadUCRB64registerItp2(template, m, did);
                return RegistersMaster.GetStringValueAfterMaskAndShift(
                                                                                UInt64.Parse(Converter.Remove0x(regv), NumberStyles.HexNumber),
                                                                                Converter.HexStringToUlong(template.mask),
                                                                                Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        private string ReadCRregisterItp2(Template1 template, stlibs.stlibs m, int did)
        {

            ulong buf = 0;

            try
            {
                ITP2commands itp2 = GetItp2Obj();
                // Reads from core 0 of itp2.LCores for every record; did is not used in this path.
                buf = itp2.ReadCRB32(itp2.LCores[0],
                                                    Converter.HexStringToUint(template.offset)
                                                    );

                return String.Format("{0:x8}", buf);

            }

            catch (Exception e)
            {
                throw e;
            }
        }

        private string ReadCRregister(Template1 template, stlibs.stlibs m, int did)
        {
            string regv = string.Empty;
            try
            {
                regv = ReadCRregisterItp2(template, m, did);
                return RegistersMaster.GetStringValueAfterMaskAndShift(
                                                                                UInt32.Parse(regv, NumberStyles.HexNumber),
                                                                                Converter.HexStringToUint(template.mask),
                                                                                Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }
        #endregion

        #region VcdI2c
        public string FruVcdI2cDeviceTwoBytesOffset(Template1 template, int cardNumber)
        {
            IHostInterface _hif = null;
            ulong baseAddress = 0;

            char[] sep = new char[] { ';' };
            string[] values;
            uint[] data = null;

            I2CInterface i2CInterface = null;

            try
            {
                GetHostIfAndFindBaseAddress(template, cardNumber, ref baseAddress, ref _hif);
                // spare1 must hold at least six ';' separated hex values; with fewer the indexer
                // throws and ConstData.NR is returned.
                values = template.spare1.Trim().Split(sep);

                data = new uint[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    data[i] = uint.Parse(Converter.Remove0x(values[i]), System.Globalization.NumberStyles.HexNumber);
                }
                // All six values configure the FPGA I2C interface at the device's BAR, and the
                // sixth, cast to byte, is also the FRU EEPROM address.
                i2CInterface = I2CInterfaceFactory.OpenInterfaceFpgaI2C(_hif, baseAddress, data[0], data[1], data[2], data[3], data[4], data[5]);

                FruEEprom fru = new FruEEprom(i2CInterface,
                                                                        EEpromSMBUSLocation.FX3,
                                                                        (byte)data[5]);
                FruRetType retData = fru.BoarInfoAreaReadField(Int32.Parse(template.fru_field_number));
                return retData.Sstring.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                // The I2C interface is closed on every path, including failures before it was
                // opened.
                I2CInterfaceFactory.CloseInterface(i2CInterface);
            }
        }

        public string Fx3FruVcdI2cDeviceTwoBytesOffset(Template1 template, int cardNumber)
        {
            IHostInterface _hif = null;
            ulong baseAddress = 0;

            char[] sep = new char[] { ';' };
            string[] values;
            uint[] data = null;

            I2CInterface i2CInterface = null;

            try
            {
                // Same as FruVcdI2cDeviceTwoBytesOffset except that the interface is a freshly
                // opened FX3 interface with base address 0 instead of a PCI BAR.
                _hif = HInterfaceFactory.OpenInterface(HostInterfaceType.HOST_INTERFACE_TYPE_FX3);
                values = template.spare1.Trim().Split(sep);

                data = new uint[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    data[i] = uint.Parse(Converter.Remove0x(values[i]), System.Globalization.NumberStyles.HexNumber);
                }
                i2CInterface = I2CInterfaceFactory.OpenInterfaceFpgaI2C(_hif, baseAddress, data[0], data[1], data[2], data[3], data[4], data[5]);

                FruEEprom fru = new FruEEprom(i2CInterface,
                                                                        EEpromSMBUSLocation.FX3,
                                                                        (byte)data[5]);
                FruRetType retData = fru.BoarInfoAreaReadField(Int32.Parse(template.fru_field_number));
                // Spaces and NUL padding are trimmed; an empty field comes back empty rather than
                // ConstData.NR, and ReadTemplate1 turns that into "NA".
                return retData.Sstring.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                I2CInterfaceFactory.CloseInterface(i2CInterface);
            }
        }

        public string FruVcdI2cIp(Template1 template, int cardNumber)
        {
            IHostInterface _hif = null;
            ulong baseAddress = 0;

            char[] sep = new char[] { ';' };
            string[] values;
            uint[] data = null;

            I2CInterface i2CInterface = null;

            try
            {
                GetHostIfAndFindBaseAddress(template, cardNumber, ref baseAddress, ref _hif);
                values = template.spare1.Trim().Split(sep);

                data = new uint[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    data[i] = uint.Parse(Converter.Remove0x(values[i]), System.Globalization.NumberStyles.HexNumber);
                }
                // Two spare1 values here: the first configures the VCD I2C IP at the BAR with the
                // FREQ_5000KHZ setting; the second, cast to byte, is the FRU EEPROM address.
                i2CInterface = I2CInterfaceFactory.OpenInterfaceVcdIp(_hif, baseAddress, data[0], Freq.FREQ_5000KHZ);

                FruEEprom fru = new FruEEprom(i2CInterface,
                                                                        EEpromSMBUSLocation.FX3,
                                                                        (byte)data[1]);
                FruRetType retData = fru.BoarInfoAreaReadField(Int32.Parse(template.fru_field_number));
                return retData.Sstring.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                I2CInterfaceFactory.CloseInterface(i2CInterface);
            }
        }

        public string FruVcdI2cDevice(Template1 template, int cardNumber)
        {
            IHostInterface _hif = null;
            ulong baseAddress = 0;

            char[] sep = new char[] { ';' };
            string[] values;
            uint[] data = null;

            I2CInterface i2CInterface = null;


            try
            {
                // Same six-value spare1 layout as FruVcdI2cDeviceTwoBytesOffset, with the
                // interface at the device's BAR.
                GetHostIfAndFindBaseAddress(template, cardNumber, ref baseAddress, ref _hif);
                values = template.spare1.Trim().Split(sep);


                data = new uint[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    data[i] = uint.Parse(Converter.Remove0x(values[i]), System.Globalization.NumberStyles.HexNumber);
                }
                i2CInterface = I2CInterfaceFactory.OpenInterfaceFpgaI2C(_hif, baseAddress, data[0], data[1], data[2], data[3], data[4], data[5]);

                FruEEprom fru = new FruEEprom(i2CInterface,
                                                                        EEpromSMBUSLocation.FX3,
                                                                        (byte)data[5]);
                FruRetType retData = fru.BoarInfoAreaReadField(Int32.Parse(template.fru_field_number));
                return retData.Sstring.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                I2CInterfaceFactory.CloseInterface(i2CInterface);
            }
        }

        public string Fx3VcdI2cDevice(Template1 template, int cardNumber, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ulong baseAddress = 0;
            uint retData;
            char[] sep = new char[] { ';' };
            string[] values;
            uint[] data = null;

            // retry is 1, so the read is attempted once; a failure sleeps 5 ms and then the method
            // returns ConstData.NR.
            int retry = 1;

            try
            {
                _hif = HInterfaceFactory.OpenInterface(HostInterfaceType.HOST_INTERFACE_TYPE_FX3);
            }
            catch (Exception)
            {
                return ConstData.NR;
            }


            try
            {
                for (int i = 0; i < retry; i++)
                {
                    try
                    {
                        values = template.spare1.Trim().Split(sep);


                        data = new uint[values.Length];
                        for (int j = 0; j < values.Length; j++)
                        {
                            data[j] = uint.Parse(Converter.Remove0x(values[j]), System.Globalization.NumberStyles.HexNumber);
                        }
                        // The six spare1 values configure VcdI2Cdevice on the FX3 interface at
                        // base 0; ReadDeviceByOffset reads size bytes at offset, size being cast
                        // to byte so 256 wraps to 0, and the result is masked and shifted.
                        VcdI2Cdevice vcdDevice = new VcdI2Cdevice(_hif, baseAddress, data[0], data[1], data[2], data[3], data[4], data[5]);
                        retData = vcdDevice.ReadDeviceByOffset(Converter.HexStringToUint(template.offset), 1, (byte)Int32.Parse(template.size));
                        return RegistersMaster.GetStringValueAfterMaskAndShift(retData,
                                                                                            Converter.HexStringToUint(template.mask),
                                                                                            Int32.Parse(template.shift));
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(5);
                    }
                }
            }
            catch (Exception)
            {
            }
            // When spare1 gave no sixth value, the log line shows address 0.
            m.wtdebug(string.Format("Can not read VcdI2cDevice address: {0:x8} , offset:{1:x8}", data != null && data.Length > 5 ? data[5] : 0, Converter.HexStringToUint(template.offset)));
            return ConstData.NR;
        }

        public string VcdI2cIp(Template1 template, int cardNumber, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ulong baseAddress = 0;
            uint retData;
            char[] sep = new char[] { ';' };
            string[] values;
            uint[] data = null;
            I2CInterface vi2Cdevice = null;
            byte offset = 0;

            try
            {
                // Same two-value spare1 layout as FruVcdI2cIp; ReadUInt32 reads size bytes at the
                // one-byte offset from the device address in the second value.
                GetHostIfAndFindBaseAddress(template, cardNumber, ref baseAddress, ref _hif);


                values = template.spare1.Trim().Split(sep);

                data = new uint[values.Length];
                for (int j = 0; j < values.Length; j++)
                {
                    data[j] = uint.Parse(Converter.Remove0x(values[j]), System.Globalization.NumberStyles.HexNumber);
                }
                offset = (byte)Converter.HexStringToUint(template.offset);
                vi2Cdevice = I2CInterfaceFactory.OpenInterfaceVcdIp(_hif, baseAddress, data[0], Freq.FREQ_5000KHZ);

                retData = vi2Cdevice.ReadUInt32((byte)data[1], offset, Int32.Parse(template.size));

                return RegistersMaster.GetStringValueAfterMaskAndShift(retData,
                                                                                    Converter.HexStringToUint(template.mask),
                                                                                    Int32.Parse(template.shift));
            }
            catch (Exception)
            {
            }
            finally
            {
                I2CInterfaceFactory.CloseInterface(vi2Cdevice);
            }
            // Every failure, including an unresolved BAR, ends here with ConstData.NR after the
            // interface is closed.
            return ConstData.NR;

        }

        public string VcdI2cDevice(Template1 template, int cardNumber, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ulong baseAddress = 0;
            uint retData;
            char[] sep = new char[] { ';' };
            string[] values;
            uint[] data = null;
            // Same single attempt as Fx3VcdI2cDevice, but the interface and base address come from
            // the device's BAR and there is no sleep on failure.
            int retry = 1;

            try
            {
                GetHostIfAndFindBaseAddress(template, cardNumber, ref baseAddress, ref _hif);
            }
            catch (Exception)
            {
                return ConstData.NR;
            }


            try
            {
                for (int i = 0; i < retry; i++)
                {
                    try
                    {
                        values = template.spare1.Trim().Split(sep);


                        data = new uint[values.Length];
                        for (int j = 0; j < values.Length; j++)
                        {
                            data[j] = uint.Parse(Converter.Remove0x(values[j]), System.Globalization.NumberStyles.HexNumber);
                        }
                        VcdI2Cdevice vcdDevice = new VcdI2Cdevice(_hif, baseAddress, data[0], data[1], data[2], data[3], data[4], data[5]);
                        retData = vcdDevice.ReadDeviceByOffset(Converter.HexStringToUint(template.offset), 1, (byte)Int32.Parse(template.size));
                        return RegistersMaster.GetStringValueAfterMaskAndShift(retData,
                                                                                            Converter.HexStringToUint(template.mask),
                                                                                            Int32.Parse(template.shift));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            m.wtdebug(string.Format("Can not read VcdI2cDevice address: {0:x8} , offset:{1:x8}", data != null && data.Length > 5 ? data[5] : 0, Converter.HexStringToUint(template.offset)));
            return ConstData.NR;
        }

        #endregion

        #region CPU_SBR

        public string ReadHardwareBridgeBlockProcessByteAccess(Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            byte[] retBuffer;
            byte[] buffer;
            int size;
            byte deviceAddress;
            byte offset;
            try
            {
                // Setup failures close the interface before returning ConstData.NR.
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                size = Int32.Parse(template.size);
                offset = (byte)Converter.HexStringToUint(template.offset);
                deviceAddress = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
                return ConstData.NR;
            }
            try
            {
                retBuffer = new byte[size];

                for (int i = 0; i < size; i++)
                {
                    // Each byte is one BlockProcess with command 0xF0 to spare1 with bit 0 set, so
                    // 0xA0 becomes 0xA1; offset++ sends the current offset and then advances it,
                    // so size 3 from 0x20 sends 0x20, 0x21, 0x22. Byte 1 of each reply is kept.
                    buffer = i2cInterface.BlockProcess(0x0F0, (byte)(deviceAddress | 0x1), new byte[1] { offset++ });
                    retBuffer[i] = buffer[1];
                }
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
            // Mask and shift run after the finally has closed the interface; a bad mask or shift
            // throws to the caller here.
            return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(retBuffer), Converter.HexStringToUint(template.mask), Int32.Parse(template.shift));
        }

        public string ReadMcuCardProxyMode(Template1 template)
        {
            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            List<byte> writeBufferList;
            char[] sep = new char[1] { ',' };
            int indexStart = 0;
            int writeDataTryouts = 0;
            byte[] writeBuffer, bufferToWrite, readBuffer, retBuffer;
            ASCIIEncoding asciiEncoding;
            string readBufferStr;
            try
            {
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                // writeBuffers, ',' separated, is "slave,command,payload...": element 0 is the
                // SMBus address, element 1 the command and the rest the payload; with fewer than
                // two bytes the payload length goes negative and the method returns ConstData.NR.
                writeBufferList = Converter.SplitStringToByteArray(template.writeBuffers, sep, true);
                writeBuffer = new byte[writeBufferList.Count];
                for (int i = 0; i < writeBuffer.Length; i++)
                {
                    writeBuffer[i] = writeBufferList[i];
                }
                bufferToWrite = new byte[writeBuffer.Length - 2];
                System.Buffer.BlockCopy(writeBuffer, 2, bufferToWrite, 0, bufferToWrite.Length);

                do
                {
                    retBuffer = i2cInterface.BlockProcess(writeBuffer[0],
                                                                                    writeBuffer[1],
                                                                                    bufferToWrite);
                    // Reply layout used here: byte 0 is a length, byte 1 a status (0 success, 1
                    // error) and byte 2 onward data. On status 1 a follow-up command 0x0B is sent
                    // with byte 2 as payload, and its reply replaces the original before the
                    // success test.
                    if (retBuffer[1] == 1) // Error in command
                    {
                        retBuffer = i2cInterface.BlockProcess(writeBuffer[0], 0x0B, new byte[1] { retBuffer[2] });
                    }
                    if (retBuffer[1] == 0) //Success
                    {
                        break;
                    }
                    writeDataTryouts = writeDataTryouts + 1;

                } while (writeDataTryouts < 5);

                // Five attempts without a status-0 reply give ConstData.NR; a success breaks
                // before the counter grows, so it then stays below 5.
                if (writeDataTryouts == 5)
                {
                    return ConstData.NR;
                }

                // Data length is byte 0 minus 1, copied from byte 2: the reply 05 00 41 42 43 44
                // gives the four data bytes 41 42 43 44. A length byte of 0 makes the array size
                // negative and returns ConstData.NR.
                readBuffer = new byte[retBuffer[0] - 1];
                System.Buffer.BlockCopy(retBuffer, 2, readBuffer, 0, retBuffer[0] - 1);

                if (string.IsNullOrEmpty(template.indexStart))
                {
                    indexStart = 0;
                }
                else
                {
                    indexStart = Int32.Parse(template.indexStart);
                }
                // readDataType is matched case-sensitively: "ascii" decodes the data bytes as
                // text, "dec" turns the masked hex result into decimal (for example "1f" becomes
                // "31"), and any other value returns the masked hex string. indexStart picks the
                // first data byte for the numeric forms.
                switch (template.readDataType)
                {
                    case "ascii":
                        asciiEncoding = new ASCIIEncoding();
                        return asciiEncoding.GetString(readBuffer).Trim().Trim(new char[] { '\0' });
                    case "dec":
                        readBufferStr = RegistersMaster.GetStringValueAfterMaskAndShift(
                                                                                                    Converter.ByteArrayToUInt32(readBuffer, indexStart),
                                                                                                   Converter.HexStringToUint(template.mask),
                                                                                                   Int32.Parse(template.shift));
                        return string.Format("{0}", uint.Parse(readBufferStr, NumberStyles.HexNumber));
                    default:
                        return RegistersMaster.GetStringValueAfterMaskAndShift(
                                                                                                    Converter.ByteArrayToUInt32(readBuffer, indexStart),
                                                                                                   Converter.HexStringToUint(template.mask),
                                                                                                   Int32.Parse(template.shift));
                }
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
        }

        public string ReadMcuCardRegister(Template1 template)
        {
            // Same protocol, retry rule and result forms as ReadMcuCardProxyMode.
            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            List<byte> writeBufferList;
            char[] sep = new char[1] { ',' };
            int indexStart = 0;
            int writeDataTryouts = 0;
            byte[] writeBuffer, bufferToWrite, readBuffer, retBuffer;
            string readBufferStr;
            ASCIIEncoding asciiEncoding;
            try
            {
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                writeBufferList = Converter.SplitStringToByteArray(template.writeBuffers, sep, true);
                writeBuffer = new byte[writeBufferList.Count];
                for (int i = 0; i < writeBuffer.Length; i++)
                {
                    writeBuffer[i] = writeBufferList[i];
                }
                bufferToWrite = new byte[writeBuffer.Length - 2];
                Buffer.BlockCopy(writeBuffer, 2, bufferToWrite, 0, bufferToWrite.Length);

                do
                {
                    retBuffer = i2cInterface.BlockProcess(writeBuffer[0],
                                                                                    writeBuffer[1],
                                                                                    bufferToWrite);
                    if (retBuffer[1] == 1) // Error in command
                    {
                        retBuffer = i2cInterface.BlockProcess(writeBuffer[0], 0x0B, new byte[1] { retBuffer[2] });
                    }

                    if (retBuffer[1] == 0) //Success
                    {
                        break;
                    }
                    writeDataTryouts = writeDataTryouts + 1;

                } while (writeDataTryouts < 5);

                if (writeDataTryouts == 5)
                {
                    return ConstData.NR;
                }

                readBuffer = new byte[retBuffer[0] - 1];
                System.Buffer.BlockCopy(retBuffer, 2, readBuffer, 0, retBuffer[0] - 1);

                if (string.IsNullOrEmpty(template.indexStart))
                {
                    indexStart = 0;
                }
                else
                {
                    indexStart = Int32.Parse(template.indexStart);
                }
                switch (template.readDataType)
                {
                    case "ascii":
                        asciiEncoding = new ASCIIEncoding();
                        return asciiEncoding.GetString(readBuffer).Trim().Trim(new char[] { '\0' });
                    case "dec":
                        readBufferStr = RegistersMaster.GetStringValueAfterMaskAndShift(
                                                                                                    Converter.ByteArrayToUInt32(readBuffer, indexStart),
                                                                                                   Converter.HexStringToUint(template.mask),
                                                                                                   Int32.Parse(template.shift));
                        return string.Format("{0}", uint.Parse(readBufferStr, NumberStyles.HexNumber));
                    default:
                        return RegistersMaster.GetStringValueAfterMaskAndShift(
                                                                                                    Converter.ByteArrayToUInt32(readBuffer, indexStart),
                                                                                                   Converter.HexStringToUint(template.mask),
                                                                                                   Int32.Parse(template.shift));
                }
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
        }

        public string WordDataWBlockread(Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            byte[] retBuffer = null;
            int indexStart = 0;
            byte[] writeBuffer = null;
            List<byte> writeBufferList = null;
            char[] sep = new char[2] { ',', ';' };
            try
            {
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                // writeBuffer supplies four bytes for a WordDataW write that precedes the block
                // read from spare1 at offset.
                writeBufferList = Converter.SplitStringToByteArray(template.writeBuffer, sep, true);
                writeBuffer = new byte[writeBufferList.Count];
                for (int i = 0; i < writeBufferList.Count; i++)
                {
                    writeBuffer[i] = writeBufferList[i];
                }
                i2cInterface.WordDataW(writeBuffer[0], writeBuffer[1], writeBuffer[2], writeBuffer[3]);
                retBuffer = i2cInterface.BlockRead(byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber), (byte)Converter.HexStringToUint(template.offset));
                // A null reply or one of at most one byte gives ConstData.NR.
                if ((retBuffer == null) || (retBuffer.Length == 0) || (retBuffer.Length == 1))
                {
                    return ConstData.NR;
                }
                if (!string.IsNullOrEmpty(template.indexStart))
                {
                    // indexStart is parsed as decimal after removing any 0x prefix, so "0x10"
                    // selects index 10.
                    indexStart = int.Parse(Converter.Remove0x(template.indexStart));
                }
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
            // Conversion happens after the interface is closed; errors in mask or shift reach the
            // caller.
            return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(retBuffer, indexStart),
                                                                            Converter.HexStringToUint(template.mask),
                                                                            Int32.Parse(template.shift));
        }
        
        /// <summary>
        /// Read the MRC revision from the host bridge memory mapped space
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string ReadMrcRevision(Template1 template)
        {
            IHostInterface _hif = null;
            ulong iRead;
            uint retDat;
            try
            {
                _hif = GetTargetHostInterface();
                // Reads the dword at PCI 0:0.0 offset 0x48, clears bit 0 and adds 0x5034: a read
                // of 0xFED10001 gives address 0xFED15034, whose 32-bit value is returned as eight
                // hex digits.
                iRead = _hif.ReadPciDword(0, 0, 0, 0x48);
                retDat = _hif.HTreadUint((iRead & 0xFFFFFFFFFFFFFFFE) + 0x5034);
                return string.Format("{0:x8}", retDat);
            }
            catch (Exception)
            {

                return ConstData.NR;
            }
        }

        /// <summary>
        /// Read via smbus cpu
        /// </summary>
        /// <param name="template"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        public string BlockRead(Template1 template, stlibs.stlibs m)
        {
            IHostInterface _hif = null;
            ISmbusInterface i2cInterface = null;
            byte[] retBuffer = null;
            int indexStart = 0;
            try
            {
                _hif = GetTargetHostInterface();
                i2cInterface = SmbusInterfaceFactory.OpenInterface(_hif);
                // Same reply checks and indexStart handling as WordDataWBlockread, without the
                // preceding write.
                retBuffer = i2cInterface.BlockRead(byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber), (byte)Converter.HexStringToUint(template.offset));
                if ((retBuffer == null) || (retBuffer.Length == 0) || (retBuffer.Length == 1))
                {
                    return ConstData.NR;
                }
                if (!string.IsNullOrEmpty(template.indexStart))
                {
                    indexStart = int.Parse(Converter.Remove0x(template.indexStart));
                }
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                SmbusInterfaceFactory.CloseInterface(i2cInterface);
            }
            return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(retBuffer, indexStart),
                                                                            Converter.HexStringToUint(template.mask),
                                                                            Int32.Parse(template.shift));
        }
        #endregion

        #region EEprom

        public void WriteEEpromValueDevaSysTwoBytesOffset(Template1 template, stlibs.stlibs m, int cardNumber)
        {
            I2CInterface i2CInterface = null;
            List<byte> bufferList = null;
            byte[] writeBuffer = null;
            char[] sep = new char[2] { ',', ';' };

            try
            {
                // writeBuffer bytes are separated by ',' or ';'; size of them are written starting
                // at the one-byte hex offset to the EEPROM at spare1 on the DevaSys adapter for
                // cardNumber.
                bufferList = Converter.SplitStringToByteArray(template.writeBuffer, sep, true);
                writeBuffer = new byte[bufferList.Count];
                for (int i = 0; i < bufferList.Count; i++)
                {
                    writeBuffer[i] = bufferList[i];
                }

                i2CInterface = I2CInterfaceFactory.OpenInterfaceDevaSys(cardNumber);
                EEprom_AT24C256 eep = new EEprom_AT24C256(byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber), i2CInterface);
                eep.WriteBuffer(byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber), writeBuffer, 0, Int32.Parse(template.size));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The DevaSys interface is closed even when the write fails; the failure itself is
                // rethrown.
                I2CInterfaceFactory.CloseInterface(i2CInterface);
            }
        }

        /// <summary>
        /// write bytes to eeprom via intel data control bus and return 
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public void WriteEEpromValuePrimarySmbusOneByteOffset(Template1 template)
        {
            IHostInterface _hif = null;
            List<byte> bufferList = null;
            byte[] writeBuffer = null;
            char[] sep = new char[2] { ',', ';' };
            try
            {
                bufferList = Converter.SplitStringToByteArray(template.writeBuffer, sep, true);
                writeBuffer = new byte[bufferList.Count];
                for (int i = 0; i < bufferList.Count; i++)
                {
                    writeBuffer[i] = bufferList[i];
                }
                // Writes through the probing host interface with the EEPROM in DATA_CONTROL_BUS
                // mode; any failure is rethrown to WriteTemplate1's caller.
                _hif = GetTargetHostInterface();
                EEprom_AT24C02 eep = new EEprom_AT24C02(byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber), _hif);
                eep.AccessType = AT24C02_AcessType.DATA_CONTROL_BUS;
                eep.EepromWriteByOffset(writeBuffer, byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber), Int32.Parse(template.size));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Write bytes to eeprom via smbus target (SML1 PCH #1)
        ///  and return 
        /// </summary>
        /// <param name="template">Template 1</param>
        /// <returns></returns>
        public void WriteEepromValueSecondarySmbusOneByteOffset(Template1 template)
        {
            IHostInterface _hif = null;
            List<byte> bufferList = null;
            byte[] writeBuffer = null;
            char[] sep = new char[2] { ',', ';' };
            int retry = 3;
            List<byte> extraBytesList;
            try
            {
                bufferList = Converter.SplitStringToByteArray(template.writeBuffer, sep, true);
                writeBuffer = new byte[bufferList.Count];
                for (int i = 0; i < bufferList.Count; i++)
                {
                    writeBuffer[i] = bufferList[i];
                }
                // extrabytes supplies three bytes, passed in order to the EEprom_AT24C02
                // constructor in place of the single address the primary-bus writer uses.
                extraBytesList = Converter.SplitStringToByteArray(template.extrabytes, sep, true);
                _hif = GetTargetHostInterface();
                EEprom_AT24C02 eep = new EEprom_AT24C02(extraBytesList[0], extraBytesList[1], extraBytesList[2], _hif);
                // Up to 3 write attempts, 10 ms apart; the final failure is thrown to the caller.
                for (int i = 0; i < retry; i++)
                {
                    try
                    {
                        eep.EepromWriteByOffset(writeBuffer, byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber), Int32.Parse(template.size));
                        break;
                    }
                    catch (Exception) when (i < retry - 1)
                    {
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string ReadEEpromValueDevaSysTwoBytesOffset(Template1 template, stlibs.stlibs m, int cardNumber)
        {
            I2CInterface i2CInterface = null;
            try
            {
                // extra from the dispatcher arrives here as cardNumber; the buffer is read from
                // the one-byte offset and converted starting at index 0.
                i2CInterface = I2CInterfaceFactory.OpenInterfaceDevaSys(cardNumber);

                EEprom_AT24C256 eep = new EEprom_AT24C256(byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber), i2CInterface);
                byte[] retBuffer = eep.ReadBuffer(byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber),
                                                                                Int32.Parse(template.size));
                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(retBuffer, 0),
                                                                Converter.HexStringToUint(template.mask),
                                                                Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                I2CInterfaceFactory.CloseInterface(i2CInterface);
            }
        }

        public string ReadEepromValueSecondarySmbusOneByteOffset(Template1 template)
        {
            IHostInterface _hif = null;
            List<byte> extraBytes;
            EEprom_AT24C02 eep;
            byte[] buffer;
            string retVal;
            try
            {
                _hif = GetTargetHostInterface();
                // extrabytes is split on ';' only, while the matching writer also accepts ','.
                extraBytes = Converter.SplitStringToByteArray(template.extrabytes, new char[1] { ';' }, true);
                eep = new EEprom_AT24C02(extraBytes[0], extraBytes[1], extraBytes[2], _hif);
                buffer = eep.EepromReadByOffset(byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber), Int32.Parse(template.size));
                retVal = RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(buffer, 0),
                                                                                                       Converter.HexStringToUint(template.mask),
                                                                                                       Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                retVal = ConstData.NR;
            }
            return retVal;
        }

        /// <summary>
        /// read bytes from eeprom via intel data control bus and return 
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string ReadEEpromValuePrimarySmbusOneByteOffset(Template1 template)
        {
            IHostInterface _hif = null;
            try
            {
                _hif = GetTargetHostInterface();
                // Read counterpart of WriteEEpromValuePrimarySmbusOneByteOffset, in the same
                // DATA_CONTROL_BUS mode.
                EEprom_AT24C02 eep = new EEprom_AT24C02(byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber), _hif);
                eep.AccessType = AT24C02_AcessType.DATA_CONTROL_BUS;
                byte[] retBuffer = eep.EepromReadByOffset(byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber), Int32.Parse(template.size));
                return RegistersMaster.GetStringValueAfterMaskAndShift(Converter.ByteArrayToUInt32(retBuffer, 0),
                                                                                                       Converter.HexStringToUint(template.mask),
                                                                                                       Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        public string ReadEEpromValuePrimarySmbusOneByteOffsetConvertToAscii(Template1 template)
        {
            IHostInterface _hif = null;
            EEprom_AT24C02 eep;
            byte[] retBuffer;
            ASCIIEncoding enc;

            try
            {
                _hif = GetTargetHostInterface();
                eep = new EEprom_AT24C02(byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber), _hif);
                eep.AccessType = AT24C02_AcessType.DATA_CONTROL_BUS;
                retBuffer = eep.EepromReadByOffset(byte.Parse(Converter.Remove0x(template.offset), System.Globalization.NumberStyles.HexNumber), Int32.Parse(template.size));
                enc = new ASCIIEncoding();

                // NUL padding is removed first, then whitespace, so "AB \0\0" becomes "AB".
                return enc.GetString(retBuffer).Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        #endregion

        #region Fru

        #region DiskOnKey
        
        /// <summary>
        /// Reads the whole board info area through the probe I2C connector with two-byte EEPROM
        /// offsets and returns entry fru_field_number + 4 of that list, so field 2 is list entry 6.
        /// spare1 is parsed before the try, so a malformed address throws to the caller; the EEPROM
        /// wrapper is closed in finally.
        /// </summary>
        private string ReadFruFieldTwoByteOffsetI2CAccess(Template1 template)
        {
            List<FruRetType> listFruField;
            IEEpromI2c i2C = null;
            I2CInterface i2CInterface;
            IFruEEprom fruReader;
            byte deviceAddress = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
            if (string.IsNullOrEmpty(template.fru_field_number.Trim()))
            {
                return ConstData.NR;
            }
            try
            {
                i2CInterface = GetI2CHostInterface(0);
                i2C = Intel.SSR.Hardware.EEproms.Factory<IEEpromI2c>.Create<I2CPriTwoBytesOffset>(new object[] { deviceAddress, i2CInterface });
                i2C.Open();
                fruReader = Intel.SSR.Hardware.Fru.Factory<IFruEEprom>.Create<FruEEpromI2c>(new object[] { i2C });
                listFruField = fruReader.ReadBoarInfoArea();
                if (string.IsNullOrEmpty(listFruField[Int32.Parse(template.fru_field_number)+ 4].Sstring))
                {
                    return ConstData.NR;
                }
                return listFruField[Int32.Parse(template.fru_field_number) + 4].Sstring;
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                if (i2C != null)
                {
                    i2C.Close();
                }
            }
        }

        /// <summary>
        /// Reads a board info FRU field: first from the DiskOnKey, then via the probe I2C
        /// (two bytes offset) and last via the primary SMBus with two bytes offset.
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string ReadFruDiskOnKeyI2CSmbusPrimaryTwoByteOffset(Template1 template)
        {
            try
            {
                // Each later source is tried only while the result is still ConstData.NR. The
                // probe I2C step runs only for a reported probe type other than the two excluded
                // ones, and exceptions there count as not found.
                string retVal = ReadFruFieldFromDiskOnKey(template);
                if (retVal == ConstData.NR)
                {
                    try
                    {
                        string feedbackVal = ReadDebugPortHardwareType();
                        if (feedbackVal != string.Empty)
                        {
                            if (!feedbackVal.Equals("Intel CCA") && !feedbackVal.Equals("Intel DbC"))
                            {
                                retVal = ReadFruFieldTwoByteOffsetI2CAccess(template);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        retVal = ConstData.NR;
                    }
                    if (retVal == ConstData.NR)
                    {
                        retVal = frusmbusprimaryaccesstwobytesoffset(template);
                    }
                }
                return retVal;
            }
            catch(Exception)
            {
                return ConstData.NR;
            }
        }
        #endregion

        public string frusmbusprimaryaccesstwobytesoffset(Template1 template)
        {
            IHostInterface _hif = null;
            FruEEprom fru = null;
            FruRetType retData;
            try
            {
                _hif = GetTargetHostInterface();
                // Uses the uncore SMBus with the spare1 address; the object exists before the
                // field check, so finally closes it on every path after construction.
                fru = new FruEEprom(_hif,
                                        EEpromSMBUSLocation.UNCORE_SMBUS,
                                        byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber));

                if (string.IsNullOrEmpty(template.fru_field_number.Trim()))
                {
                    return ConstData.NR;
                }
                retData = fru.BoarInfoAreaReadField(Int32.Parse(template.fru_field_number));
                // Whitespace-only fields give ConstData.NR; a field of only NULs passes this test
                // and comes back empty, which ReadTemplate1 turns into "NA".
                if (string.IsNullOrEmpty(retData.Sstring.Trim()))
                {
                    return ConstData.NR;
                }
                return retData.Sstring.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                if (fru != null)
                {
                    fru.Close();
                }
            }

        }

        /// <summary>
        /// Reads the board info area from the USB DiskOnKey FRU source, created with no arguments,
        /// with the same fru_field_number + 4 indexing; an empty or absent entry gives
        /// ConstData.NR.
        /// </summary>
        private string ReadFruFieldPrimatySmbusOneByteOffsetDiskOnKeyAccess(Template1 template)
        {
            List<FruRetType> listFruField = null;
            if (string.IsNullOrEmpty(template.fru_field_number.Trim()))
            {
                return ConstData.NR;
            }
            try
            {
                IFruEEprom fru;
                fru = Intel.SSR.Hardware.Fru.Factory<IFruEEprom>.Create<FruUsb>(new object[] { });
                listFruField = fru.ReadBoarInfoArea();
                if (string.IsNullOrEmpty(listFruField[Int32.Parse(template.fru_field_number) + 4].Sstring))
                {
                    return ConstData.NR;
                }
                
                return listFruField[Int32.Parse(template.fru_field_number) + 4].Sstring;
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        /// <summary>
        /// One-byte-offset counterpart of ReadFruFieldTwoByteOffsetI2CAccess on the probe I2C
        /// connector.
        /// </summary>
        private string ReadFruFieldPrimatySmbusOneByteOffsetI2CAccess(Template1 template)
        {
            List<FruRetType> listFruField;
            IEEpromI2c i2C = null;
            I2CInterface i2CInterface;
            IFruEEprom fruReader;
            byte deviceAddress = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
            if (string.IsNullOrEmpty(template.fru_field_number.Trim()))
            {
                return ConstData.NR;
            }
            try
            {
                i2CInterface = GetI2CHostInterface(0);
                i2C = Intel.SSR.Hardware.EEproms.Factory<IEEpromI2c>.Create<I2CPriOneByteOffset>(new object[] { deviceAddress, i2CInterface });
                i2C.Open();
                fruReader = Intel.SSR.Hardware.Fru.Factory<IFruEEprom>.Create<FruEEpromI2c>(new object[] { i2C });
                listFruField = fruReader.ReadBoarInfoArea();
                if (string.IsNullOrEmpty(listFruField[Int32.Parse(template.fru_field_number) + 4].Sstring))
                {
                    return ConstData.NR;
                }
                return listFruField[Int32.Parse(template.fru_field_number) + 4].Sstring;
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                if (i2C != null)
                {
                    i2C.Close();
                }
            }
        }

        public string ReadFruFieldFromDiskOnKey(Template1 template)
        {
            try
            {
                // The inner method catches its own read failures; this wrapper also covers those
                // raised before its try, such as a null fru_field_number.
                return ReadFruFieldPrimatySmbusOneByteOffsetDiskOnKeyAccess(template);
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
        }

        public string ReadFruFieldPrimarySmbusOneByteOffset(Template1 template)
        {
            IHostInterface _hif = null;
            IEEpromI2c i2C = null;
            IFruEEprom fruReader;
            List<FruRetType> listFruField;
            string retVal, feedbackVal;
            byte deviceAddress;
            try
            {
                // Three sources in order: DiskOnKey, probe I2C (only for a reported probe type
                // other than the two excluded ones), then the primary SMBus with one-byte offsets
                // through the probing host interface.
                retVal = ReadFruFieldPrimatySmbusOneByteOffsetDiskOnKeyAccess(template);
                if (retVal == ConstData.NR)
                {
                    try
                    {
                        feedbackVal = ReadDebugPortHardwareType();
                        if (feedbackVal != string.Empty)
                        {
                            if (!feedbackVal.Equals("Intel CCA") && !feedbackVal.Equals("Intel DbC"))
                            {
                                retVal = ReadFruFieldPrimatySmbusOneByteOffsetI2CAccess(template);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        retVal = ConstData.NR;
                    }
                }

                if (retVal == ConstData.NR)
                {
                    deviceAddress = byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber);
                    if (string.IsNullOrEmpty(template.fru_field_number.Trim()))
                    {
                        return ConstData.NR;
                    }
                    _hif = GetTargetHostInterface();
                    i2C = Intel.SSR.Hardware.EEproms.Factory<IEEpromI2c>.Create<SmbusPriOneByteOffset>(new object[] { deviceAddress, _hif });
                    i2C.Open();
                    fruReader = Intel.SSR.Hardware.Fru.Factory<IFruEEprom>.Create<FruEEpromI2c>(new object[] { i2C });
                    listFruField = fruReader.ReadBoarInfoArea();
                    if (string.IsNullOrEmpty(listFruField[Int32.Parse(template.fru_field_number) + 4].Sstring))
                    {
                        return ConstData.NR;
                    }
                    return listFruField[Int32.Parse(template.fru_field_number) + 4].Sstring;
                }
                return retVal;
                
            }
            catch (Exception)
            {
                return ConstData.NR;
            }
            finally
            {
                // Only the SMBus step's EEPROM wrapper is closed here; the earlier steps close
                // their own.
                if (i2C != null)
                {
                    i2C.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// ReadDebugPortHardwareType
        /// </summary>
        /// <returns></returns>
        private string ReadDebugPortHardwareType()
        {
            string feedbackVal = string.Empty;
            try
            {
                // Returns the probe's hardware type for IPC and ITP probes and an empty string for
                // any other requested type. Exceptions, including a null requestedHInterface, go
                // to the caller, and every caller treats them as a reason to use SMBus.
                if (requestedHInterface[0] == HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_IPC)
                {
                    feedbackVal = ProbeCPUInterfaceControl.GetIpcProbe().GetProbeHardwareType();
                }
                else
                    if (requestedHInterface[0] == HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP)
                    {
                        feedbackVal = ProbeCPUInterfaceControl.GetItpProbe().GetProbeHardwareType();
                    }
                return feedbackVal;
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        
        /// <summary>
        /// Read a PCI configuration space register
        /// </summary>
        /// <param name="template"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        private string ReadConfigurationSpace(Template1 template, stlibs.stlibs m)
        {
            uint retValL;
            IHostInterface _hif = null;
            string retVal = ConstData.NR;
            byte[] btdf = new byte[3] { 0, 0, 0 };
            bool bsts = true;
            List<DeviceSectionTemplate> devices;
            try
            {
                // bus, device and function are parsed as hex; a failure leaves that byte 0 and
                // clears bsts, which later switches all three to the System.ini lookup.
                bsts &= byte.TryParse(template.bus, System.Globalization.NumberStyles.HexNumber, null, out btdf[0]);
                bsts &= byte.TryParse(template.device, System.Globalization.NumberStyles.HexNumber, null, out btdf[1]);
                bsts &= byte.TryParse(template.function, System.Globalization.NumberStyles.HexNumber, null, out btdf[2]);
                
                // Lets determine which debug port is in use! If USB there are special registers.
                if (this.requestedHInterface[0] != HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_ITP 
                    && this.requestedHInterface[0] != HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_IPC
                    && this.requestedHInterface[0] != HostInterfaceType.HOST_INTERFACE_TYPE_PROBE_SML1PCH_1)
                {
                    // A non-probe requested type is replaced in place by the auto-discovered probe
                    // type; the change stays in requestedHInterface for every later call on this
                    // object.
                    requestedHInterface[0] = HInterfaceFactory.AutoProbeTypeDiscover();   
                }

                _hif = GetTargetHostInterface(this.requestedHInterface);

                // it means we still not get the b/d/f
                if (!bsts)
                {
                    // GetBusDeviceFunction replaces the whole array; the device must also have a
                    // section in System.ini, or the method throws and returns ConstData.NR.
                    btdf = SytemINIoperations.GetBusDeviceFunction(template.access_device_id);
                    
                    // Make sure System.ini file contain the device we want  
                    devices = SytemINIoperations.GetDevicesSectionTemplates(Converter.Remove0x(template.access_device_id).ToUpper());
                    if ((devices == null) || (devices.Count == 0))
                    {
                        // W/A we do not wanna to print continusly err... messages. 
                        throw new Exception(string.Format("Canot find device: {0}", Converter.Remove0x(template.access_device_id)));
                    }
                    if (this.requestedHInterface == null)
                    {
                        return ConstData.NR; 
                    }
                }
                // Reads the PCI config dword at offset and masks and shifts it; every failure path
                // leaves retVal as ConstData.NR.
                retValL = _hif.ReadPciDword(btdf[0], btdf[1], btdf[2], Converter.HexStringToUint(template.offset));
                retVal = RegistersMaster.GetStringValueAfterMaskAndShift(retValL,
                                                                                        Converter.HexStringToUint(template.mask),
                                                                                        Int32.Parse(template.shift));
            }
            catch (Exception)
            {
                m.wtdebug("Can not get [Bus, Device, function] data from System.ini file");
            }
            return retVal;
        }

              
        #endregion
        #region Private
        /// <summary>
        /// This function actaulay search the least difference between [bar(x):start] and [bar(x+1):start] as required in Bar-S access type 
        /// (used when there are multiple cards of the same devices).
        /// If the required did does not exist, throw exception. 
        /// 
        /// Notice! The request host interface (i.e ITP, IPC) can requested by using SetRequestedHInterface(params HostInterfaceType[] requestedHInterface);
        /// </summary>
        /// <param name="template">Notice that this  function REFRESH the data from System.ini file!!!!!</param>
        /// <param name="cardNumber"></param>
        /// <param name="baseAddress  "></param>
        private void GetHostIfAndFindBaseAddress(Template1 template, int cardNumber, ref ulong baseAddress, ref IHostInterface _hif)
        {
            string busTemp, devicesTemp, functionTemp; 
            int deviceRelativeLocation = 0;
            int totalDevicesOnCard = 1;

            MemSpaceType memType = SytemINIoperations.GetDeviceMemSpace(template.access_device_id);
            List<BusDeviceFunction> bdfList;
            List<List<BusDeviceFunction>> bdfOrdered;

            // Only memory-mapped and PCI-host devices are resolved; for any other memory space
            // _hif and baseAddress keep the caller's values.
            switch (memType)
            {
                case MemSpaceType.MemorySpaceNotFound:
                    throw new Exception(string.Format("Can not find device: {0}", template.access_device_id));
                case MemSpaceType.MemorySpacePCIHost:
                case MemSpaceType.MemorySpaceMemoryMapped:
                    try
                    {
                        _hif = GetTargetHostInterface(memType);
                    }
                    catch (Exception e)
                    {
                        m.wterror(e.Message);
                        throw e;
                    }
                    try
                    {
                        // With a card number, the device's bus/device/function list, matched by
                        // device and vendor id, is grouped per card using total_devices_on_card
                        // (default 1), and entry [cardNumber][device_relative_location] (default
                        // 0) supplies the bus, device and function whose BAR is read. With -1 the
                        // BAR is looked up by device id alone.
                        if (cardNumber != -1)
                        {
                            deviceRelativeLocation = 0;
                            bdfList = SytemINIoperations.GetBusDeviceFunctionList(template.access_device_id, template.access_vendor_id);
                            if (template.device_relative_location == string.Empty)
                            {
                                deviceRelativeLocation = 0;
                            }
                            else
                            {
                                deviceRelativeLocation = Int32.Parse(template.device_relative_location);
                            }
                            if (template.total_devices_on_card == string.Empty)
                            {
                                totalDevicesOnCard = 1;
                            }
                            else
                            {
                                totalDevicesOnCard = Int32.Parse(template.total_devices_on_card);
                            }
                            bdfOrdered = SytemINIoperations.GetOrderedDevicesToNumberOfCards(bdfList, totalDevicesOnCard);
                            busTemp = bdfOrdered[cardNumber][deviceRelativeLocation].Bus;
                            devicesTemp = bdfOrdered[cardNumber][deviceRelativeLocation].Device;
                            functionTemp = bdfOrdered[cardNumber][deviceRelativeLocation].Function;
                            baseAddress = SytemINIoperations.GetBarAsUlong(template.access_device_id, busTemp, devicesTemp, functionTemp, template.bar);
                           
                        }
                        else
                        {
                            baseAddress = SytemINIoperations.GetBarAsUlong(template.access_device_id, template.bar);
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                    break;
            }
        }

        private void GetHostIfAndFindBusDeviceFunction(Template1 template, int cardNumber, ref byte _bus, ref byte _device, ref byte _function, ref IHostInterface _hif)
        {
            // Same per-card selection as GetHostIfAndFindBaseAddress, but it returns bus, device
            // and function bytes parsed as hex instead of a BAR; cardNumber -1 or an empty bus,
            // device or function throws.
            string busTemp, devicesTemp, functionTemp;
            int deviceRelativeLocation = 0;
            int totalDevicesOnCard = 1;

            MemSpaceType memType = SytemINIoperations.GetDeviceMemSpace(template.access_device_id);
            List<BusDeviceFunction> bdfList;
            List<List<BusDeviceFunction>> bdfOrderd;

            // For memory spaces other than the two handled ones the ref outputs keep the caller's
            // values (255 each in ReadPLX82xxEEpromVersion) and no exception is raised.
            switch (memType)
            {
                case MemSpaceType.MemorySpaceNotFound:
                    throw new Exception(string.Format("Can not find device: {0}", template.access_device_id));
                case MemSpaceType.MemorySpacePCIHost:
                case MemSpaceType.MemorySpaceMemoryMapped:
                    try
                    {
                        _hif = GetTargetHostInterface(memType);
                    }
                    catch (Exception e)
                    {
                        m.wterror(e.Message);
                        throw e;
                    }
                    try
                    {
                        if (cardNumber != -1)
                        {
                            deviceRelativeLocation = 0;
                            bdfList = SytemINIoperations.GetBusDeviceFunctionList(template.access_device_id, template.access_vendor_id);
                            if (template.device_relative_location == string.Empty)
                            {
                                deviceRelativeLocation = 0;
                            }
                            else
                            {
                                deviceRelativeLocation = Int32.Parse(template.device_relative_location);
                            }
                            if (template.total_devices_on_card == string.Empty)
                            {
                                totalDevicesOnCard = 1;
                            }
                            else
                            {
                                totalDevicesOnCard = Int32.Parse(template.total_devices_on_card);
                            }
                            bdfOrderd = SytemINIoperations.GetOrderedDevicesToNumberOfCards(bdfList, totalDevicesOnCard);
                            busTemp = bdfOrderd[cardNumber][deviceRelativeLocation].Bus;
                            devicesTemp = bdfOrderd[cardNumber][deviceRelativeLocation].Device;
                            functionTemp = bdfOrderd[cardNumber][deviceRelativeLocation].Function;
                            if(string.IsNullOrEmpty(busTemp) || string.IsNullOrEmpty(devicesTemp) || string.IsNullOrEmpty(functionTemp))
                            {
                                throw new Exception(string.Format("Cannot find bus, device and function for:{0} device: card number {1}", template.access_device_id , cardNumber));
                            }
                            _bus = byte.Parse(busTemp, System.Globalization.NumberStyles.HexNumber);
                            _device = byte.Parse(devicesTemp, System.Globalization.NumberStyles.HexNumber);
                            _function = byte.Parse(functionTemp, System.Globalization.NumberStyles.HexNumber);
                        }
                        else
                        {
                            throw new Exception(string.Format("Cannot find bus, device and function for:{0} device: card number {1}", template.access_device_id, cardNumber));
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                    break;
            }
        }
        
        #endregion handlers

        #region ReadPssDeviceFields

        public string ReadBXTRVPPssDeviceFields(Template1 template)
        {
            I2CInterface i2CInterface = null;
            Intel.SSR.Hardware.Pss.AccessType accessTyoe;
            List<int> index;
            int devicePort;
            Pss pss;
            PssField pssField;
            try
            {
                // access_type is parsed as an AccessType name without ignoreCase, so the stored
                // string must match a member name exactly.
                accessTyoe = (Intel.SSR.Hardware.Pss.AccessType)Enum.Parse(typeof(Intel.SSR.Hardware.Pss.AccessType), template.access_type);
                if (accessTyoe == Intel.SSR.Hardware.Pss.AccessType.PSS_ACCESS_TYPE_FTDI || accessTyoe == Intel.SSR.Hardware.Pss.AccessType.PSS_ACCESS_TYPE_TI)
                {
                    devicePort = Int32.Parse(template.device_index);
                    // FTDI and TI access search devices by a fixed Description value; device_index
                    // selects among the matches, and the matched device index divided by 2 is
                    // passed on, so device indexes 2 and 3 both open interface 1.
                    index = Intel.SSR.Services.I2C.FtdiDevice.FindDevicesByPropertyValue("Description", "Thumbking", true);
                    if (index.Count <= devicePort)
                        throw new Exception("No such port in the FTDI device");
                    i2CInterface = Intel.SSR.Services.I2C.I2CInterfaceFactory.OpenInterfaceFtdi(index[devicePort] / 2);
                }
                else if (accessTyoe == Intel.SSR.Hardware.Pss.AccessType.PSS_ACCESS_TYPE_IPC)
                {
                    devicePort = Int32.Parse(template.device_index);
                    i2CInterface = I2CInterfaceFactory.OpenIPCInteface(devicePort);
                }

                // Any other access type leaves i2CInterface null when Pss is built;
                // pss_field_number must name a PssFieldTypes member exactly.
                pss = new Pss(i2CInterface, accessTyoe, byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber));
                pssField = pss.ReadPssField((PssFieldTypes)Enum.Parse(typeof(PssFieldTypes), template.pss_field_number));
                i2CInterface.Close();
                // Empty or whitespace fields give ConstData.NR; otherwise spaces and NUL padding
                // are trimmed.
                if (string.IsNullOrEmpty(pssField.FieldValue.Trim()))
                {
                    return ConstData.NR;
                }
                return pssField.FieldValue.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception e)
            {
                m.wtdebug(string.Format(e.Message));
                return ConstData.NR;
            }
            finally
            {
                if (i2CInterface != null)
                {
                    i2CInterface.Close();
                }
            }
        }

        /// <summary>
        /// A function that reads the Pss device data via SOC CPU Smbus
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string ReadPssDeviceFieldSocCpuI2c(Template1 template)
        {
            I2CInterface i2CInterface = null;
            Intel.SSR.Hardware.Pss.AccessType accessTyoe;
            Pss pss;
            PssField pssField;

            ulong systemAddress;
            try
            {
                accessTyoe = (Intel.SSR.Hardware.Pss.AccessType)Enum.Parse(typeof(Intel.SSR.Hardware.Pss.AccessType), template.access_type);

                // The serial-bus controller address comes from template.device parsed as hex and
                // template.function parsed as decimal; the CPU I2C interface runs on the probing
                // host interface at the speed named by template.speed.
                systemAddress = SytemINIoperations.GetSerialBusControlerAddress(
                    byte.Parse(Converter.Remove0x(template.device), System.Globalization.NumberStyles.HexNumber),
                    byte.Parse(Converter.Remove0x(template.function)));
                i2CInterface = I2CInterfaceFactory.OpenCPUI2CInterface(systemAddress, (SerialBusCtlSpeed)Enum.Parse(typeof(SerialBusCtlSpeed), template.speed), GetTargetHostInterface());
                pss = new Pss(i2CInterface, accessTyoe, byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber));
                pssField = pss.ReadPssField((PssFieldTypes)Enum.Parse(typeof(PssFieldTypes), template.pss_field_number));
                i2CInterface.Close();
                if (string.IsNullOrEmpty(pssField.FieldValue.Trim()))
                {
                    return ConstData.NR;
                }

                return pssField.FieldValue.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception e)
            {
                m.wtdebug(string.Format(e.Message));
                return ConstData.NR;
            }
            finally
            {
                if (i2CInterface != null)
                {
                    i2CInterface.Close();
                }
            }
        }

        public string ReadPssDeviceFieldSocIpcI2c(Template1 template)
        {
            I2CInterface i2CInterface = null;
            Intel.SSR.Hardware.Pss.AccessType accessTyoe;
            Pss pss;
            PssField pssField;

            ulong systemAddress;
            try
            {
                accessTyoe = (Intel.SSR.Hardware.Pss.AccessType)Enum.Parse(typeof(Intel.SSR.Hardware.Pss.AccessType), template.access_type);

                systemAddress = SytemINIoperations.GetSerialBusControlerAddress(
                    byte.Parse(Converter.Remove0x(template.device), System.Globalization.NumberStyles.HexNumber),
                    byte.Parse(Converter.Remove0x(template.function)));
                // The IPC interface chosen by device_index carries the read; the field is then
                // decoded and trimmed like the CPU I2C variant.
                i2CInterface = I2CInterfaceFactory.OpenIPCInteface(Int32.Parse(template.device_index));
                pss = new Pss(i2CInterface, accessTyoe, byte.Parse(Converter.Remove0x(template.spare1), System.Globalization.NumberStyles.HexNumber));
                pssField = pss.ReadPssField((PssFieldTypes)Enum.Parse(typeof(PssFieldTypes), template.pss_field_number));
                i2CInterface.Close();
                if (string.IsNullOrEmpty(pssField.FieldValue.Trim()))
                {
                    return ConstData.NR;
                }

                return pssField.FieldValue.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch (Exception e)
            {
                m.wtdebug(string.Format(e.Message));
                return ConstData.NR;
            }
            finally
            {
                if (i2CInterface != null)
                {
                    i2CInterface.Close();
                }
            }
        }
        #endregion
        
        #region USB

        /// <summary>
        /// Read all devices in the USB controller and concatenate their results
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string ReadUSBControllerData(Template1 template)
        {
            IHostInterface _hif;
            IUSBControllerInterface controller;
            USBControllerData data;
            string retData = string.Empty;

            try
            {
                _hif = GetTargetHostInterface();

                controller = Intel.SSR.Services.USBController.Factory<IUSBControllerInterface>.Create<USBController>(_hif);
                data = controller.GetData();

                if(null != data)
                {
                    // Result format is "USB2 total;USB2 enabled;USB3 total;USB3 enabled", for
                    // example "8;6;4;2"; a null data object leaves the empty string, which
                    // ReadTemplate1 turns into "NA".
                    retData = data.USB2PortsTotalNumber + ";" + data.USB2EnabledPortsNumber + ";" + data.USB3PortsTotalNumber + ";" + data.USB3EnabledPortsNumber;
                }

                return retData;
            }
            // Suppress exception when USB is not on site
            catch
            {
                return ConstData.NR;
            }

        }

        #endregion USB

        #region MRC
        public string ReadBltData(Template1 template)
        {
            TRI2CDeviceInterface biosReaderInterface = null;
            byte[] _writeCommand = { 0x03, 0x00 };
            string tiDeviceSN;
            try
            {
                _writeCommand[0] = 3;
                tiDeviceSN = template.spare3;
                // spare3 selects the adapter by serial number; spare4 is the I2C address that
                // receives the two-byte commands {3,0}, {1,2} and later {1,6}, and spare1 the
                // address that receives the field offset and returns its bytes.
                biosReaderInterface = new TRI2CDeviceInterface(tiDeviceSN);

                biosReaderInterface.Open();

                // Configure port A direction
                biosReaderInterface.Write((byte)Converter.HexStringToUint(template.spare4), _writeCommand);

                // Set port A data
                _writeCommand[0] = 1;
                _writeCommand[1] = 2;
                biosReaderInterface.Write((byte)Converter.HexStringToUint(template.spare4), _writeCommand);
                // 10 ms pauses follow the mode switch and the offset write before data is read.
                Thread.Sleep(10);

                BltFieldLocation requestedFieldLocation;
                byte[] _writeDataReg = new byte[1];
                byte[] buffer;
                // Write offset to data register
                requestedFieldLocation = BltFieldLocation.GetFieldLocation((BltFieldTypes)Enum.Parse(typeof(BltFieldTypes), template.blt_field));
                _writeDataReg[0] = requestedFieldLocation.Offset;
                biosReaderInterface.Write((byte)Converter.HexStringToUint(template.spare1), _writeDataReg);

                //Read the data from BLT memory
                buffer = null;
                Thread.Sleep(10);
                // The number of bytes read is the Size that BltFieldLocation gives for the field.
                buffer = biosReaderInterface.ReadBuffer((byte)Converter.HexStringToUint(template.spare1), requestedFieldLocation.Size);

                //Change back to Dummy mode (port A controlled by ledremote
                _writeCommand[0] = 1;
                _writeCommand[1] = 6;
                biosReaderInterface.Write((byte)Converter.HexStringToUint(template.spare4), _writeCommand);

                // Creating a field and extracting its value
                BltField requestedField = new BltField(template.blt_field, buffer);

                // blt_field must name a BltFieldTypes member exactly; BltField decodes the buffer
                // into FieldValue, and an empty value gives ConstData.NR.
                if (string.IsNullOrEmpty(requestedField.FieldValue.Trim()))
                {
                    return ConstData.NR;
                }

                return requestedField.FieldValue.Trim().Trim(new char[] { '\0' }).Trim();
            }
            catch
            {
                return ConstData.NR;
            }
            finally
            {
                // The adapter is closed on every path once it was created.
                if (null != biosReaderInterface)
                {
                    biosReaderInterface.Close();
                }
            }
        }

        public string ReadBltDataGeneric(Template1 template)
        {
            TRI2CDeviceInterface biosReaderInterface = null;
            byte[] _writeCommand = { 0x03, 0x00 };
            string tiDeviceSN;
            try
            {
                _writeCommand[0] = 3;
                tiDeviceSN = template.spare3;
                biosReaderInterface = new TRI2CDeviceInterface(tiDeviceSN);

                biosReaderInterface.Open();

                // Configure port A direction
                biosReaderInterface.Write((byte)Converter.HexStringToUint(template.spare4), _writeCommand);

                // Set port A data
                _writeCommand[0] = 1;
                _writeCommand[1] = 2;
                biosReaderInterface.Write((byte)Converter.HexStringToUint(template.spare4), _writeCommand);
                Thread.Sleep(10);

                // comments lists the fields, ',' or ';' separated; each name is uppercased before
                // the enum lookup, so "x,y" looks up X and Y, and an unknown name throws and
                // returns ConstData.NR.
                String[] requestedFields = template.comments.Split(new char[] { ',', ';' });
                BltFieldLocation requestedFieldLocation;
                byte[] _writeDataReg = new byte[1];
                byte[] buffer;
                String retVal = string.Empty;

                if(null != requestedFields && requestedFields.Length > 0)
                {
                    buffer = null;
                    foreach(var currField in requestedFields)
                    {
                        // Write offset to data register
                        requestedFieldLocation = BltFieldLocation.GetFieldLocation((BltFieldTypes)Enum.Parse(typeof(BltFieldTypes), currField.ToUpper()));
                        _writeDataReg[0] = requestedFieldLocation.Offset;
                        biosReaderInterface.Write((byte)Converter.HexStringToUint(template.spare1), _writeDataReg);
                        Thread.Sleep(10);
                        //Read the data from BLT memory
                        buffer = biosReaderInterface.ReadBuffer((byte)Converter.HexStringToUint(template.spare1), requestedFieldLocation.Size);
                        BltField requestedField = new BltField(currField.ToUpper(), buffer);
                        // Creating a field and extracting its value
                        if (string.IsNullOrEmpty(requestedField.FieldValue.Trim()))
                        {
                            // An empty field contributes ConstData.NR, keeping one entry per
                            // requested field in the joined result.
                            retVal += ConstData.NR + @";";
                            continue;
                        }

                        retVal += requestedField.FieldValue.Trim().Trim(new char[] { '\0' }).Trim() + @";";
                    }

                    // Entries are joined with ';' and the trailing separator removed, so two
                    // fields give "v1;v2".
                    retVal = retVal.TrimEnd(new char[] { ';' });
                }
                //Change back to Dummy mode (port A controlled by ledremote
                _writeCommand[0] = 1;
                _writeCommand[1] = 6;
                biosReaderInterface.Write((byte)Converter.HexStringToUint(template.spare4), _writeCommand);

                if (string.IsNullOrEmpty(retVal))
                {
                    return ConstData.NR;
                }

                return retVal;
            }
            catch
            {
                return ConstData.NR;
            }
            finally
            {
                if (null != biosReaderInterface)
                {
                    biosReaderInterface.Close();
                }
            }
        }
        #endregion MRC
        // This field will hold only the last value of intec parent, thus when we will read intec child we will have latest value to store
        // in MDB file.
    }
}
