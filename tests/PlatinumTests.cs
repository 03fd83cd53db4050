/*
 * Writes map files into a temporary folder and loads them through Platinum's Map.Load, checking
 * what the reader builds from each. WriteFmf lays out the binary form byte by byte, the XML test
 * writes a text map as it stands, and the last test checks both ways a file is refused. Each test
 * instance owns its folder, and Dispose removes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Platinum;
using Xunit;

namespace MireMex.Tests
{
    /// <summary>Platinum.Map.Load reads .fmf and .xml maps and refuses other files.</summary>
    public class PlatinumTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into a fresh folder of
        /// its own.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("h_map").FullName;

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>An .fmf file as the reader lays it out: mark, size, header bytes, then per layer rows of cells.</summary>
        string WriteFmf(string name, int width, int height, byte bits, int layers, Func<int, int, int, int> cell)
        {
            string path = Path.Combine(dir, name);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("FMF_"));
                // The size field counts the bytes of cell data: 3 × 2 × 5 layers × 8 / 8 = 30 in
                // the first test, and 2 × 1 × 1 × 16 / 8 = 4 in the 16-bit one.
                w.Write(width * height * layers * bits / 8);
                w.Write(width);
                w.Write(height);
                // Chip width 40, chip height 32, layer count and bit depth, read back as
                // ChipWidth, ChipHeight, Layer.Count and BitCount; the cast wraps a layer count
                // above 255.
                w.Write(new byte[] { 40, 32, (byte)layers, bits });
                // Cells go layer by layer, then row by row, with x changing fastest; at 8 bits
                // each cell is one byte, otherwise a two-byte short.
                for (int l = 0; l < layers; l++)
                    for (int y = 0; y < height; y++)
                        for (int x = 0; x < width; x++)
                            if (bits == 8) w.Write((byte)cell(l, x, y)); else w.Write((short)cell(l, x, y));
            }
            return path;
        }

        [Fact]
        public void FmfLoadsLayersRowByRowAtBothBitDepths()
        {
            // A cell holds l * 10 + y * 3 + x, so layer 4 reads 40, 41, 42 in row 0 and 43, 44, 45
            // in row 1, while the layers' Index runs from 1 to 5.
            var map = Map.Load(WriteFmf("a.fmf", 3, 2, 8, 5, (l, x, y) => l * 10 + y * 3 + x));
            Assert.Equal((3, 2, 40, 32, 8), (map.Width, map.Height, map.ChipWidth, map.ChipHeight, map.BitCount));
            Assert.Equal(5, map.Layer.Count);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, map.Layer.Select(l => l.Index));
            Assert.All(map.Layer, l => Assert.True(l.Visible));
            Assert.Equal(new[] { 40, 41, 42 }, map.Layer[4].Data[0]);
            Assert.Equal(new[] { 43, 44, 45 }, map.Layer[4].Data[1]);

            // 300 doesn't fit in a byte, so reading it back whole shows that the 16-bit path keeps
            // two bytes per cell.
            var wide = Map.Load(WriteFmf("b.fmf", 2, 1, 16, 1, (l, x, y) => x == 0 ? 300 : 42));
            Assert.Equal(16, wide.BitCount);
            Assert.Equal(new[] { 300, 42 }, wide.Layer.Single().Data.Single());
        }

        [Fact]
        public void XmlLoadsAndParsesCsvLayers()
        {
            string path = Path.Combine(dir, "m.xml");
            // The blank line and the trailing commas in the first layer's CSV must not add rows or
            // cells: two rows of three are expected.
            File.WriteAllText(path,
                "<map width=\"3\" height=\"2\" chipwidth=\"40\" chipheight=\"40\" bitcount=\"16\">\n" +
                "<parts index=\"1\" source=\"area1.bmp\" width=\"400\" height=\"40\"/>\n" +
                "<layer index=\"1\" name=\"Game\" partsindex=\"1\" visible=\"true\"><data>\n    1,2,3,\n\n    4,5,66,\n  </data></layer>\n" +
                "<layer index=\"2\" name=\"Player\" visible=\"false\"><data>0,0,1</data></layer>\n</map>");
            var map = Map.Load(path);
            Assert.Equal((3, 2, 40, 40), (map.Width, map.Height, map.ChipWidth, map.ChipHeight));
            Assert.Equal("area1.bmp", map.Parts.Single().Source);
            Assert.Equal(new[] { "Game", "Player" }, map.Layer.Select(l => l.Name));
            Assert.Equal(2, map.Layer[0].Data.Count);
            Assert.Equal(new[] { 4, 5, 66 }, map.Layer[0].Data[1]);
            Assert.Equal(new[] { 0, 0, 1 }, map.Layer[1].Data.Single());
            Assert.False(map.Layer[1].Visible);
        }

        [Fact]
        public void OtherExtensionOrMissingMarkIsRefused()
        {
            string txt = Path.Combine(dir, "m.txt");
            File.WriteAllText(txt, "FMF_");
            // The .txt extension alone refuses the file, even though it starts with the FMF_ mark.
            Assert.Throws<NotSupportedException>(() => Map.Load(txt));

            string fake = Path.Combine(dir, "fake.fmf");
            File.WriteAllBytes(fake, Encoding.ASCII.GetBytes("PNG_0000000000000000"));
            // With the .fmf extension but another mark, the reader fails with a different
            // exception than for the extension.
            Assert.Throws<FileLoadException>(() => Map.Load(fake));
        }
    }
}
