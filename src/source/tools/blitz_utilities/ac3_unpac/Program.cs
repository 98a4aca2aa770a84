/*
 * Packs the entries of an input directory into a container file and appends one index record per
 * entry to a second file. Entries are taken in case-insensitive ordinal order. A plain file is
 * copied byte for byte. A subdirectory becomes a block built by Repack: an entry count, an offset
 * table, then each child, recursing into nested folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ac3_repack {
    class Program {
        static void Main(string[] args) {
            string outBPC = args[0];
            string outBPB = args[1];
            string inDir = args[2];

            BinaryWriter bpc = new BinaryWriter(File.Open(outBPC, FileMode.Create));
            BinaryWriter bpb = new BinaryWriter(File.Open(outBPB, FileMode.Append));

            String[] subDirs = Directory.GetFileSystemEntries(inDir);
            Array.Sort(subDirs, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < subDirs.Length; i++) {
                // This is a multiple of 2048 because the previous entry was padded.
                uint dOff = (uint)bpc.BaseStream.Position;
                uint size = 0;
                if (Directory.Exists(subDirs[i])) {
                    size = Repack(subDirs[i], (uint)bpc.BaseStream.Position, bpc);
                }
                else {
                    uint pos = (uint)bpc.BaseStream.Position;
                    BinaryReader reader = new BinaryReader(File.OpenRead(subDirs[i]));
                    bpc.Write(reader.ReadBytes((int)reader.BaseStream.Length));
                    reader.Close();
                    size = (uint)bpc.BaseStream.Position - pos;
                }
                bpc.BaseStream.Seek(0, SeekOrigin.End);
                // Zero-pads to the next 2048-byte boundary, e.g. length 5000 gets 1144 bytes to
                // reach 6144.
                if (bpc.BaseStream.Length % 2048 > 0) {
                    int padAmt = (int)(2048 - bpc.BaseStream.Length % 2048);
                    for (int q = 0; q < padAmt; q++) {
                        bpc.Write((byte)0);
                    }
                }

                bpb.BaseStream.Seek(0, SeekOrigin.End);
                // Size is stored in 4-byte units with the top three bits set, e.g. 10 bytes gives
                // 2 | 0xE0000000. The next word is the sector, e.g. 6144 / 2048 = 3.
                bpb.Write((size >> 2) | 0xE0000000);
                bpb.Write(dOff / 2048);

            }

            bpb.Close();
            bpc.Close();

        }
        static uint Repack(string path, uint offset, BinaryWriter bpc) {
            String[] filenames = Directory.GetFileSystemEntries(path);
            Array.Sort(filenames, StringComparer.OrdinalIgnoreCase);
            bpc.Write((uint)filenames.Length);
            // The offset table is skipped here and filled in after the children, whose positions
            // are unknown until written.
            uint fTableOffset = (uint)bpc.BaseStream.Position;
            bpc.BaseStream.Seek(filenames.Length * 4, SeekOrigin.Current);
            List<uint> offsets = new List<uint>();
            for (int i = 0; i < filenames.Length; i++) {
                // Offsets count from the block's count field, not from the file start.
                offsets.Add((uint)bpc.BaseStream.Position - offset);
                if (Directory.Exists(filenames[i])) {
                    Repack(filenames[i], (uint)bpc.BaseStream.Position, bpc);
                }
                else {
                    BinaryReader reader = new BinaryReader(File.OpenRead(filenames[i]));
                    bpc.Write(reader.ReadBytes((int)reader.BaseStream.Length));
                    reader.Close();
                }
            }
            bpc.BaseStream.Seek(fTableOffset, SeekOrigin.Begin);
            for (int i = 0; i < offsets.Count; i++) {
                bpc.Write(offsets[i]);
            }
            bpc.BaseStream.Seek(0, SeekOrigin.End);
            // Seeking back to the end first makes the size cover the count, the table and all
            // children.
            return (uint)bpc.BaseStream.Position - offset;
        }
    }
}
