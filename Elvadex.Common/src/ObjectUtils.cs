/*
 * Converts objects to and from bytes, files and hashes through four serializers: BinaryFormatter,
 * DataContractSerializer, XmlSerializer and Json.NET. Every DataContract path here goes through a
 * new CustomResolver. For types under the first segment of its own namespace, the resolver writes
 * the assembly-qualified name and maps it back through a table of loaded types, so Save and Load
 * must both use it. Clone and CloneDataContract deep-copy by serializing to a MemoryStream and
 * reading it back. The two hash methods run SHA-256 over the same kind of serialized bytes. The
 * dialog helpers only pick a path and then call SaveDataContract or LoadDataContract.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Xml;
using Elvadex.Common.IO;

namespace Elvadex.Common
{
   public  class ObjectUtils
    {
        /// <summary>
        /// Binds every deserialized type name to the executing assembly, ignoring the assembly name
        /// recorded in the stream, after writing both names to the console. A type name not found
        /// there makes Type.GetType return null.
        /// </summary>
        private sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Console.WriteLine("Binder: {0}  {1}", assemblyName, typeName);
                string executingAssemblyName = Assembly.GetExecutingAssembly().FullName;
                return Type.GetType(String.Format("{0}, {1}", typeName, executingAssemblyName));
            }
        }
        
        /// <summary>
        /// TryResolveType and ResolveName are a pair. The writer stores a type's assembly-qualified
        /// name as its XML namespace. The reader takes the text before the first comma as the full
        /// type name and looks it up in the table built at construction.
        /// </summary>
        public class CustomResolver : DataContractResolver
        {
            /// <summary>
            /// First dot-separated segment of this class's namespace: a namespace of "A.B" gives
            /// "A". It is the prefix used to filter assemblies, types and XML namespaces.
            /// </summary>
            private readonly string _elvadexNamespace;
            /// <summary>
            /// Maps full type name to type. It is built once per resolver from the assemblies
            /// loaded at that moment, so a type whose assembly loads later is missing and makes
            /// ResolveName throw.
            /// </summary>
            private readonly Dictionary<string, Type> _elvadexTypes;

            public CustomResolver()
            {
                _elvadexNamespace = GetType().Namespace.Split('.')[0];
                _elvadexTypes = new Dictionary<string, Type>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.FullName.StartsWith(_elvadexNamespace))
                    {
                        Type[] types;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            // Types that cannot load (e.g. naming WPF types under Mono) are skipped.
                            types = ex.Types;
                        }
                        foreach (var type in types)
                        {
                            // ex.Types holds null for each type that failed to load, hence the
                            // null check. When two assemblies hold the same full name, the first
                            // one found is kept.
                            if (type != null && type.FullName.StartsWith(_elvadexNamespace) && !_elvadexTypes.ContainsKey(type.FullName))
                            {
                                _elvadexTypes.Add(type.FullName, type);
                            }
                        }
                    }
                }
            }

            public override bool TryResolveType(Type dataContractType, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                // Example: type A.B.Foo in assembly Lib is written with name "Foo" and namespace
                // "A.B.Foo, Lib, ...". Types outside the prefix go to the built-in resolver.
                if (dataContractType.Namespace != null && dataContractType.Namespace.StartsWith(_elvadexNamespace))
                {
                    XmlDictionary dictionary = new XmlDictionary();
                    typeName = dictionary.Add(dataContractType.Name);
                    typeNamespace = dictionary.Add(dataContractType.AssemblyQualifiedName);
                    return true;
                }
                return knownTypeResolver.TryResolveType(dataContractType, declaredType, null, out typeName, out typeNamespace);
            }

            public override Type ResolveName(string typeName,  string typeNamespace,  Type declaredType,  DataContractResolver knownTypeResolver)
            {
                if (typeNamespace.StartsWith(_elvadexNamespace))
                {
                    // Splitting at the first comma turns "A.B.Foo, Lib, ..." back into "A.B.Foo",
                    // so the assembly part is ignored and the type is found wherever it is loaded.
                    // An unknown name throws IOException instead of falling back.
                    string entryKey = typeNamespace.Split(',')[0];
                    if (!_elvadexTypes.ContainsKey(entryKey))
                    {
                        throw new IOException("Unable to resolve type " + entryKey);
                    }
                    return _elvadexTypes[entryKey];
                }
                return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, knownTypeResolver);
            }
        }

       /// <summary>
       /// StringWriter reports UTF-16 by default, so XmlSerializer would declare encoding="utf-16".
       /// Overriding Encoding makes the declaration say utf-8, matching the UTF-8 file that
       /// SaveToXml writes.
       /// </summary>
       public class StringWriterUtf8 : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }


    /// <summary>
    /// Deep copy by a BinaryFormatter round trip in memory; every object in the graph must be
    /// serializable or Serialize throws. A null source returns default(T) without serializing.
    /// </summary>
    public static T Clone<T>(T source)
    {
        if (ReferenceEquals(source, null))
        {
            return default(T);
        }
        IFormatter formatter = new BinaryFormatter();
        Stream stream = new MemoryStream();
        using (stream)
        {
            formatter.Serialize(stream, source);
            // Rewinding is needed because writing leaves the position at the end, where
            // Deserialize would find nothing to read.
            stream.Seek(0, SeekOrigin.Begin);
            return (T)formatter.Deserialize(stream);
        }
    }

    /// <summary>
    /// Deep copy through the DataContract path, read back as T, so T's contract must accept the XML
    /// written for source's runtime type.
    /// </summary>
    public static T CloneDataContract<T>(T source)
    {
        if (ReferenceEquals(source, null))
        {
            return default(T);
        }
        Stream stream = new MemoryStream();
        using (stream)
        {
            SaveDataContract(source, stream);
            stream.Seek(0, SeekOrigin.Begin);
            return LoadDataContract<T>(stream);
        }
    }

    /// <summary>
    /// Reads back as source's runtime type, so a derived object returns as its own type rather than
    /// a declared base.
    /// </summary>
    public static object CloneDataContract(object source)
    {
        if (ReferenceEquals(source, null))
        {
            return null;
        }
        Stream stream = new MemoryStream();
        using (stream)
        {
            SaveDataContract(source, stream);
            stream.Seek(0, SeekOrigin.Begin);
            return LoadDataContract(stream, source.GetType());
        }
    }

    /// <summary>
    /// Hashes the DataContract XML with SHA-256, returned as hyphen-joined hex pairs: 32 bytes give
    /// 95 characters such as "3A-F0-...". Types under the prefix are written with
    /// assembly-qualified names, so the same data under another assembly version hashes
    /// differently.
    /// </summary>
    public static string GetDataContractHash(object o)
    {
        if (o == null)
        {
            return null;
        }
        MemoryStream ms = new MemoryStream();
        using (ms)
        {
            DataContractSerializer dcs = new DataContractSerializer(o.GetType());
            var wrt = XmlDictionaryWriter.CreateDictionaryWriter(XmlWriter.Create(ms));
            dcs.WriteObject(wrt, o,new CustomResolver());
            // Flush pushes the writer's buffered XML into ms; hashing before it would miss those
            // bytes.
            wrt.Flush();
            ms.Seek(0, SeekOrigin.Begin);
           var shaM = SHA256.Create();
            return BitConverter.ToString(shaM.ComputeHash(ms));
        }
    }

        /// <summary>
        /// Same hex SHA-256 form as GetDataContractHash but over BinaryFormatter bytes, so the two
        /// hashes of one object differ.
        /// </summary>
        public static string GetObjectCheckSum(object o)
        {
            MemoryStream ms = new MemoryStream();
            using (ms)
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, o);
                ms.Seek(0, SeekOrigin.Begin);
                var shaM = SHA256.Create();
                return BitConverter.ToString(shaM.ComputeHash(ms));
            }
        }

    /// <summary>
    /// Writes o with BinaryFormatter, replacing any existing file. Load&lt;T&gt; reads it back and
    /// casts, throwing InvalidCastException when the stored type does not fit T.
    /// </summary>
    public static void Save(object o, string file)
    {
        Stream stream = File.Create(file);
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        binaryFormatter.Serialize(stream, o);
        stream.Close();
    }

    public static T Load<T>(string file)
    {
        Stream stream = File.OpenRead(file);
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        T o = (T)binaryFormatter.Deserialize(stream);
        stream.Close();
        return o;
    }

    public static void SaveDataContract(object o, string file)
    {
        // FileMode.Create truncates an existing file before writing.
        FileStream stream = new FileStream(file, FileMode.Create);
        SaveDataContract(o, stream);
        stream.Close();
    }

    /// <summary>
    /// Writes XML for o's runtime type, so o must not be null. The stream is flushed but left open,
    /// and the caller owns and closes it.
    /// </summary>
    public static void SaveDataContract(object o, Stream stream)
    {
        DataContractSerializer d = new DataContractSerializer(o.GetType());
        var wrt = XmlDictionaryWriter.CreateDictionaryWriter(XmlWriter.Create(stream));
        d.WriteObject(wrt, o, new CustomResolver());
        wrt.Flush();
    }

    /// <summary>
    /// Uses Json.NET default settings, so no type names are written and LoadDataJson&lt;T&gt;
    /// rebuilds purely from T.
    /// </summary>
    public static void SaveDataJson(object o, string file)
    {
        FileIO.WriteTextToFile(file, Newtonsoft.Json.JsonConvert.SerializeObject(o), false);
    }

    public static T LoadDataContract<T>(string fileName)
    {
        // FileShare.ReadWrite lets the file be read while another handle has it open for writing.
        FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        // Max quotas lift the reader's limits on string, array and nesting sizes, so large
        // documents load.
        var reader = XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max);
        DataContractSerializer ser = new DataContractSerializer(typeof(T));
        // Deserialize the data and read it from the instance.
        T o = (T)ser.ReadObject(reader, true, new CustomResolver());
        reader.Close();
        stream.Close();
        return o;
    }

    public static T LoadDataJson<T>(string fileName)
    {
        return
            Newtonsoft.Json.JsonConvert.DeserializeObject<T>(FileIO.ReadTextFromFile(fileName));
    }

    /// <summary>
    /// Shows a modal open dialog and loads the chosen file. fileExtension "xml" with
    /// fileDescription "Data" gives the filter "Data|*.xml". A nonexistent initialDirectory is
    /// ignored, and a cancelled dialog returns default(T).
    /// </summary>
    public static T LoadDataContractFromFile<T>(string fileExtension, string fileDescription, string initialDirectory)
    {
        var openFileDialog = new Microsoft.Win32.OpenFileDialog {Filter = fileDescription + "|*." + fileExtension, Title = "Open file",
            Multiselect = false};
        if (initialDirectory != null && Directory.Exists(initialDirectory))
        {
            openFileDialog.InitialDirectory = initialDirectory;
        }

        var result = openFileDialog.ShowDialog();
        // ShowDialog returns a nullable bool, so comparing with true treats both false and null as
        // cancel.
        if (result == true && !string.IsNullOrEmpty(openFileDialog.FileName))
        {
            return LoadDataContract<T>(openFileDialog.FileName);
        }

        return default(T);
    }

    /// <summary>
    /// Returns the path written, or null when cancelled; a non-null fileName pre-fills the name
    /// box.
    /// </summary>
    public static string SaveDataContractToFile(object o, string fileExtension, string fileDescription, string initialDirectory, string fileName =null)
    {
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = fileDescription + "|*." + fileExtension,
            Title = "Save file"
        };
        if (initialDirectory != null && Directory.Exists(initialDirectory))
        {
            saveFileDialog.InitialDirectory = initialDirectory;
        }

        if (fileName != null)
        {
            saveFileDialog.FileName = fileName;
        }

        var result = saveFileDialog.ShowDialog();
        if (result == true && !string.IsNullOrEmpty(saveFileDialog.FileName))
        {
            SaveDataContract(o, saveFileDialog.FileName);
            return saveFileDialog.FileName;
        }
        return null;
    }

    /// <summary>
    /// Closes the stream it is given, so callers must not use it afterwards. Passing true checks
    /// the root element against T's contract name.
    /// </summary>
    public static T LoadDataContract<T>(Stream stream)
    {
        var reader = XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max);
        DataContractSerializer ser = new DataContractSerializer(typeof(T));
        // Deserialize the data and read it from the instance.
        T o = (T)ser.ReadObject(reader, true, new CustomResolver());
        reader.Close();
        stream.Close();
        return o;
    }

    public static object LoadDataContract(string fileName, Type type)
    {
        // The opened stream is handed to the Stream overload, which closes it after reading.
        return LoadDataContract(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), type);
    }

    /// <summary>
    /// Runtime-typed counterpart of LoadDataContract&lt;T&gt;; it also closes the passed stream.
    /// </summary>
    public static object LoadDataContract(Stream stream, Type type)
    {
        var reader = XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max);
        DataContractSerializer ser = new DataContractSerializer(type);
        // Deserialize the data and read it from the instance.
        object o = ser.ReadObject(reader, true, new CustomResolver());
        reader.Close();
        stream.Close();
        return o;
    }

    /// <summary>
    /// XmlSerializer path without the resolver: only public members are written, and the type needs
    /// a parameterless constructor. LoadXml&lt;T&gt; reads the result.
    /// </summary>
    public static void SaveXml(object o, string file)
    {
        XmlSerializer xs = new XmlSerializer(o.GetType());
        StreamWriter wr = new StreamWriter(File.Create(file));
        xs.Serialize(wr, o);
        wr.Close();
    }

    public static T LoadXml<T>(string file)
    {
        StreamReader stream = new StreamReader(file);
        XmlSerializer xs = new XmlSerializer(typeof(T));
        T o = (T)xs.Deserialize(stream);
        stream.Close();
        return o;
    }

    /// <summary>
    /// Serializes to a string first so the declaration says utf-8. It then writes the characters
    /// through a StreamWriter, which encodes them as UTF-8 and overwrites file.
    /// </summary>
    public static void SaveToXml(string file, object objectToSave, Type objectToSaveType)
    {
            XmlSerializer e = new XmlSerializer(objectToSaveType);
            var writer = new StringWriterUtf8();
            e.Serialize(writer, objectToSave);
            var xmlString = writer.ToString();
            using (var streamWriter = new StreamWriter(file))
            {
                var charArray = xmlString.ToCharArray();
                streamWriter.Write(charArray, 0, charArray.Length);
                streamWriter.Close();
            }
    }

    /// <summary>
    /// Reads files written by SaveToXml or SaveXml; the caller casts the returned object.
    /// </summary>
    public static Object LoadFromXml(string file, Type objectTypeToLoad)
    {
            XmlSerializer deserializer = new XmlSerializer(objectTypeToLoad);
            object o;
            using (var streamReader = new StreamReader(file))
            {
                o = deserializer.Deserialize(streamReader);
                streamReader.Close();
            }
            return o;
        }

        /// <summary>
        /// Treats ms as milliseconds since the Unix epoch and returns UTC: 1500 gives the epoch
        /// plus 1.5 seconds, and negative values fall before it. Results outside DateTime's range
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public DateTime MsToDateTime(long ms)
    {
        DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return dtDateTime.AddMilliseconds(ms);
    }
}
}
