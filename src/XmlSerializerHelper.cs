/*
 * Writes any object to a file as XML using a serializer built for its runtime type, and reads such
 * a file back as a given type.
 */
using System.IO;
using System.Xml.Serialization;

namespace ZalmeFen.Controls.SystemCalib
{
    public static class XmlSerializerHelper
    {
        public static void SerializeToXml(string path, object obj)
        {
            var xmlFormatter = new XmlSerializer(obj.GetType());
            var text = string.Empty;
            // The whole XML text is built in memory before the file is opened, so an exception
            // during serialization leaves the target file untouched.
            using (var sw = new StringWriter())
            {
                xmlFormatter.Serialize(sw, obj);
                text = sw.ToString();
            }
            using (var sw = new StreamWriter(path))
            {
                sw.Write(text);
            }
        }

        public static T DeserializeFromXml<T>(string path)
        {
            var xmlFormatter = new XmlSerializer(typeof(T));
            using (var sr = new StreamReader(path))
            {
                return (T)xmlFormatter.Deserialize(sr);
            }
        }
    }
}
