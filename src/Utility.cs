/*
 * Reads and writes objects of any XmlSerializer-compatible type as UTF-8 XML files without a
 * byte-order mark, turning every failure into a fallback instead of an exception. Both loaders
 * read through settings that prohibit DTDs and resolve nothing external, so a file containing a
 * DOCTYPE fails to load.
 */
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

class Utility
{
    static XmlReaderSettings SafeSettings()
    {
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        return settings;
    }

    public static TYPE LoadXML<TYPE>( string file, TYPE init )
    {
        // On any failure, including a missing file or malformed XML, the caller's init is returned
        // unchanged.
        TYPE value = init;
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TYPE));
            using (StreamReader sr = new StreamReader(file, new UTF8Encoding(false)))
            {
                value = (TYPE)serializer.Deserialize(XmlReader.Create(sr, SafeSettings()));
            }
        }
        catch
        {
        }
        return value;
    }
    public static bool LoadXML<TYPE>( string file, ref TYPE value )
    {
        bool res = false;
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TYPE));
            using (StreamReader sr = new StreamReader(file, new UTF8Encoding(false)))
            {
                // value is assigned only after Deserialize succeeds, so on failure it keeps its
                // old contents and the method returns false.
                value = (TYPE)serializer.Deserialize(XmlReader.Create(sr, SafeSettings()));
            }
            res = true;
        }
        catch
        {
        }
        return res;
    }
    public static bool SaveXML<TYPE>( string file, TYPE value )
    {        
        bool res = false;
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TYPE));
            // Passing false for append overwrites any existing file.
            using (StreamWriter sw = new StreamWriter(file, false, new UTF8Encoding(false)))
            {
                serializer.Serialize(sw, value);
            }
            res = true;
        }
        catch
        {
        }
        return res;
    }
}
