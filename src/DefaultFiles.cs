/*
 * Defines compile-time string constants in three sealed classes that hold nothing else: a bare
 * file name, a set of lowercase access-kind identifiers, and a set of element and attribute names.
 * Every member is a const, so the C# compiler copies each value into any assembly that references
 * it. Changing a value here therefore has no effect on already-built callers until they are
 * recompiled as well. None of the classes has instance state, so nothing needs to be created or
 * initialized before a constant is read.
 */
using System;

namespace Intel.SSR.DataBase.Mdb
{
    /// <summary>
    /// Class Contain all defaults used by the tool
    /// </summary>
    public sealed class DefaultPaths
    {
        /// <summary>
        /// The name has no directory part, so if it is opened as a file path it is resolved against
        /// the process's current working directory rather than the folder of the assembly.
        /// </summary>
        public const string pathToXmlDB = "ModulsDB.xml";
    }

    /// <summary>
    /// Name of the module as MUST appear as a member in all Mada DB Access. 
    /// </summary>
    public sealed class AccessType
    {
        /// <summary>
        /// Every value in this class is lowercase, and no two fields share a value. Most values
        /// repeat the field name exactly. Where a field name has capitals, the string is still the
        /// lowercase form; for example, FuseReadPhysical holds fusereadphysical.
        /// </summary>
        public const string const_memory = "const_memory";
        public const string smbusblockmode = "smbusblockmode";
        public const string smbusbytemode = "smbusbytemode";
        public const string read_ddr4_spd_image = "read_ddr4_spd_image";
        public const string init_ddr4 = "init_ddr4";
        public const string memory = "memory";
        public const string type1 = "type1";
        public const string type2 = "type2";
        public const string type3 = "type3";
        public const string type4 = "type4";
        public const string cr = "cr";
        public const string ucrb64 = "ucrb64";
        public const string fx3 = "fx3";
        public const string FuseReadPhysical = "fusereadphysical";
        public const string FuseReadLogical = "fusereadlogical";
        public const string ucrb = "ucrb";
        public const string msr = "msr";
        public const string blockread = "blockread";
        public const string config = "config";
        public const string vcdi2cdevice = "vcdi2cdevice";
        public const string fx3_fpga_i2c_fru_two_bytes_offset = "fx3_fpga_i2c_fru_two_bytes_offset";
        public const string fx3_vcd_i2c_device = "fx3_vcd_i2c_device";
        /// <summary>
        /// These five fields have mixed-case names but lowercase values, so PLX82xxEEpromValue
        /// holds plx82xxeepromvalue, and a case-sensitive comparison against the field name's
        /// spelling would not match.
        /// </summary>
        public const string PLX81xxEEpromVersion = "plx81xxeepromversion";
        public const string PLX82xxEEpromVersion = "plx82xxeepromversion";
        public const string PLX85xxEEpromVersion = "plx85xxeepromversion";
        public const string PLX82xxEEpromValue = "plx82xxeepromvalue";
        public const string ReadPLX85xxEEpromValue = "readplx85xxeepromvalue";
        public const string biosversioncliaccess = "biosversioncliaccess";
        public const string read_bios_version_by_memory_search = "read_bios_version_by_memory_search";
        public const string uncoresmbus = "uncoresmbus";
        public const string fruvcdi2cdevice = "fruvcdi2cdevice";
        public const string frusmbusprimaryaccessonebyteoffset = "frusmbusprimaryaccessonebyteoffset";
        public const string frusmbusprimaryaccesstwobytesoffset = "frusmbusprimaryaccesstwobytesoffset";
        public const string frudiskonkeyi2csmbusprimarytwobyteoffset = "frudiskonkeyi2csmbusprimarytwobyteoffset";
        /// <summary>
        /// This value and read_fru_field_from_diskonkey further down differ only by underscores.
        /// They are still distinct strings, so any string comparison treats them as two separate
        /// entries.
        /// </summary>
        public const string readfrufieldfromdiskonkey = "readfrufieldfromdiskonkey";
        public const string frusmbussecondaryaccessproxymodetwobytesoffset = "frusmbussecondaryaccessproxymodetwobytesoffset";

