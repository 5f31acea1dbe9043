// Stand-in for the templates library: the MDB record that a caller reads (Template1) and the
// device records of ModulsDB.xml (Type1..Type4) with their lookup.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using tutilities;

namespace Intel.SSR.Common.Templates
{
    /// <summary>One record of the MDB database; every field is text, empty until set.</summary>
    public class Template1
    {
        public string access_type = string.Empty;
        public string comments = string.Empty;
        public string devid = string.Empty;
        public string offset = string.Empty;
        public string sub_offset = string.Empty;
        public string size = string.Empty;
        public string mask = string.Empty;
        public string shift = string.Empty;
        public string bar = string.Empty;
        public string memSpace = string.Empty;
        public string access_device_id = string.Empty;
        public string access_vendor_id = string.Empty;
        public string device_relative_location = string.Empty;
        public string total_devices_on_card = string.Empty;
        public string bus = string.Empty;
        public string device = string.Empty;
        public string function = string.Empty;
        public string spare1 = string.Empty;
        public string spare2 = string.Empty;
        public string spare3 = string.Empty;
        public string spare4 = string.Empty;
        public string cpu_number = string.Empty;
        public string channel_number = string.Empty;
        public string fru_field_number = string.Empty;
        public string extrabytes = string.Empty;
        public string writeBuffer = string.Empty;
        public string writeBuffers = string.Empty;
        public string indexStart = string.Empty;
        public string readDataType = string.Empty;
        public string python_version = string.Empty;
        public string python_arguments = string.Empty;
        public string file_path = string.Empty;
        public string device_index = string.Empty;
        public string pss_field_number = string.Empty;
        public string speed = string.Empty;
        public string blt_field = string.Empty;
        public string arguments = string.Empty;
    }

    /// <summary>An EEPROM behind a control and a data register.</summary>
    public class Type1
    {
        public string access_device_id = string.Empty;
        public string bar = string.Empty;
        public string Contol_reg = string.Empty;
        public string Data_reg = string.Empty;
    }

    /// <summary>An EEPROM behind one control register (PCI Express side).</summary>
    public class Type2
    {
        public string access_device_id = string.Empty;
        public string bar = string.Empty;
        public string Contol_reg = string.Empty;
    }

    /// <summary>An EEPROM behind one control register (local side).</summary>
    public class Type3
    {
        public string access_device_id = string.Empty;
        public string bar = string.Empty;
        public string Contol_reg = string.Empty;
    }

    /// <summary>An EEPROM behind a sequenced I2C controller's registers.</summary>
    public class Type4
    {
        public string access_device_id = string.Empty;
        public string bar = string.Empty;
        public string Command = string.Empty;
        public string Data_Write = string.Empty;
        public string Status = string.Empty;
        public string Data_Read = string.Empty;
        public string Ready = string.Empty;
        public string data_row = string.Empty;
        public string eeprom_burn = string.Empty;
        public string start_address = string.Empty;
        public string I2C_base_address = string.Empty;
    }

    /// <summary>
    /// Looks a device record up in ModulsDB.xml: an element named after the type (Type1..Type4)
    /// whose devid attribute is the devid, its other attributes named as the record's fields.
    /// </summary>
    public static class ModulesDBMaster
    {
        public static Type1 GetType1(string devid, string xmlPath) { return Get<Type1>(devid, xmlPath); }
        public static Type2 GetType2(string devid, string xmlPath) { return Get<Type2>(devid, xmlPath); }
        public static Type3 GetType3(string devid, string xmlPath) { return Get<Type3>(devid, xmlPath); }
        public static Type4 GetType4(string devid, string xmlPath) { return Get<Type4>(devid, xmlPath); }

        private static T Get<T>(string devid, string xmlPath) where T : new()
        {
            XElement record = XDocument.Load(xmlPath).Root.Elements(typeof(T).Name).FirstOrDefault(
                e => e.Attribute("devid") != null
                     && string.Equals(Converter.Remove0x(e.Attribute("devid").Value), Converter.Remove0x(devid), StringComparison.OrdinalIgnoreCase));
            if (record == null)
            {
                return default(T);
            }
            T type = new T();
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                XAttribute value = record.Attribute(field.Name);
                if (value != null)
                {
                    field.SetValue(type, value.Value);
                }
            }
            return type;
        }
    }
}
