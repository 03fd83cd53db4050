/*
 * Checks that BMFont reads the same two-glyph font from an XML file and from a binary file, and
 * that measuring and drawing follow the glyph sizes, offsets, advances and kerning. Each test gets
 * its own instance, which writes its font files and a 16x16 white page into a new temporary
 * directory and deletes that directory in Dispose. WriteXml and WriteBinary both encode the Glyphs
 * table, so the theory expects the same sizes from either format. Every call that touches the
 * graphics device runs through GameRun.OnUIThread on the device that the shared GraphicsFixture
 * supplies.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace MireMex.Tests
{
    /// <summary>The GraphicsDevice of the game that GameRun runs (under xvfb-run where there is no display).</summary>
    public sealed class GraphicsFixture
    {
        public GraphicsDevice Device { get { return GameRun.Device; } }
    }

    /// <summary>
    /// Tests in the "Graphics" collection share one GraphicsFixture and run one after another
    /// rather than in parallel.
    /// </summary>
    [CollectionDefinition("Graphics")]
    public class GraphicsCollection : ICollectionFixture<GraphicsFixture> { }

    /// <summary>XML and binary BMFont files load; MeasureString and DrawString place the glyphs.</summary>
    [Collection("Graphics")]
    public class BMFontTests : IDisposable
    {
        // id, x, width, height, xoffset, yoffset, xadvance (y 0); kerning A,B -2; line height 20.
        static readonly int[][] Glyphs = { new[] { 'A', 0, 8, 10, 1, 2, 10 }, new[] { 'B', 8, 6, 10, 0, 0, 7 } };

        readonly GraphicsDevice device;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own directory.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("h_font").FullName;

        public BMFontTests(GraphicsFixture fixture)
        {
            device = fixture.Device;
            // The page: a flat white 16x16 PNG under the ".dds" name BMFont.Load looks for.
            GameRun.OnUIThread(() =>
            {
                using (var page = new Texture2D(device, 16, 16))
                using (var file = File.Create(Path.Combine(dir, "page_0.dds")))
                {
                    // A 16x16 page has 256 pixels, and all of them are white, so a tint colour
                    // reaches the target unchanged.
                    var white = new Color[256];
                    Array.Fill(white, Color.White);
                    page.SetData(white);
                    page.SaveAsPng(file, 16, 16);
                }
            });
        }

        public void Dispose() { Directory.Delete(dir, true); }

        string WriteXml()
        {
            // lineHeight 20 is the value that LineSpacing and each MeasureString height are
            // checked against.
            var sb = new StringBuilder("<font><info face=\"T\" size=\"16\"/><common lineHeight=\"20\" base=\"16\" scaleW=\"16\" scaleH=\"16\" pages=\"1\"/>");
            sb.Append("<pages><page id=\"0\" file=\"page_0.png\"/></pages><chars count=\"2\">");
            foreach (var g in Glyphs)
                sb.AppendFormat("<char id=\"{0}\" x=\"{1}\" y=\"0\" width=\"{2}\" height=\"{3}\" xoffset=\"{4}\" yoffset=\"{5}\" xadvance=\"{6}\" page=\"0\" chnl=\"15\"/>",
                    g[0], g[1], g[2], g[3], g[4], g[5], g[6]);
            // 65 and 66 are the code points of A and B, so the -2 applies only when A is followed
            // by B.
            sb.Append("</chars><kernings count=\"1\"><kerning first=\"65\" second=\"66\" amount=\"-2\"/></kernings></font>");
            string path = Path.Combine(dir, "x.fnt");
            File.WriteAllText(path, sb.ToString());
            return path;
        }

        /// <summary>Binary BMFont version 3; pageBase 1 numbers the glyphs' pages from 1, which the reader shifts to 0.</summary>
        string WriteBinary(byte pageBase)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // The signature "BMF" is followed by the version byte 3.
            w.Write(Encoding.ASCII.GetBytes("BMF\u0003"));
            // Info block: the size 16 as a short, 12 zero bytes for the remaining fixed fields,
            // then the face name ending in a null.
            Block(w, 1, b => { b.Write((short)16); b.Write(new byte[12]); b.Write(Encoding.ASCII.GetBytes("T\0")); });
            // Common block: lineHeight 20, base 16, scaleW 16, scaleH 16 and 1 page as shorts,
            // then 5 zero bytes for the flags and channel fields.
            Block(w, 2, b => { foreach (short v in new short[] { 20, 16, 16, 16, 1 }) b.Write(v); b.Write(new byte[5]); });
            Block(w, 3, b => b.Write(Encoding.ASCII.GetBytes("page_0.png\0")));
            Block(w, 4, b =>
            {
                foreach (var g in Glyphs)
                {
                    b.Write((uint)g[0]);
                    // Each char record is a 4-byte id, seven shorts (x, y 0, width, height,
                    // xoffset, yoffset, xadvance), then a page byte and a channel byte, 20 bytes
                    // in all.
                    foreach (short v in new[] { g[1], 0, g[2], g[3], g[4], g[5], g[6] }) b.Write(v);
                    b.Write(pageBase); b.Write((byte)15);
                }
            });
            // One kerning pair: first and second as 4-byte ids, then the amount as a short.
            Block(w, 5, b => { b.Write(65u); b.Write(66u); b.Write((short)-2); });
            string path = Path.Combine(dir, "b.fnt");
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        /// <summary>
        /// Each block is a type byte, its body length as a 32-bit int, then the body. The body is
        /// written to its own stream first so that its length is known before it is written.
        /// </summary>
        static void Block(BinaryWriter w, byte type, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            body(new BinaryWriter(ms));
            w.Write(type);
            w.Write((int)ms.Length);
            w.Write(ms.ToArray());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BothFormatsLoadAndMeasureWithTheirGlyphs(bool binary)
        {
            // An absolute path passes through Helper.GetAppContent unchanged.
            string path = binary ? WriteBinary(0) : WriteXml();
            GameRun.OnUIThread(() =>
            {
                using (var font = BMFont.Load(device, path))
                {
                    Assert.Equal(16, font.Textures[0].Width);
                    Assert.Equal(20, font.LineSpacing);
                    // B (6 wide) advances 7, A starts 1 further and is 8 wide.
                    Assert.Equal(new Vector2(16, 20), font.MeasureString("BA"));
                    // The A,B kerning of -2 moves B, the pair's second glyph, from 10 to 8.
                    Assert.Equal(new Vector2(14, 20), font.MeasureString("AB"));
                    // "ABA": A advances 10, the kerning puts B at 8, and B advances 7, so the
                    // second A starts at 15 and ends at 15 + 1 + 8 = 24.
                    Assert.Equal(new Vector2(24, 20), font.MeasureString("ABA"));
                    // A new line adds a line height; a character without a glyph adds nothing.
                    Assert.Equal(new Vector2(9, 40), font.MeasureString("A\r\nB?"));
                }
            });
        }

        [Fact]
        public void DrawStringDrawsEachGlyphAtItsOffset()
        {
            var pixels = new Color[32 * 16];
            // Here the glyphs refer to page 1, so the drawing also checks that they still land on
            // the only page loaded.
            string path = WriteBinary(1);
            GameRun.OnUIThread(() =>
            {
                using (var font = BMFont.Load(device, path))
                using (var target = new RenderTarget2D(device, 32, 16))
                using (var batch = new SpriteBatch(device))
                {
                    device.SetRenderTarget(target);
                    // Clearing to Transparent is what lets the untouched pixels below compare
                    // equal to Color.Transparent.
                    device.Clear(Color.Transparent);
                    batch.Begin();
                    // A red tint on the white page gives pure red wherever a glyph covers.
                    batch.DrawString(font, "BA", Vector2.Zero, Color.Red);
                    batch.End();
                    device.SetRenderTarget(null);
                    target.GetData(pixels);
                }
            });
            // The pixels are stored row by row, 32 per row, so (x, y) sits at index y * 32 + x.
            Func<int, int, Color> at = (x, y) => pixels[y * 32 + x];
            // B covers x 0-5, y 0-9; A covers x 8-15, y 2-11.
            Assert.Equal(Color.Red, at(2, 0));
            Assert.Equal(Color.Red, at(10, 5));
            Assert.Equal(Color.Red, at(15, 11));
            // Each point is just outside a glyph: x 6 falls between B's end at 5 and A's start at
            // 8, (10, 0) is above A's yoffset of 2, (2, 11) is below B's 10 rows, and x 20 is past
            // A.
            Assert.Equal(Color.Transparent, at(6, 5));
            Assert.Equal(Color.Transparent, at(10, 0));
            Assert.Equal(Color.Transparent, at(2, 11));
            Assert.Equal(Color.Transparent, at(20, 5));
        }
    }
}
