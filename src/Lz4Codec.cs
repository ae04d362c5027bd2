/// <summary>
/// LZ4 block format: each sequence is a token (high nibble literal count, low nibble match
/// length minus 4, 15 meaning "more length bytes follow"), the literals, then a 2-byte
/// little-endian offset back into the output. The last 5 bytes of a block are always literals
/// and the last match starts at least 12 bytes before the end.
/// </summary>
internal static partial class Lz4Codec
{
    private const int MinMatch = 4;
    private const int LastLiterals = 5;
    private const int MatchFindLimit = 12;
    private const int MaxDistance = 65535;
    private const int HashLog = 12;
    private const int HashLogSmall = 13;
    private const int HashLogChain = 15;
    private const int MaxChainAttempts = 256;

    private unsafe delegate int PinnedBlock(byte* s, byte* d, int ic, int oc);

    public static unsafe int Compress(byte[] s, int i, int ic, byte[] d, int o, int oc)
    {
        return CompressPinned(s, i, ic, d, o, oc, Compress);
    }

    public static unsafe int Decompress(byte[] s, int i, int ic, byte[] d, int o, int oc, bool knownOutputLength)
    {
        return RunPinned(s, i, ic, d, o, oc, (ps, pd, n, m) => Decompress(ps, n, pd, m, knownOutputLength));
    }

    public static unsafe int CompressWide(byte[] s, int i, int ic, byte[] d, int o, int oc)
    {
        return CompressPinned(s, i, ic, d, o, oc, CompressWide);
    }

    public static unsafe int DecompressWide(byte[] s, int i, int ic, byte[] d, int o, int oc, bool knownOutputLength)
    {
        return RunPinned(s, i, ic, d, o, oc, (ps, pd, n, m) => DecompressWide(ps, n, pd, m, knownOutputLength));
    }

    public static unsafe int CompressHC(byte[] s, int i, int ic, byte[] d, int o, int oc)
    {
        return CompressPinned(s, i, ic, d, o, oc, CompressHC);
    }

    public static unsafe int CompressHCWide(byte[] s, int i, int ic, byte[] d, int o, int oc)
    {
        return CompressPinned(s, i, ic, d, o, oc, CompressHCWide);
    }

    /// <summary>Checks the ranges, pins both arrays and runs block on them; an empty input gives 0.</summary>
    private static unsafe int RunPinned(byte[] s, int i, int ic, byte[] d, int o, int oc, PinnedBlock block)
    {
        ValidateBuffers(s, i, ref ic, d, o, ref oc);
        if (ic == 0) return 0;

        fixed (byte* ps = s)
        fixed (byte* pd = d)
        {
            return block(ps + i, pd + o, ic, oc);
        }
    }

    /// <summary>RunPinned for a compressor, which returns 0 when the output is full; that becomes -1.</summary>
    private static unsafe int CompressPinned(byte[] s, int i, int ic, byte[] d, int o, int oc, PinnedBlock compress)
    {
        return RunPinned(s, i, ic, d, o, oc, (ps, pd, n, m) =>
        {
            var r = compress(ps, pd, n, m);
            return r > 0 ? r : -1;
        });
    }

    private static unsafe uint Hash(byte* p, int bits)
    {
        return (*(uint*)p * 2654435761u) >> (32 - bits);
    }

    /// <summary>Number of equal bytes at p and r, counting no further than limit.</summary>
    private static unsafe int CountMatch(byte* p, byte* r, byte* limit)
    {
        byte* start = p;
        while (p + 4 <= limit && *(uint*)p == *(uint*)r)
        {
            p += 4;
            r += 4;
        }
        while (p < limit && *p == *r)
        {
            p++;
            r++;
        }
        return (int)(p - start);
    }

    /// <summary>
    /// Extends a 4-byte match at ip backwards (not past anchor or the input start), measures
    /// it forwards up to matchlimit and writes it as one sequence. Nonzero means the output is full.
    /// </summary>
    private static unsafe int EncodeFoundMatch(ref byte* ip, ref byte* oi, ref byte* anchor, byte* r, byte* start, byte* matchlimit, byte* olim)
    {
        while (ip > anchor && r > start && ip[-1] == r[-1])
        {
            ip--;
            r--;
        }
        int ml = MinMatch + CountMatch(ip + MinMatch, r + MinMatch, matchlimit);
        return EncodeSequence(ref ip, ref oi, ref anchor, ml, r, olim);
    }

