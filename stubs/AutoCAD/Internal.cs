// Stand-in for AutoCAD: reads, writes and copies the customization model in its plain XML form.
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Autodesk.AutoCAD.Internal
{
    static class XmlForm
    {
        public static string Write(object value)
        {
            var text = new StringWriter();
            var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
            var noNamespaces = new XmlSerializerNamespaces();
            noNamespaces.Add("", "");
            using (XmlWriter writer = XmlWriter.Create(text, settings))
                new XmlSerializer(value.GetType()).Serialize(writer, value, noNamespaces);
            return text.ToString();
        }

        public static T Read<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        public static T Copy<T>(T value)
        {
            return (T)new XmlSerializer(value.GetType()).Deserialize(new StringReader(Write(value)));
        }

        /// <summary>
        /// The id of a clone: the original id with the first "_n" suffix that is not taken yet.
        /// </summary>
        public static string NewId(string id, Func<string, bool> isTaken)
        {
            int n = 1;
            while (isTaken(id + "_" + n))
                n++;
            return id + "_" + n;
        }
    }
}
