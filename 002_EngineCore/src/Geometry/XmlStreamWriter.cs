/*
 * Collects values as XML strings and, on Dispose, writes them all to the stream as one
 * deflate-compressed document. Nothing reaches the stream before Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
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
                // GetBuffer returns the whole backing array, which can be longer than the data, so
                // ma.Length bounds the write.
                byte[] b = ma.GetBuffer();

                // Disposing the DeflateStream flushes the final block and, without leaveOpen, also
                // closes stream.
                using (DeflateStream fs = new DeflateStream(stream, CompressionMode.Compress))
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

    public void Write<T>(T value)
    {
        var xml = SerializeToXml<T>(value);
        // Stored in the base class's items until Dispose.
        items.Add(xml);
    }
}}
