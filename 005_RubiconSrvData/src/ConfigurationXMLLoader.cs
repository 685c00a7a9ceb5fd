/*
 * Converts a device configuration between an XML tree and a T38Visitors collection. Load walks the
 * XML recursively and passes each recognized object element to the visitors. Save and SaveToJson
 * build one XML tree from the visitors' Content and write it as XML or reshape it into JSON.
 * Objects are matched by element name, so only the five types FromXml knows are read back; any
 * other type is written but skipped on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Xml.Linq;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Файл конфигурации XML: корень Configuration (Name, Version, ComplexID, ND), в нем по элементу на объект
    /// (имя элемента - тип объекта, Data - данные объекта в hex; Area: Version, AreaID, Name; AccessLevel: Version, Name; AID: Version).
    /// Load читает файл в T38Visitors; Save и SaveToJson пишут конфигурацию загрузчика, а без нее - последнюю прочитанную
    /// из прибора в этом потоке (RubiconLink.SDKReloadFullConfig)
    /// </summary>
    public class ConfigurationXMLLoader
    {
        /// <summary>
        /// Each thread has its own last-read configuration, so a read done on another thread is not
        /// seen here.
        /// </summary>
        [ThreadStatic]
        internal static T38Visitors LastRead;

        private readonly T38Visitors m_Visitors;

        public ConfigurationXMLLoader()
        {
        }

        public ConfigurationXMLLoader(T38Visitors visitors)
        {
            m_Visitors = visitors;
        }

        public void Load(Stream stream)
        {
            // Seekable streams are rewound so that a stream already used can be loaded from the
            // start.
            if (stream.CanSeek)
                stream.Position = 0;
            Visit(XElement.Load(stream));
        }

        private void Visit(XElement element)
        {
            // Only elements met while Level is 1 become objects. Level is raised around the
            // children and restored afterwards, so the qualifying depth depends on the starting
            // Level. Load needs the constructor that takes visitors, because m_Visitors is used
            // here without a null check.
            Object obj = m_Visitors.Level == 1 ? FromXml(element) : null;
            if (obj != null)
                m_Visitors.Visit(obj);
            m_Visitors.Level++;
            foreach (XElement child in element.Elements())
                Visit(child);
            m_Visitors.Level--;
        }

        private static Object FromXml(XElement e)
        {
            // A missing Data attribute gives an empty array and a missing Version gives 0; Data
            // must be valid hex of even length, or FromHexString throws FormatException.
            byte[] data = Convert.FromHexString((string)e.Attribute("Data") ?? "");
            int version = (int?)e.Attribute("Version") ?? 0;
            switch (e.Name.LocalName)
            {
                // Area needs an AreaID attribute, because the explicit int conversion of a missing
                // attribute throws.
                case "Area": return new Area((ushort)version, (ushort)(int)e.Attribute("AreaID")) { Data = data, NameEditable = (string)e.Attribute("Name") ?? "" };
                case "AccessLevel": return new AccessLevel(data) { Version = (ushort)version, Name = (string)e.Attribute("Name") };
                case "UserDB": return new UserDB(data);
                case "UserDBV4": return new UserDBV4(data);
                case "AID": return new AID(version, data);
            }
            // Unknown element names give null, and Visit skips them.
            return null;
        }

        private XElement ToXml(string xmlns)
        {
            // The visitors given to the constructor take precedence over the thread's last read
            // configuration.
            T38Visitors cfg = m_Visitors ?? LastRead;
            if (cfg == null)
                throw new InvalidOperationException("Конфигурация не прочитана из прибора");
            XNamespace ns = xmlns;
            XElement root = new XElement(ns + "Configuration", new XAttribute("Name", cfg.Name ?? ""), new XAttribute("Version", cfg.Version),
                new XAttribute("ComplexID", cfg.ComplexID), new XAttribute("ND", cfg.ND));
            foreach (Object obj in cfg.Content)
            {
                // The element name is the object's runtime type name, which is what FromXml
                // matches on load.
                XElement e = new XElement(ns + obj.GetType().Name);
                if (obj is Area)
                    e.Add(new XAttribute("Version", (obj as Area).Version), new XAttribute("AreaID", (obj as Area).AreaID), new XAttribute("Name", (obj as Area).NameEditable));
                if (obj is AccessLevel)
                    e.Add(new XAttribute("Version", (obj as AccessLevel).Version), new XAttribute("Name", (obj as AccessLevel).Name ?? ""));
                if (obj is AID)
                    e.Add(new XAttribute("Version", (obj as AID).Version));
                e.Add(new XAttribute("Data", Convert.ToHexString(obj.Data)));
                root.Add(e);
            }
            return root;
        }

        public void Save(string path, string xmlns)
        {
            new XDocument(ToXml(xmlns)).Save(path);
        }

        /// <summary>
        /// То же содержимое в JSON: атрибуты корня и список Objects (Type и атрибуты элемента)
        /// </summary>
        /// <param name="utf8">кодировка файла UTF-8, иначе CP-1251</param>
        public void SaveToJson(string path, bool utf8)
        {
            XElement root = ToXml("");
            // Every value, numbers included, becomes a JSON string because it is taken from XML
            // attribute text.
            Dictionary<string, object> json = root.Attributes().ToDictionary(a => a.Name.LocalName, a => (object)a.Value);
            json["Objects"] = root.Elements().Select(e => new[] { new KeyValuePair<string, string>("Type", e.Name.LocalName) }
                .Concat(e.Attributes().Select(a => new KeyValuePair<string, string>(a.Name.LocalName, a.Value))).ToDictionary(p => p.Key, p => p.Value)).ToList();
            string text = JsonSerializer.Serialize(json, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            // UTF-8 is written without a byte order mark.
            File.WriteAllText(path, text, utf8 ? new UTF8Encoding(false) : ConfigObject.DeviceEncoding);
        }
    }
}