        /// <summary>
        /// smbus_process and smb_process are two separate values; a lookup keyed on one does not
        /// find the other.
        /// </summary>
        public const string smbus_process = "smbus_process";
        public const string smb_process = "smb_process";
        public const string smbus_bytedataread = "smbus_bytedataread";
        public const string smbus_word_read = "smbus_word_read";
        public const string read_mcu_card_register = "read_mcu_card_register";
        public const string mcu_card_proxy_mode = "mcu_card_proxy_mode";
        public const string bios_version_plt_cfg_xml_sv = "bios_version_plt_cfg_xml_sv";
        /// <summary>
        /// This value joins two others in the class, bios_version_plt_cfg_xml_sv with its
        /// underscores dropped and biosversioncliaccess. It is a literal of its own, not something
        /// built from those constants, so changing either of them leaves this one unchanged.
        /// </summary>
        public const string biosversionpltcfgxmlsv_biosversioncliaccess = "biosversionpltcfgxmlsv_biosversioncliaccess";
        public const string itp_serial_number = "itp_serial_number";
        public const string itp_hardware_type = "itp_hardware_type";
        public const string ltb_hardware_type = "ltb_hardware_type";
        public const string ltb_serial_number = "ltb_serial_number";
        public const string ltb_software_revision = "ltb_software_revision";
        public const string ltb_frimware_revision = "ltb_frimware_revision";
        public const string bellwin_ps_sn = "bellwin_ps_sn";
        public const string devasys_sn = "devasys_sn";
        public const string devasys_getheatsink = "devasys_getheatsink";
        public const string read_eeprom_value_primary_smbus_one_byte_offset = "read_eeprom_value_primary_smbus_one_byte_offset";
        public const string read_eeprom_value_devasys_two_bytes_offset = "read_eeprom_value_devasys_two_bytes_offset";
        public const string write_eeprom_value_primary_smbus_one_byte_offset = "write_eeprom_value_primary_smbus_one_byte_offset";
        public const string write_eeprom_value_devasys_two_bytes_offset = "write_eeprom_value_devasys_two_bytes_offset";
        public const string read_eeprom_value_secondary_smbus_one_byte_offset = "read_eeprom_value_secondary_smbus_one_byte_offset";
        public const string write_eeprom_value_secondary_smbus_one_byte_offset = "write_eeprom_value_secondary_smbus_one_byte_offset";
        public const string ttk_sn = "ttk_sn";
        public const string ksc_revision = "ksc_revision";
        public const string worddataw_blockread = "worddataw_blockread";
        public const string fru_vcd_i2c_ip = "fru_vcd_i2c_ip";
        public const string vcd_i2c_ip = "vcd_i2c_ip";
        public const string python_script = "python_script";
        public const string sys_ctl_fpga = "sys_ctl_fpga";
        public const string bxt_rvp_faba_i2c_dbg_0 = "bxt_rvp_faba_i2c_dbg_0";
        public const string bxt_rvp_fabb_i2c_dbg_0 = "bxt_rvp_fabb_i2c_dbg_0";
        public const string bxt_rvp_i2c_pti = "bxt_rvp_i2c_pti";
        public const string psscpusoci2ctwobyteoffset = "psscpusoci2ctwobyteoffset";
        public const string read_eeprom_value_primary_smbus_one_byte_offset_convert_to_ascii = "read_eeprom_value_primary_smbus_one_byte_offset_convert_to_ascii";
        
