using System;
using System.Collections.Generic;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using Xunit;

namespace Game.Tests
{
    // The RPC layer's serializers (BinSaver through StructSerializer and ListSerializer): what goes on the wire packed or
    // raw. The client's whole stack over the relay is run by LoginTests, against the server stand-in.
    public class NetworkTests
    {
        [Fact]
        public void SerializerPacksOnlyWhenItPaysAndMarksRawDataStartingWith9D()
        {
            // small struct: sent raw; null lists and null/empty strings keep their difference
            var nullLists = new RatingsManagerData();
            byte[] small = StructSerializer.toArray(ref nullLists);
            Assert.Equal(new byte[] { 1, 0xFF, 0xFF, 0xFF, 0xFF }, small);
            bool ok;
            RatingsManagerData backLists = StructDeserializer.fromArray<RatingsManagerData>(null, small, out ok);
            Assert.True(ok);
            Assert.Null(backLists.legionRatingNeed);
            Assert.Null(backLists.titleWinCounts);

            var hero = new SimpleHeroDescription { name = null, title = "", socNetworkId = "id" };
            SimpleHeroDescription backHero = StructDeserializer.fromArray<SimpleHeroDescription>(null, StructSerializer.toArray(ref hero), out ok);
            Assert.True(ok);
            Assert.Null(backHero.name);
            Assert.Equal("", backHero.title);
            Assert.Equal("id", backHero.socNetworkId);
            var strings = new List<string> { null, "", "a" };
            Assert.Equal(strings, ListDeserializer.fromArray_String(null, ListSerializer.toArray(strings)));
            Assert.Empty(ListSerializer.toArray((List<uint>)null));
            Assert.Null(ListDeserializer.fromArray_UInt32(null, new byte[0]));

            // compressible data of 64 bytes or more: 9D 9D + zlib
            var counts = new List<uint>();
            for (int i = 0; i < 200; i++)
                counts.Add((uint)(i % 3));
            byte[] packed = ListSerializer.toArray(counts);
            Assert.Equal(new byte[] { 0x9D, 0x9D }, new[] { packed[0], packed[1] });
            Assert.True(packed.Length < 2 + 4 * 200);
            Assert.Equal(counts, ListDeserializer.fromArray_UInt32(null, packed));

            // raw data that starts with 9D (a count of 157 = 9D 00) and doesn't compress: 9D 00 + raw
            var rnd = new Random(1);
            var bytes = new List<byte>();
            for (int i = 0; i < 157; i++)
                bytes.Add((byte)rnd.Next(256));
            byte[] marked = ListSerializer.toArray(bytes);
            Assert.Equal(2 + 2 + 157, marked.Length);
            Assert.Equal(new byte[] { 0x9D, 0x00, 0x9D, 0x00 }, new[] { marked[0], marked[1], marked[2], marked[3] });
            Assert.Equal(bytes, ListDeserializer.fromArray_Byte(null, marked));

            // incompressible data that doesn't start with 9D goes as it is
            byte[] plain = ListSerializer.toArray(bytes.GetRange(0, 100));
            Assert.Equal(2 + 100, plain.Length);
            Assert.Equal(new byte[] { 100, 0 }, new[] { plain[0], plain[1] });

            // a payload with bytes left over is rejected
            byte[] longer = new byte[small.Length + 1];
            small.CopyTo(longer, 0);
            Assert.Null(StructDeserializer.fromArray<RatingsManagerData>(null, longer, out ok));
            Assert.False(ok);
        }
    }
}
