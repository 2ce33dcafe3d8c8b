using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Lornelio.Launcher
{
    /// <summary>
    /// Divide um arquivo em pedaços de conteúdo próprio, com fronteiras pela
    /// sequência de bytes (FastCDC) e não por posição fixa.
    ///
    /// Com tamanho fixo, inserir ou apagar qualquer coisa no começo desloca TODAS
    /// as fronteiras depois dela, e o arquivo inteiro é reenviado. Com fronteiras
    /// pelo conteúdo, um pedaço novo só anda o que precisa; o resto é igual ao
    /// publicado e não baixa de novo.
    ///
    /// Limites (64 KB a 1 MB) fixos: com mínimo e máximo declarados, gerador e
    /// cliente chegam ao mesmo lugar sem precisar trocar essa configuração.
    /// </summary>
    public static class Chunker
    {
        public struct Piece
        {
            public long offset;
            public int size;
            public string hash;
        }

        public const int Min = 64 * 1024;
        public const int Avg = 256 * 1024;
        public const int Max = 1024 * 1024;

        // 20 bits no rolling: pedaço longe do corte segue igual mesmo se o vizinho
        // mudar, e é por isso que só o trecho novo gera pedaço novo.
        const ulong MaskS = (1UL << 20) - 1;
        /// <summary>
        /// The looser 16-bit mask after Avg makes a cut more likely, pulling sizes back toward the
        /// average before Max.
        /// </summary>
        const ulong MaskL = (1UL << 16) - 1;

        static readonly ulong[] Gear = BuildGear();

        static ulong[] BuildGear()
        {
            // 256 valores fixos; alterar um bit que seja quebra a compatibilidade
            // com tudo já publicado, então é congelado aqui.
            var g = new ulong[256];
            // Seed and constants must stay fixed: any change shifts every boundary and invalidates
            // all published hashes.
            ulong x = 0x46524F5354UL;
            for (int i = 0; i < 256; i++)
            {
                x += 0x9E3779B97F4A7C15UL;
                ulong z = x;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                g[i] = z ^ (z >> 31);
            }
            return g;
        }

        /// <summary>Onde corta o próximo pedaço: tamanho até aqui.</summary>
        public static int Cut(byte[] buf, int start, int len)
        {
            // A remainder of at most Min bytes becomes one final piece, so only the last piece can
            // be smaller than Min.
            if (len <= Min) return len;          // resto mais curto que o mínimo
            int n = Math.Min(len, Max);
            ulong h = 0;
            // Hashing starts at Min, so bytes before it never influence the cut; no piece is cut
            // shorter than Min except the tail.
            int i = Min;                         // do tamanho mínimo em diante
            int normal = Math.Min(Avg, n);       // antes do tamanho normal: máscara rigorosa
            for (; i < normal; i++)
            {
                // Shifting left by one per byte means after 64 bytes earlier bytes fall off, so
                // the cut depends only on a local window.
                h = (h << 1) + Gear[buf[start + i]];
                if ((h & MaskS) == 0) return i + 1;
            }
            for (; i < n; i++)
            {
                h = (h << 1) + Gear[buf[start + i]];
                if ((h & MaskL) == 0) return i + 1;
            }
            // Forced cut at Max (or at len if shorter); e.g. 3 MB of bytes that never match gives
            // 1 MB pieces.
            return n;                            // chegou no máximo sem achar corte
        }

        /// <summary>
        /// Divide num fluxo so — nunca carrega o arquivo todo na memoria.
        /// </summary>
        public static List<Piece> Split(string path, Action<long> progress = null)
        {
            var list = new List<Piece>();
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.Read, Max))
            {
                // Twice Max so the refill below can top up to at least Max while a full piece is
                // still pending.
                byte[] buf = new byte[2 * Max];           // > Max (1 MB)
                int have = 0;                              // bytes validos em buf
                long offset = 0;
                bool eof = false;
                using (var sha = SHA256.Create())
                {
                    while (true)
                    {
                        // Keeps reading until at least Max bytes are buffered or the file ends, so
                        // Cut always sees a full window except at the tail.
                        if (!eof && have < Max)
                        {
                            int got = fs.Read(buf, have, buf.Length - have);
                            if (got <= 0) eof = true; else have += got;
                            continue;
                        }
                        // An empty file yields an empty list.
                        if (have == 0) break;
                        int size = Cut(buf, 0, have);
                        string hash = Hex(sha.ComputeHash(buf, 0, size));
                        list.Add(new Piece { offset = offset, size = size, hash = hash });
                        offset += size;
                        if (progress != null) progress(size);
                        // Moves the unconsumed tail to the front so offsets in buf stay zero-based
                        // for Cut.
                        Buffer.BlockCopy(buf, size, buf, 0, have - size);
                        have -= size;
                    }
                }
            }
            return list;
        }

        public static string Hex(byte[] b)
        {
            var c = new char[b.Length * 2];
            for (int i = 0; i < b.Length; i++)
            {
                // Lowercase hex, two characters per byte; a 32-byte SHA-256 gives 64 characters.
                c[2 * i] = "0123456789abcdef"[b[i] >> 4];
                c[2 * i + 1] = "0123456789abcdef"[b[i] & 15];
            }
            return new string(c);
        }
    }
}
