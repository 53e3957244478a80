using System;
using System.IO;
using System.Text;
using Xunit;

namespace xlast2c.Tests
{
    /// <summary>
    /// The PC metadata database that -pcmeta writes, and the binary rules it rests on.
    /// </summary>
    public class PcMetadataTests : ExampleRun
    {
        // Version, "META" and the 19-byte date, then the table of contents' metadata: four bytes,
        // then minimum and maximum record size and key, and the number of records.
        private const int TOC_NUM_RECORDS_OFFSET = 4 + 4 + 19 + 4 + 16;
        // Title_Images, Title_Strings_ x2, Achievement_Metadata, Achievement_Images,
        // Achievement_Strings_ x2, Rich_Presence_Templates_ x2, Rich_Presence_Context_1_Strings_ x2,
        // Rich_Presence_Context_Default_Values and Rich_Presence_Properties, with two locales.
        private const uint NUM_TABLES = 13;

        private static bool Holds(byte[] data, string file)
        {
            byte[] part = File.ReadAllBytes(file);
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j])
                {
                    j++;
                }
                if (j == part.Length)
                {
                    return true;
                }
            }
            return false;
        }

        private static uint ReadBigEndian(byte[] data, int offset)
        {
            return (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
        }

        private byte[] RunPcMeta(string xlast, out string output)
        {
            Assert.Equal(0, Run(out output, xlast, "-pcmeta", Temp("meta.bin")));
            byte[] data = File.ReadAllBytes(Temp("meta.bin"));
            Assert.Equal(1u, ReadBigEndian(data, 0));
            Assert.Equal("META", Encoding.ASCII.GetString(data, 4, 4));
            Assert.Equal(NUM_TABLES, ReadBigEndian(data, TOC_NUM_RECORDS_OFFSET));
            return data;
        }

        [Fact]
        public void PcMetaWritesTablesAndImages()
        {
            string output;
            byte[] data = RunPcMeta(ExampleXlast, out output);

            Assert.True(Holds(data, Path.Combine(ExampleDir, "pc", "title.png")));
            Assert.False(Holds(data, Path.Combine(ExampleDir, "title.png")));
            Assert.True(Holds(data, Path.Combine(ExampleDir, "firstwin.png")));
            Assert.True(Holds(data, Path.Combine(ExampleDir, "marathon.png")));
        }

        [Fact]
        public void MissingImageLeavesOnlyItsRecordOut()
        {
            foreach (string file in new string[] { "game.xlast", "title.png", "firstwin.png" })
            {
                File.Copy(Path.Combine(ExampleDir, file), Temp(file));
            }
            string output;
            byte[] data = RunPcMeta(Temp("game.xlast"), out output);

            Assert.Contains("...image file not found: marathon.png?", output);
            Assert.True(Holds(data, Temp("title.png")));
            Assert.True(Holds(data, Temp("firstwin.png")));
        }

        [Theory]
        [InlineData(0, 1u, 2u, 3u)] // contiguous keys, records of one size: no index
        [InlineData(1, 1u, 2u, 5u)] // a small gap: an array index with dummy records
        [InlineData(2, 1u, 100000u)] // a wide gap: a hash table index
        public void TablePicksItsIndex(int indexType, params uint[] keys)
        {
            PcMetadataWriter.Database.Table table = new PcMetadataWriter.Database.Table("Test");
            foreach (uint key in keys)
            {
                table.AddRecord(new PcMetadataWriter.UTF8StringRecord(key, "ab"));
            }
            MemoryStream stream = new MemoryStream();
            table.Write(new EndianBinaryWriter(stream));

            Assert.Equal(indexType, stream.ToArray()[0]);
        }

        [Fact]
        public void EndianBinaryWriterWritesBigEndian()
        {
            MemoryStream stream = new MemoryStream();
            EndianBinaryWriter writer = new EndianBinaryWriter(stream);
            writer.Write(1);
            writer.Write((ushort)0x0102);
            writer.Write(1.0f);
            writer.Write(0x0102030405060708L);

            Assert.Equal(new byte[] { 0, 0, 0, 1, 1, 2, 0x3f, 0x80, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8 }, stream.ToArray());
        }
    }
}
