/*
 * Writes lists of dictionaries through TextBasic.WriteData into a temporary file and reads them
 * back with LoadText, checking both the lines on disk and the dictionaries returned. A missing
 * file on read and a missing folder on write must throw.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace MireMex.Tests
{
    /// <summary>TextBasic's key:value lines read back into the dictionaries written; a failed read or write throws.</summary>
    public class TextBasicTests
    {
        [Fact]
        public void WrittenLinesReadBackIntoTheSameDictionaries()
        {
            string dir = Directory.CreateTempSubdirectory("h_text").FullName;
            try
            {
                string path = Path.Combine(dir, "data.txt");
                // A first write of three lines, which the second write must replace, not extend.
                TextBasic.WriteData(path, new List<Dictionary<string, string>>
                {
                    new Dictionary<string, string> { { "old", "1" } }, new Dictionary<string, string> { { "x", "y" } },
                    new Dictionary<string, string> { { "z", "z" } },
                });
                var rows = new List<Dictionary<string, string>>
                {
                    new Dictionary<string, string> { { "stage", "12" }, { "magic", "3" }, { "miss", "0" } },
                    new Dictionary<string, string> { { "name", "Area1 Opening" } },
                    new Dictionary<string, string>(), new Dictionary<string, string> { { "clock", "12:30" } },
                };
                // Overwrites the longer file written before.
                TextBasic.WriteData(path, rows);

                // One line per dictionary, key:value pairs joined by commas, and an empty
                // dictionary gives an empty line. The value 12:30 comes back whole with its colon.
                Assert.Equal(new[] { "stage:12,magic:3,miss:0", "name:Area1 Opening", "", "clock:12:30" }, File.ReadAllLines(path));
                Assert.Equal(rows, TextBasic.LoadText(path).Data);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void MissingFileOrFolderThrows()
        {
            // WriteData doesn't create the folder, so a path inside a missing one throws
            // DirectoryNotFoundException.
            Assert.Throws<FileNotFoundException>(() => TextBasic.LoadText(Path.Combine(Path.GetTempPath(), "h_text_none.txt")));
            Assert.Throws<DirectoryNotFoundException>(() => TextBasic.WriteData(Path.Combine(Path.GetTempPath(), "h_text_none", "data.txt"),
                new List<Dictionary<string, string>> { new Dictionary<string, string> { { "a", "1" } } }));
        }
    }
}