    /// <summary>Writes the closing literal run; returns the block length, or 0 when the output is full.</summary>
    private static unsafe int EncodeLastLiterals(byte* anchor, byte* iend, byte* o, byte* oi, byte* olim)
    {
        int l = (int)(iend - anchor);
        if (olim - oi < 1 + l + (l >= 15 ? (l - 15) / 255 + 1 : 0)) return 0;

        if (l >= 15)
        {
            *oi++ = 15 << 4;
            int rest = l - 15;
            for (; rest >= 255; rest -= 255)
                *oi++ = 255;
            *oi++ = (byte)rest;
        }
        else *oi++ = (byte)(l << 4);

        CopyBytes(anchor, oi, l);
        oi += l;
        return (int)(oi - o);
    }

    /// <summary>Inputs shorter than 64 KB + 11: every hashed position fits the 16-bit table entries.</summary>
    private static unsafe int CompressSmall(ushort* t, byte* i, byte* o, int ic, int oc)
    {
        byte* ip = i + 1;
        byte* anchor = i;
        byte* iend = i + ic;
        byte* mflimit = iend - MatchFindLimit;
        byte* matchlimit = iend - LastLiterals;
        byte* oi = o;
        byte* olim = o + oc;
        int misses = 0;

        // Entries start at 0, which is position 0 itself; matches are always verified.
        while (ip < mflimit)
        {
            uint h = Hash(ip, HashLogSmall);
            byte* r = i + t[h];
            t[h] = (ushort)(ip - i);

            if (*(uint*)r != *(uint*)ip)
            {
                ip += 1 + (misses++ >> 6);
                continue;
            }

            misses = 0;
            if (EncodeFoundMatch(ref ip, ref oi, ref anchor, r, i, matchlimit, olim) != 0) return 0;
        }

        return EncodeLastLiterals(anchor, iend, o, oi, olim);
    }

    private static unsafe int CompressSmallWide(ushort* t, byte* i, byte* o, int ic, int oc)
    {
        return CompressSmall(t, i, o, ic, oc);
    }

    /// <summary>
    /// The same as CompressLargeWide: the table of 4096 pointers serves as a table of 4096 offsets
    /// from i (a pointer is at least 4 bytes wide, and the table starts zeroed).
    /// </summary>
    private static unsafe int CompressLarge(byte** t, byte* i, byte* o, int ic, int oc)
    {
        return CompressLargeWide((uint*)t, i, o, ic, oc);
    }

    private static unsafe int CompressLargeWide(uint* t, byte* i, byte* o, int ic, int oc)
    {
        byte* ip = i + 1;
        byte* anchor = i;
        byte* iend = i + ic;
        byte* mflimit = iend - MatchFindLimit;
        byte* matchlimit = iend - LastLiterals;
        byte* oi = o;
        byte* olim = o + oc;
        int misses = 0;

        // Entries start at 0, which is position 0 itself; matches are always verified.
        while (ip < mflimit)
        {
            uint h = Hash(ip, HashLog);
            byte* r = i + t[h];
            t[h] = (uint)(ip - i);

            if (ip - r > MaxDistance || *(uint*)r != *(uint*)ip)
            {
                ip += 1 + (misses++ >> 6);
                continue;
            }

            misses = 0;
            if (EncodeFoundMatch(ref ip, ref oi, ref anchor, r, i, matchlimit, olim) != 0) return 0;
        }

        return EncodeLastLiterals(anchor, iend, o, oi, olim);
    }

    /// <summary>
    /// Writes the literals from anchor to ip and a match of ml bytes at matchRef, then moves ip
    /// and anchor past the match. Returns nonzero when the sequence does not fit before olim.
    /// </summary>
    private static unsafe int EncodeSequence(ref byte* ip, ref byte* oi, ref byte* anchor, int ml, byte* matchRef, byte* olim)
    {
        int lit = (int)(ip - anchor);
        int mlCode = ml - MinMatch;
        long need = 1 + lit + (lit >= 15 ? (lit - 15) / 255 + 1 : 0)
            + 2 + (mlCode >= 15 ? (mlCode - 15) / 255 + 1 : 0);
        if (olim - oi < need) return 1;

        byte* token = oi++;
        if (lit >= 15)
        {
            *token = 15 << 4;
            int rest = lit - 15;
            for (; rest >= 255; rest -= 255)
                *oi++ = 255;
            *oi++ = (byte)rest;
        }
        else *token = (byte)(lit << 4);

        CopyBytes(anchor, oi, lit);
        oi += lit;

        int offset = (int)(ip - matchRef);
        *oi++ = (byte)offset;
        *oi++ = (byte)(offset >> 8);

        if (mlCode >= 15)
        {
            *token |= 15;
            int rest = mlCode - 15;
            for (; rest >= 255; rest -= 255)
                *oi++ = 255;
            *oi++ = (byte)rest;
        }
        else *token |= (byte)mlCode;

        ip += ml;
        anchor = ip;
        return 0;
    }

