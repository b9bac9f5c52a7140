using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Geometry;

namespace Geometry {public sealed class XmlStreamWriter:XmlStringStore,System.IDisposable{
//PUBLIC INSTANCE METHODS
    public XmlStreamWriter(Stream stream)
        : base(stream)
    {}

    public void Dispose()
    {
        MemoryStream ma = new MemoryStream();
        try
            {
                serializer.Serialize(ma, items);
                byte[] b = ma.GetBuffer();

                using (CompressionStream fs = new CompressionStream(stream, CompressionMode.Create))
                {
                    fs.Write(b, 0, (int)ma.Length);
                }
            }
        finally { ma.Dispose(); }
    }

    static string SerializeToXml<T>(T value)
    {
        var swor = new System.Text.StringBuilder();
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
        System.Xml.XmlWriterSettings xmlsets = new System.Xml.XmlWriterSettings();
        xmlsets.Encoding = System.Text.Encoding.Unicode;
        xmlsets.Indent = true;
        using (var writer = System.Xml.XmlWriter.Create(swor, xmlsets))
        {
            if (writer != null)
            {
                serializer.Serialize(writer, value);
            }
        }

        return swor.ToString();
    }

    public void Write2<T>(T value)
    {
        var xml = SerializeToXml<T>(value);
        items.Add(xml);
    }
}}

namespace Daldevio.Engine.Core.IO
    {
        public sealed class XMLDeserializer : Geometry.XmlStringStore
        {
            public XMLDeserializer(Stream stream)
                : base(stream)
            {
                try {
                using (var fsf=new Geometry.CompressionStream(stream,Geometry.CompressionMode.Open,true))
                {
                    items = (List<string>)serializer.Deserialize(fsf);
                }
                    }
                catch(Exception) {
                    //second chance
                    try {
                        stream.Seek(0,SeekOrigin.Begin);
                    items = (List<string>) serializer.Deserialize(stream);
                    }
                    catch(Exception z) {
                    throw z;
}
                }
            }

            static byte[] StringToUnicodeByteArray(string xmlString)
            {
                return new UnicodeEncoding().GetBytes(xmlString);
            }

            /// <summary>
            /// Provides deserialization.
            /// </summary>
            /// <typeparam name="T">Type to deserialize.</typeparam>
            /// <param name="xmlString">String containing xml data.</param>
            static T DeserializeFromXML<T>(string xmlString)
            {
                var serializer = new XmlSerializer(typeof(T));

                using (MemoryStream ms = new MemoryStream(StringToUnicodeByteArray(xmlString)))
                {
                    T sourceData = (T)serializer.Deserialize(ms);
                    return sourceData;
                }
            }

            public T Deserialize<T>()
            {
                string xml = items[0];
                items.RemoveAt(0);
                return DeserializeFromXML<T>(xml);
            }
        }
    }
