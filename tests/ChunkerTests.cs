/*
 * Checks Chunker.Split, which yields pieces with an offset, a size and a SHA-256 hash. Each test
 * writes its bytes to a temporary file and splits it. The tests check three things: the pieces
 * cover the file within the size limits, the cut points follow the content, and data with no
 * content cuts falls back to Max-sized pieces.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Lornelio.Launcher;
using Xunit;

namespace Lornelio.Launcher.Tests
{
    public class ChunkerTests
    {
        static byte[] RandomBytes(int length)
        {
            var data = new byte[length];
            // The fixed seed gives the same bytes on every run, so the piece boundaries and
            // assertions repeat.
            new Random(1234).NextBytes(data);
            return data;
        }

        static Chunker.Piece[] SplitBytes(byte[] data)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, data);
                return Chunker.Split(path).ToArray();
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Split_CoversTheFileWithHashedPiecesWithinLimits()
        {
            byte[] data = RandomBytes(5 * 1024 * 1024 + 123);
            var pieces = SplitBytes(data);

            long next = 0;
            using (var sha = SHA256.Create())
            {
                for (int i = 0; i < pieces.Length; i++)
                {
                    var p = pieces[i];
                    Assert.Equal(next, p.offset);
                    // Only the last piece is exempt from Min, since it holds whatever bytes
                    // remain.
                    if (i < pieces.Length - 1)
                        Assert.InRange(p.size, Chunker.Min, Chunker.Max);
                    // Hashes are compared as lowercase hex without dashes.
                    string expected = BitConverter.ToString(
                        sha.ComputeHash(data, (int)p.offset, p.size)).Replace("-", "").ToLowerInvariant();
                    Assert.Equal(expected, p.hash);
                    next += p.size;
                }
            }
            // Together with the offset check, this proves the pieces have no gaps or overlaps.
            Assert.Equal(data.Length, next);
        }

        [Fact]
        public void Split_InsertAtFront_ChangesOnlyTheFirstPiece()
        {
            byte[] data = RandomBytes(5 * 1024 * 1024);
            byte[] prefix = new byte[300];
            new Random(99).NextBytes(prefix);
            byte[] shifted = prefix.Concat(data).ToArray();

            var before = SplitBytes(data).Select(p => p.hash).ToArray();
            var after = SplitBytes(shifted).Select(p => p.hash).ToArray();

            // More than four pieces makes the comparison from the second piece onward meaningful.
            Assert.True(before.Length > 4);
            Assert.NotEqual(before[0], after[0]);
            // Cut points must fall back into step after the 300-byte prefix, so every hash after
            // the first matches.
            Assert.Equal(before.Skip(1), after.Skip(1));
        }

        [Fact]
        public void Split_WithoutContentCuts_CutsAtMaxAndKeepsTheTail()
        {
            // For example, 3 × Max + 10 bytes give Max, Max, Max, then a 10-byte tail that is kept
            // even though it is below Min.
            var pieces = SplitBytes(new byte[3 * Chunker.Max + 10]);

            Assert.Equal(new[] { Chunker.Max, Chunker.Max, Chunker.Max, 10 },
                pieces.Select(p => p.size));
            Assert.Empty(SplitBytes(new byte[0]));
        }
    }
}
