/*
 * Reads the data file from this assembly's folder and deserializes it into a BundleInfo.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace BootstrapperApplication.Utilities
{
    public class BundleInfoLoader
    {
        public static BundleInfo Load()
        {
            var fileName = "BootstrapperApplicationData.xml";
            var path =
                Path.Combine(
                    Path.GetDirectoryName(typeof (BootstrapperApplication).Assembly.Location),
                    fileName);
            var xmlSerializer = new XmlSerializer(typeof(BundleInfo));
            // FileMode.Open throws if the file is absent, and malformed XML makes Deserialize
            // throw. Load catches neither, so both reach the caller.
            using (var stream = new FileStream(path, FileMode.Open))
            {
                var xmlReader = XmlReader.Create(stream);
                return (BundleInfo) xmlSerializer.Deserialize(xmlReader);
            }
        }
    }
}
