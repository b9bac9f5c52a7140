using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;

namespace Daldevio.Engine.Core.IO
    {
        public sealed class XMLDeserializer : Geometry.XmlStringStore
        {
            public XMLDeserializer(Stream stream)
                : base(stream)
            {
                try {
                using (var fsf=new DeflateStream(stream,CompressionMode.Decompress,true))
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
