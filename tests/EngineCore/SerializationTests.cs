using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Daldevio.Engine.Core.IO;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.EngineCore
{
    // E16: serialization.
    public class SerializationTests
    {
        // A resource that writes its bytes with a count in front; it is its own provider.
        sealed class Blob : IResource, IResourceProvider
        {
            public static readonly Guid Kind = new Guid("6a1b7f8e-0c4d-4b7a-9e55-2f3c1d0a9b11");
            public byte[] Bytes;
            public Guid Id => Kind;
            public void Load(Stream stream) { stream.WriteByte((byte)Bytes.Length); stream.Write(Bytes, 0, Bytes.Length); }
            public void Unload() { }
            public IResource Open(Stream stream) { var bytes = new byte[stream.ReadByte()]; stream.ReadExactly(bytes); return new Blob { Bytes = bytes }; }
        }

        public class Score { public string Name; public int Points; }

        static readonly Dictionary<Guid, IResourceProvider> Providers = new Dictionary<Guid, IResourceProvider> { { Blob.Kind, new Blob() } };

        [Fact]
        public void ObjectsWrittenPlainAndCompressedReadBackInOrder()
        {
            var stream = new MemoryStream();
            var writer = new ObjectWriter(stream);
            writer.WriteObject(new Blob { Bytes = new byte[] { 1, 2, 3, 4 } }, false);
            writer.WriteObject(new Blob { Bytes = Enumerable.Repeat((byte)7, 200).ToArray() }, true);
            stream.Position = 0;
            Blob[] read = new ObjectReader(stream, Providers).Objects.Cast<Blob>().ToArray();
            Assert.Equal(2, read.Length);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, read[0].Bytes);
            Assert.Equal(Enumerable.Repeat((byte)7, 200), read[1].Bytes);
        }

        [Fact]
        public void CompressedPacketHoldsJustTheBytesTheObjectWrote()
        {
            var stream = new MemoryStream();
            new ObjectWriter(stream).WriteObject(new Blob { Bytes = new byte[] { 5, 6, 7 } }, true);
            stream.Position = 17; // past the marker byte and the id
            int length = 0;
            VarInt.Read(stream, ref length);
            stream.ReadByte(); // the packet's kind
            var unpacked = new MemoryStream();
            new DeflateStream(stream, CompressionMode.Decompress).CopyTo(unpacked);
            Assert.Equal(new byte[] { 3, 5, 6, 7 }, unpacked.ToArray());
        }

        [Fact]
        public void ReaderKeepsNothingOnAnUnknownKindOrATruncatedPacket()
        {
            var stream = new MemoryStream();
            new ObjectWriter(stream).WriteObject(new Blob { Bytes = new byte[] { 9, 9 } }, false);
            byte[] bytes = stream.ToArray();
            Assert.Empty(new ObjectReader(new MemoryStream(bytes), new Dictionary<Guid, IResourceProvider>()).Objects);
            Assert.Empty(new ObjectReader(new MemoryStream(bytes, 0, bytes.Length - 1), Providers).Objects);
        }

        [Fact]
        public void XmlWriterAndDeserializerRoundTripValuesInOrder()
        {
            var stream = new MemoryStream();
            using (var writer = new XmlStreamWriter(stream))
            {
                writer.Write(new Score { Name = "Ann", Points = 120 });
                writer.Write(42);
            }
            var reader = new XMLDeserializer(new MemoryStream(stream.ToArray()));
            Score score = reader.Deserialize<Score>();
            Assert.Equal("Ann", score.Name);
            Assert.Equal(120, score.Points);
            Assert.Equal(42, reader.Deserialize<int>());
        }

        [Fact]
        public void DataSlotSaveTellsWhetherTheStreamTookTheData()
        {
            var slot = new XmlDataSlot<Score> { Data = new Score { Name = "Ann", Points = 120 } };
            Assert.True(slot.Save(new MemoryStream()));
            Assert.False(slot.Save(new MemoryStream(new byte[0], false)));
        }

        [Fact]
        public void StreamExtensionsRoundTripVectorsAndBounds()
        {
            var stream = new MemoryStream();
            stream.WriteVector2(new Vector2(1.5f, -2));
            stream.WriteBounds(AABox2.FromMinMax(new Vector2(0, 0), new Vector2(4, 2)));
            stream.Position = 0;
            stream.ReadVector2(out Vector2 vector);
            stream.ReadBounds(out AABox2 box);
            Assert.Equal(new Vector2(1.5f, -2), vector);
            Assert.Equal(new Vector2(2, 1), box.Center);
            Assert.Equal(new Vector2(2, 1), box.Extents);
        }

        [Fact]
        public void SanitizerReplacesWhatFileNamesCannotHold()
        {
            Assert.Equal("my-save-01---.dat", FileNameSanitizer.SanitizeFileName("  my:save/01?*\u00e9.dat "));
            Assert.Null(FileNameSanitizer.SanitizeFileName("   "));
        }
    }
}