    private static unsafe int EncodeSequenceWide(ref byte* ip, ref byte* oi, ref byte* anchor, int ml, byte* matchRef, byte* olim)
    {
        return EncodeSequence(ref ip, ref oi, ref anchor, ml, matchRef, olim);
    }

    /// <summary>
    /// Hash chains over the 64 KB window: HashTable holds the newest position (offset from
    /// BufferStart, -1 for none) per hash, ChainTable the distance from each position to the
    /// previous one with the same hash (65535 for none). Everything below BufferEnd is indexed.
    /// </summary>
    private static unsafe HashState CreateHashState(byte* ip)
    {
        var state = new HashState
        {
            BufferStart = ip,
            BufferEnd = ip,
            HashTable = new int[1 << HashLogChain],
            ChainTable = new ushort[MaxDistance + 1]
        };

        for (int k = 0; k < state.HashTable.Length; k++)
            state.HashTable[k] = -1;

        return state;
    }

    private static unsafe void InsertUpTo(HashState hasht, byte* ip)
    {
        byte* start = hasht.BufferStart;
        for (byte* p = hasht.BufferEnd; p < ip; p++)
        {
            int pos = (int)(p - start);
            uint h = Hash(p, HashLogChain);
            int prev = hasht.HashTable[h];
            int delta = prev < 0 || pos - prev > MaxDistance ? MaxDistance : pos - prev;
            hasht.ChainTable[pos & MaxDistance] = (ushort)delta;
            hasht.HashTable[h] = pos;
        }

        if (ip > hasht.BufferEnd) hasht.BufferEnd = ip;
    }

    /// <summary>Longest earlier match at ip within the window (0 if none); matchRef gets its start.</summary>
    private static unsafe int FindBestMatch(HashState hasht, byte* ip, byte* matchlimit, ref byte* matchRef)
    {
        InsertUpTo(hasht, ip);

        byte* start = hasht.BufferStart;
        int pos = (int)(ip - start);
        int best = 0;
        int attempts = MaxChainAttempts;

        for (int cand = hasht.HashTable[Hash(ip, HashLogChain)];
            cand >= 0 && pos - cand <= MaxDistance && attempts > 0;
            cand -= hasht.ChainTable[cand & MaxDistance])
        {
            if (cand >= pos) continue; // indexed ahead of ip by an earlier, further search

            attempts--;
            byte* r = start + cand;
            if (*(uint*)r != *(uint*)ip) continue;

            int len = MinMatch + CountMatch(ip + MinMatch, r + MinMatch, matchlimit);
            if (len > best)
            {
                best = len;
                matchRef = r;
            }
        }

        return best;
    }

    /// <summary>
    /// Looks for a match at ip that, extended backwards down to startLimit, is longer than
    /// longest. Returns its length and sets matchpos/startpos, or returns longest unchanged.
    /// </summary>
    private static unsafe int FindWiderMatch(HashState hasht, byte* ip, byte* startLimit, byte* matchlimit, int longest, ref byte* matchpos, ref byte* startpos)
    {
        InsertUpTo(hasht, ip);

        byte* start = hasht.BufferStart;
        int pos = (int)(ip - start);
        int maxBack = (int)(ip - startLimit);
        int best = longest;
        int attempts = MaxChainAttempts;

        for (int cand = hasht.HashTable[Hash(ip, HashLogChain)];
            cand >= 0 && pos - cand <= MaxDistance && attempts > 0;
            cand -= hasht.ChainTable[cand & MaxDistance])
        {
            if (cand >= pos) continue;

            attempts--;
            byte* r = start + cand;
            if (*(uint*)r != *(uint*)ip) continue;

            int forward = MinMatch + CountMatch(ip + MinMatch, r + MinMatch, matchlimit);
            int back = 0;
            while (back < maxBack && r - back > start && ip[-back - 1] == r[-back - 1])
                back++;

            if (forward + back > best)
            {
                best = forward + back;
                matchpos = r - back;
                startpos = ip - back;
            }
        }

        return best;
    }

