/*
 * Runs the repack entry point through reflection on a temporary tree, then checks the BPC and BPB
 * output bytes as hex.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace ac3_repack.Tests {
    public class RepackTests {
        /// <summary>
        /// Two hex digits make one byte, so this zero-fills an entry to 2048 bytes.
        /// </summary>
        static string Pad(string hex) {
            return hex.PadRight(4096, '0');
        }

        [Fact]
        public void PacksEntriesInNameOrderOnBoundariesAndAppendsRecords() {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string inDir = Path.Combine(dir, "in");
            // Made out of name order; "d" fills one block exactly, so it gets no padding.
            foreach (string name in new String[] { "e", "Ab.dat", "C/y", "C/a", "C/x/z", "aa.dat", "d", "b" }) {
                string path = Path.Combine(inDir, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, name == "d" ? new string('d', 2048) : Path.GetFileName(path));
            }
            string bpc = Path.Combine(dir, "OUT.BPC");
            string bpb = Path.Combine(dir, "OUT.BPB");
            // The records must be appended after these existing bytes.
            File.WriteAllBytes(bpb, new byte[] { 1, 2, 3, 4 });

            Assembly.Load("ac3_repack").EntryPoint.Invoke(null, new object[] { new String[] { bpc, bpb, inDir } });

            // Folder C packs as one entry: a count, offsets 16, 17 and 26 from its start, then a,
            // the nested folder x and y.
            string folder = "03000000" + "10000000" + "11000000" + "1A000000" + "61"
                + "01000000" + "08000000" + "7A" + "79";
            // aa.dat comes before Ab.dat, so sorting ignores case.
            Assert.Equal(Pad("61612E646174") + Pad("41622E646174") + Pad("62") + Pad(folder)
                + string.Concat(Enumerable.Repeat("64", 2048)) + Pad("65"),
                Convert.ToHexString(File.ReadAllBytes(bpc)));
            // Records hold the length divided by four (aa.dat's 6 bytes give 1, d gives 0x200)
            // before E0, then the entry index.
            Assert.Equal("01020304" + "010000E000000000" + "010000E001000000" + "000000E002000000"
                + "060000E003000000" + "000200E004000000" + "000000E005000000",
                Convert.ToHexString(File.ReadAllBytes(bpb)));
            Directory.Delete(dir, true);
        }
    }
}
