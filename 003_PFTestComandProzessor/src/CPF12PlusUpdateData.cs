/*
 * Holds an update package (a version number, an identifying Guid, a creator, a creation date and
 * an ordered list of command strings) and converts it to and from XML, as a file or a string, and
 * BinaryFormatter bytes, as a file or an array. XML goes through the public properties and binary
 * through the private fields, so each Load must match the format of the Save that produced the
 * data. Binary loads pass type names through a nested binder that rejects any name outside a short
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace PFTestComandProzessor
{
  /// <summary>
  /// Serializable lets BinaryFormatter write the private m_ fields by name, so renaming or retyping
  /// them can stop previously saved binary data from loading. XmlSerializer in turn needs the
  /// public parameterless constructor and the public get/set properties below.
  /// </summary>
  [Serializable]
    public class CPF12PlusUpdateData
    {
        int m_Version;
        Guid m_DataGuid;
        /// <summary>
        /// Initialised so that a new instance serializes an empty command list. The Commands setter
        /// can still replace it, including with null.
        /// </summary>
        List<string> m_commands = new List<string>();
        string m_Creator = "";
        DateTime m_CreationDate;

        public CPF12PlusUpdateData()
        { }

        public int Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        public Guid DataGuid
        {
            get { return m_DataGuid; }
            set { m_DataGuid = value; }
        }

        public List<string> Commands
        {
            get { return m_commands; }
            set { m_commands = value; }
        }

        public string Creator
        {
            get { return m_Creator; }
            set { m_Creator = value; }
        }

        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            set { m_CreationDate = value; }
        }

        public static void SaveXml(CPF12PlusUpdateData data, string Path)
        {
            // An existing file is overwritten rather than appended to, and Encoding.UTF8 writes a
            // byte order mark before the XML.
            using (StreamWriter writer = new StreamWriter(Path, false, System.Text.Encoding.UTF8))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CPF12PlusUpdateData));
                serializer.Serialize(writer, data);
                writer.Flush();
                writer.Close();
            }
        }

        public static string SaveXml(CPF12PlusUpdateData data)
        {
            // StringWriter reports UTF-16, so the XML declaration in the returned string names
            // utf-16.
            StringWriter writer = new StringWriter();
            XmlSerializer serializer = new XmlSerializer(typeof(CPF12PlusUpdateData));
            serializer.Serialize(writer, data);
            writer.Flush();
            return writer.ToString();
        }


        public static void SaveBin(CPF12PlusUpdateData data, string Path)
        {
            // FileMode.Create truncates an existing file before the new bytes are written.
            using (FileStream ostream = new FileStream(Path, FileMode.Create, FileAccess.Write))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ostream, data);

                ostream.Flush();
                ostream.Close();
            }
        }

        public static byte[] SaveBin(CPF12PlusUpdateData data)
        {
            MemoryStream ostream = new MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(ostream, data);

            ostream.Flush();
            // ToArray copies only the bytes written, not the stream's unused buffer capacity.
            return ostream.ToArray();
        }


        public static CPF12PlusUpdateData LoadBin(string path)
        {
            using (FileStream istream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // With this binder the formatter produces only the types listed in
                // UpdateDataBinder; any other type name in the stream aborts the load.
                formatter.Binder = new UpdateDataBinder();
                // The as-cast yields null when the root object is an accepted type other than this
                // class. Malformed data or a rejected type name throws instead.
                return formatter.Deserialize(istream) as CPF12PlusUpdateData;
            }                
        }

        public static CPF12PlusUpdateData LoadBin(byte[] binData)
        {
            using (MemoryStream istream = new MemoryStream(binData))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Binder = new UpdateDataBinder();
                return formatter.Deserialize(istream) as CPF12PlusUpdateData;
            }
        }


        public static CPF12PlusUpdateData LoadXML(string path)
        {
            using (StreamReader reader = new StreamReader(path, System.Text.Encoding.UTF8))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CPF12PlusUpdateData));
                return serializer.Deserialize(reader) as CPF12PlusUpdateData;
            }
        }

        public static CPF12PlusUpdateData LoadXmlFromString(string DataAsString)
        {
            using (StringReader reader = new StringReader(DataAsString))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CPF12PlusUpdateData));
                return serializer.Deserialize(reader) as CPF12PlusUpdateData;
            }
        }

        private sealed class UpdateDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the full type name is compared and assemblyName is ignored, so data written
                // by a different assembly still binds as long as the namespace and class names
                // match.
                if (typeName == typeof(CPF12PlusUpdateData).FullName)
                    return typeof(CPF12PlusUpdateData);
                if (typeName == typeof(List<string>).FullName)
                    return typeof(List<string>);
                if (typeName == typeof(Guid).FullName)
                    return typeof(Guid);
                // Any other name, such as the type of a new field not listed above, ends the load
                // with this exception.
                throw new SerializationException("Unerwarteter Typ: " + typeName);
            }
        }

    }
}