    private static unsafe int FindBestMatchWide(HashState hasht, byte* ip, byte* matchlimit, ref byte* matchRef)
    {
        return FindBestMatch(hasht, ip, matchlimit, ref matchRef);
    }

    private static unsafe int FindWiderMatchWide(HashState hasht, byte* ip, byte* startLimit, byte* matchlimit, int longest, ref byte* matchpos, ref byte* startpos)
    {
        return FindWiderMatch(hasht, ip, startLimit, matchlimit, longest, ref matchpos, ref startpos);
    }

    /// <summary>Copies a match of ml bytes from offset bytes back; the source may overlap the target.</summary>
    private static unsafe void CopyMatch(byte* op, int offset, int ml)
    {
        byte* r = op - offset;
        if (offset == 1)
        {
            FillBytes(op, ml, *r);
        }
        else if (offset >= 8)
        {
            // CopyBytes moves at most 8 bytes at a time, all of them already written.
            CopyBytes(r, op, ml);
        }
        else
        {
            for (int k = 0; k < ml; k++)
                op[k] = r[k];
        }
    }

    /// <summary>
    /// Decodes a block whose output is exactly oc bytes long. The input length is not known
    /// here, so the input is read as far as the block says; returns the number of input bytes
    /// read, or a negative number when the block does not fit the output.
    /// </summary>
    private static unsafe int DecompressKnownSize(byte* i, byte* o, int oc)
    {
        byte* ip = i;
        byte* op = o;
        byte* oend = o + oc;

        while (true)
        {
            int token = *ip++;

            int lit = token >> 4;
            if (lit == 15)
            {
                int b;
                do
                {
                    b = *ip++;
                    lit += b;
                    if (lit > oend - op) return -1;
                } while (b == 255);
            }
            if (lit > oend - op) return -1;

            CopyBytes(ip, op, lit);
            ip += lit;
            op += lit;

            if (op == oend) return (int)(ip - i);

            int offset = ip[0] | (ip[1] << 8);
            ip += 2;
            if (offset == 0 || offset > op - o) return -1;

            int ml = token & 15;
            if (ml == 15)
            {
                int b;
                do
                {
                    b = *ip++;
                    ml += b;
                    if (ml > oend - op) return -1;
                } while (b == 255);
            }
            ml += MinMatch;

            // The last bytes of a block are literals, so no match may reach into them.
            if (ml > oend - op - LastLiterals) return -1;

            CopyMatch(op, offset, ml);
            op += ml;
        }
    }

    /// <summary>
    /// Decodes a block of exactly ic input bytes into at most oc output bytes. Returns the
    /// number of bytes written, or a negative number for a malformed block or a too small output.
    /// </summary>
    private static unsafe int DecompressBounded(byte* i, byte* o, int ic, int oc)
    {
        byte* ip = i;
        byte* iend = i + ic;
        byte* op = o;
        byte* oend = o + oc;

        while (true)
        {
            if (ip >= iend) return -1;
            int token = *ip++;

            int lit = token >> 4;
            if (lit == 15)
            {
                int b;
                do
                {
                    if (ip >= iend) return -1;
                    b = *ip++;
                    lit += b;
                    if (lit > iend - ip) return -1;
                } while (b == 255);
            }
            if (lit > iend - ip || lit > oend - op) return -1;

            CopyBytes(ip, op, lit);
            ip += lit;
            op += lit;

            // The block ends with a sequence of literals only.
            if (ip == iend) return (int)(op - o);

            if (iend - ip < 2) return -1;
            int offset = ip[0] | (ip[1] << 8);
            ip += 2;
            if (offset == 0 || offset > op - o) return -1;

            int ml = token & 15;
            if (ml == 15)
            {
                int b;
                do
                {
                    if (ip >= iend) return -1;
                    b = *ip++;
                    ml += b;
                    if (ml > oend - op) return -1;
                } while (b == 255);
            }
            ml += MinMatch;
            if (ml > oend - op) return -1;

            CopyMatch(op, offset, ml);
            op += ml;
        }
    }

    private static unsafe int DecompressKnownSizeWide(byte* i, byte* o, int oc)
    {
        return DecompressKnownSize(i, o, oc);
    }

    private static unsafe int DecompressBoundedWide(byte* i, byte* o, int ic, int oc)
    {
        return DecompressBounded(i, o, ic, oc);
    }
}
