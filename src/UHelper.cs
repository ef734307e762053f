using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace AirScreenPCClient
{
    /// <summary>
    /// ClientConfig.xml, the device-name packet and address matching. The file holds one element
    /// per setting, named as the AirScreenGlobalParameters field without "xml".
    /// </summary>
    static class UHelper
    {
        private static string configPath = "./ClientConfig.xml";

        /// <summary>
        /// A missing file or element keeps the field's default.
        /// </summary>
        public static void LoadConfigureXML(string path)
        {
            configPath = path;
            if (!File.Exists(path))
            {
                return;
            }
            XElement root = XDocument.Load(path).Root;
            foreach (FieldInfo field in GetSettingFields())
            {
                XElement element = root.Element(field.Name.Substring(3));
                if (element == null)
                {
                    continue;
                }
                if (field.FieldType.IsEnum)
                {
                    field.SetValue(null, Enum.Parse(field.FieldType, element.Value));
                }
                else
                {
                    field.SetValue(null, Convert.ChangeType(element.Value, field.FieldType));
                }
            }
        }

        public static void WriteSettingsToXML()
        {
            XDocument doc = LoadOrCreate();
            foreach (FieldInfo field in GetSettingFields())
            {
                doc.Root.SetElementValue(field.Name.Substring(3), field.GetValue(null) ?? "");
            }
            doc.Save(configPath);
        }

        /// <summary>
        /// A null value leaves the stored one as it is.
        /// </summary>
        public static void WriteKeyValueToXML(string key, string value)
        {
            if (value == null)
            {
                return;
            }
            XDocument doc = LoadOrCreate();
            doc.Root.SetElementValue(key, value);
            doc.Save(configPath);
        }

        private static XDocument LoadOrCreate()
        {
            return File.Exists(configPath) ? XDocument.Load(configPath) : new XDocument(new XElement("ClientConfig"));
        }

        private static FieldInfo[] GetSettingFields()
        {
            return Array.FindAll(typeof(AirScreenGlobalParameters).GetFields(BindingFlags.Public | BindingFlags.Static),
                field => field.Name.StartsWith("xml"));
        }

        /// <summary>
        /// Framed like every other packet: tag, total length, then the UTF-8 name. The tag is the
        /// one of the device-name broadcast.
        /// </summary>
        public static void SendClientNameToServer(string name)
        {
            byte[] nameArray = Encoding.UTF8.GetBytes(name);
            byte[] buffer = new byte[8 + nameArray.Length];
            Array.Copy(BitConverter.GetBytes(1347485726), 0, buffer, 0, 4);
            Array.Copy(BitConverter.GetBytes(buffer.Length), 0, buffer, 4, 4);
            Array.Copy(nameArray, 0, buffer, 8, nameArray.Length);
            AirScreenGlobalParameters.airScreenServerAction.SendDataToServer(buffer);
        }

        /// <summary>
        /// Returns the first IPv4 address in the text, e.g. "tv 192.168.1.20" gives "192.168.1.20",
        /// or null when it holds none.
        /// </summary>
        public static string MatchIPAddress(string text)
        {
            Match match = Regex.Match(text ?? "", @"\b((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\b");
            return match.Success ? match.Value : null;
        }
    }
}