        public const string intec_device_mode = "intec_device_mode";
        public const string intec_device_type = "intec_device_type";
        public const string intec_device_isthconnected = "intec_device_isthconnected";
        public const string intec_device_name = "intec_device_name";
        public const string intec_device_version = "intec_device_version";
        public const string intec_serial_number = "intec_serial_number";
        public const string parent_serial_number = "parent_serial_number";
        public const string read_fru_field_from_diskonkey = "read_fru_field_from_diskonkey";
        /// <summary>
        /// Unlike the rest of the class, this value does not repeat its field name:
        /// read_ddr4_spd_image_python holds read_ddr4_spd_bytes_python. A text search for the field
        /// name will not find the value.
        /// </summary>
        public const string read_ddr4_spd_image_python = "read_ddr4_spd_bytes_python";
        public const string psssoci2ctwobyteoffset = "psssoci2ctwobyteoffset";
        public const string read_usb_controller_data = "read_usb_controller_data";
        public const string read_bios_mrc_revision = "read_bios_mrc_revision";
        public const string read_pdu_data = "read_pdu_data";
        public const string read_blt_data = "read_blt_data";
        public const string read_blt_data_generic = "read_blt_data_generic";
        
    }

    /// <summary>
    /// Used in the Mdb Report Xml. All members are names of Tags or Attributes that will appear it the report Xml
    /// </summary>
    public sealed class OutputXmlNames
    {
        /// <summary>
        /// Unlike AccessType, the values here keep mixed case, and XML names are case-sensitive, so
        /// Memory below and AccessType.memory are different strings. Every value is a valid XML
        /// name, with no spaces and no leading digit.
        /// </summary>
        public const string Location = "Location";
        public const string Port_Location = "Port_Location";
        public const string Bus = "Bus";
        public const string Device = "Device";
        public const string Function = "Function";
        /// <summary>
        /// Several fields here hold text that differs from their names: fab gives FAB, sn gives SN,
        /// fwRew gives FW_Rev and cpuSockets gives Num_CPU_Sockets. The value, not the field name,
        /// is what appears in any XML written with it.
        /// </summary>
        public const string fab = "FAB";
        public const string Actual_Pcie_Lines = "Actual_Pcie_Lines";
        public const string Connector_Width_By_Straps = "Connector_Width_By_Straps";
        public const string Link_Width_By_Straps = "Link_Width_By_Straps";
        public const string Link_Speed = "Link_Speed";
        public const string Pcie_Slot_Number = "Pcie_Slot_Number";
        public const string sn = "SN";
        public const string fwRew = "FW_Rev";
        public const string hwRev = "HW_Rev";
        public const string optionalEco = "Optional_ECO";
        public const string cpuSockets = "Num_CPU_Sockets";
        public const string numberChipsets = "Num_Chipsets";
        public const string numberAsics = "Num_ASICs";
        /// <summary>
        /// jumper and voltage are all lowercase, while most neighbouring values use capitalized
        /// words. Any code matching these names must keep each value's exact case.
        /// </summary>
        public const string jumper = "jumper";
        public const string voltage = "voltage";
        public const string crb = "CRB";
        public const string step = "Step";
        public const string sku = "SKU";
        public const string internal_step = "Internal_Step";
        public const string computer_name = "Computer_Name";
        
        public const string voltagesLevels = "Voltages_Levels";
        public const string memory = "Memory";
        public const string NA = "NA";
        public const string NR = "NR";
        public const string system = "System";
        public const string details = "details";
        public const string version = "version";
        /// <summary>
        /// The field is named mrcRevision, but the string it holds is mrc_version, so a reader of
        /// this element must look for mrc_version.
        /// </summary>
        public const string mrcRevision = "mrc_version";
        public const string zephyr_id = "Zephyr_ID";
        public const string pch = "pch";
        public const string mac = "MAC";
        public const string type = "type";
        public const string refdes = "RefDes";
        public const string ITP = "ITP";
        /// <summary>
        /// Date holds the all-uppercase DATE.
        /// </summary>
        public const string Date = "DATE";
        public const string lan_port = "Lan_Port";

        /// <summary>
        /// This last group uses all-lowercase values joined by underscores, unlike the capitalized
        /// names earlier in the class. Matching against them must therefore also be exact in case.
        /// </summary>
        public const string storage_controller = "storage_controller";
        public const string internal_graphics_controller = "internal_graphics_controller";
        public const string external_graphics_controller = "external_graphics_controller";
        public const string mcdram_fw = "mcdram_fw";
        public const string ifwi = "ifwi";

    }
}
