using System.IO;
using System.Xml.Linq;

namespace SmartPlugin
{
    /// <summary>
    /// The plugin's XML settings file: one element per section, each holding one element per key.
    /// A file that does not exist yet reads as empty and is created by the first SetValue.
    /// </summary>
    internal class XmlSettings
    {
        private readonly string path;
        private readonly XDocument document;

        public XmlSettings(string path)
        {
            this.path = path;
            document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("Settings"));
        }

        public bool HasValue(string key, string section)
        {
            return Find(key, section) != null;
        }

        public string GetValue(string key, string section)
        {
            XElement element = Find(key, section);
            return element == null ? null : element.Value;
        }

        public void SetValue(string key, string value, string section)
        {
            XElement sectionElement = document.Root.Element(section);
            if (sectionElement == null) document.Root.Add(sectionElement = new XElement(section));
            sectionElement.SetElementValue(key, value);
            document.Save(path);
        }

        private XElement Find(string key, string section)
        {
            XElement sectionElement = document.Root.Element(section);
            return sectionElement == null ? null : sectionElement.Element(key);
        }
    }
}
