internal static partial class Lz4Codec
{
    /// <summary>
    /// Four int tables held by the partial class and shared by all calls.
    /// </summary>
    private static readonly int[] LookupTableA;
    private static readonly int[] LookupTableB;
    private static readonly int[] LookupTableC;
    private static readonly int[] LookupTableD;

    /// <summary>
    /// Worst-case output size: the input length plus one byte per 255 input bytes plus 16 bytes of
    /// slack. For 1000 bytes that is 1000 + 8 + 3 + 8 = 1019. The array overloads size their
    /// scratch buffer with this value.
    /// </summary>
    public static int GetMaxCompressedLength(int lengthSpace)
    {
        var result = lengthSpace + 8 + lengthSpace / 255 + 8;
        return result;
    }

    /// <summary>
    /// Normalizes and checks an input range of s and an output range of d. Both counts are passed
    /// by ref, so the caller sees the resolved values.
    /// </summary>
    internal static void ValidateBuffers(
        byte[] s, int i, ref int ic,
        byte[] d, int o, ref int oc)
    {
        // A negative input count means everything from i to the end of s.
        if (ic < 0) ic = s.Length - i;
        // Empty input needs no output, so oc becomes 0 and the remaining checks are skipped.
        if (ic == 0) { oc = 0; return; }

        if (s == null) throw new System.ArgumentNullException(StringTable.Resolve(1922804159));
        if (i < 0 || i + ic > s.Length) throw new System.ArgumentException(StringTable.Resolve(1922804148));
        // A negative output count likewise means the rest of d after o.
        if (oc < 0) oc = d.Length - o;

        if (d == null) throw new System.ArgumentNullException(StringTable.Resolve(1922804214));
        if (o < 0 || o + oc > d.Length) throw new System.ArgumentException(StringTable.Resolve(1922804203));
    }

    /// <summary>
    /// Copies l bytes with unaligned 8-byte stores, then at most one 4-, one 2- and one 1-byte
    /// store for the tail. For l = 15 that is 8 + 4 + 2 + 1. A length of zero or less copies
    /// nothing.
    /// </summary>
    private static unsafe void CopyBytes(byte* i, byte* o, int l)
    {
        for (; l >= 8; l -= 8)
        {
            *(ulong*)o = *(ulong*)i;
            o += 8;
            i += 8;
        }
        if (l >= 4)
        {
            *(uint*)o = *(uint*)i;
            o += 4;
            i += 4;
            l -= 4;
        }
        if (l >= 2)
        {
            *(ushort*)o = *(ushort*)i;
            o += 2;
            i += 2;
            l -= 2;
        }
        if (l >= 1)
        {
            *o = *i;
        }
    }

    private static unsafe void FillBytes(byte* o, int l, byte c)
    {
        if (l >= 8)
        {
            ulong v = (ulong)c;

            // Each OR doubles the number of copies of c held in v: two, then four, then eight. One
            // ulong store then writes eight copies at once.
            v |= v << 8;
            v |= v << 16;
            v |= v << 32;

            while (l >= 8)
            {
                *(ulong*)o = v;
                o += 8;
                l -= 8;
            }
        }

        // Writes the last 0 to 7 bytes, or every byte when l started below 8.
        while (l-- > 0)
        {
            *o++ = c;
        }
    }

    /// <summary>
    /// Inputs shorter than 65547 bytes use a table of 8192 ushort entries, and longer inputs a
    /// table of 4096 byte pointers. The table stays pinned only for the duration of the compressing
    /// call, whose result is returned unchanged.
    /// </summary>
    public static unsafe int Compress(byte* i, byte* o, int ic, int oc)
    {
        if (ic < 65547)
        {
            fixed (ushort* t = new ushort[8192])
            {
                return CompressSmall(t, i, o, ic, oc);
            }
        }

        fixed (byte** t = new byte*[4096])
        {
            return CompressLarge(t, i, o, ic, oc);
        }
    }

    /// <summary>
    /// Compresses l bytes of s starting at i into a new array of exactly the compressed size. A
    /// negative l means the rest of s.
    /// </summary>
    public static byte[] Compress(byte[] s, int i, int l)
    {
        if (l < 0) l = s.Length - i;
        if (s == null) throw new System.ArgumentNullException(StringTable.Resolve(1922803754));
        if (i < 0 || i + l > s.Length) throw new System.ArgumentException(StringTable.Resolve(1922804148));

        var maxSize = GetMaxCompressedLength(l);
        var res = new byte[maxSize];

        var size = Compress(s, i, l, res, 0, res.Length);

        // When the output fills the worst-case buffer exactly, that buffer is returned without a
        // copy.
        if (size == res.Length)
        {
            return res;
        }

        // A negative size becomes an InvalidOperationException. Otherwise the used prefix is
        // copied into an array of exact length.
        if (size < 0) throw new System.InvalidOperationException(StringTable.Resolve(1922803743));

        var r = new byte[size];
        System.Buffer.BlockCopy(res, 0, r, 0, size);
        return r;
    }

    /// <summary>
    /// With thrw set, oc is taken as the exact decompressed size, and the decoder's return must
    /// equal l, the compressed length. On success the method returns oc. Without thrw, the bounded
    /// decoder is limited by both l and oc, and its non-negative return is passed through.
    /// </summary>
    public static unsafe int Decompress(byte* i, int l, byte* o, int oc, bool thrw)
    {
        if (thrw)
        {
            var result = DecompressKnownSize(i, o, oc);

            if (result != l) {
                throw new System.ArgumentException(StringTable.Resolve(1922803834));
            }
            return oc;
        }

        var r = DecompressBounded(i, o, l, oc);

        // A negative return from the bounded decoder means the input could not be decoded within
        // the limits.
        if (r < 0) throw new System.ArgumentException(StringTable.Resolve(1922803834));
        return r;
    }

    /// <summary>
    /// Allocates exactly uncompresesdSize bytes and decodes in exact-size mode. The compressed
    /// range must therefore match that size and the compressed length.
    /// </summary>
    public static byte[] Decompress(byte[] s, int i, int l, int uncompresesdSize)
    {
        if (l < 0) l = s.Length - i;
        if (s == null) throw new System.ArgumentNullException(StringTable.Resolve(1922803898));
        if (i < 0 || i + l > s.Length) throw new System.ArgumentException(StringTable.Resolve(1922804148));

        var r = new byte[uncompresesdSize];

        // Exact-size mode returns the requested size on success, so any other value is treated as
        // malformed input.
        if (Decompress(s, i, l, r, 0, uncompresesdSize, true) != uncompresesdSize)
        {
            throw new System.ArgumentException(StringTable.Resolve(1922803887));
        }

        return r;
    }

    /// <summary>
    /// Same size split as Compress, but the large-input path uses a table of 4096 uint values
    /// instead of pointers.
    /// </summary>
    public static unsafe int CompressWide(byte* i, byte* o, int ic, int oc)
    {
        if (ic < 65547)
        {
            fixed (ushort* t = new ushort[8192])
            {
                return CompressSmallWide(t, i, o, ic, oc);
            }
        }

        fixed (uint* t = new uint[4096])
        {
            return CompressLargeWide(t, i, o, ic, oc);
        }
    }

    /// <summary>
    /// Same sizing, trimming and error handling as the array Compress, routed through the Wide
    /// routines.
    /// </summary>
    public static byte[] CompressWide(byte[] s, int i, int l)
    {
        if (l < 0) l = s.Length - i;
        if (s == null) throw new System.ArgumentNullException(StringTable.Resolve(1922803855));
        if (i < 0 || i + l > s.Length) throw new System.ArgumentException(StringTable.Resolve(1922804148));

        var maxSize = GetMaxCompressedLength(l);
        var res = new byte[maxSize];

        var size = CompressWide(s, i, l, res, 0, res.Length);

        if (size == res.Length)
        {
            return res;
        }

        if (size < 0) throw new System.InvalidOperationException(StringTable.Resolve(1922803743));

        var r = new byte[size];
        System.Buffer.BlockCopy(res, 0, r, 0, size);
        return r;
    }

    /// <summary>
    /// Mirrors Decompress. Exact-size mode requires the decoder's return to equal ic and then
    /// reports oc, while bounded mode passes through a non-negative result.
    /// </summary>
    public static unsafe int DecompressWide(
        byte* i, int ic,
        byte* o, int oc, bool thrw)
    {
        if (thrw)
        {
            var sz = DecompressKnownSizeWide(i, o, oc);
            if (sz != ic) throw new System.ArgumentException(StringTable.Resolve(1922803834));
            return oc;
        }
        else
        {
            var r = DecompressBoundedWide(i, o, ic, oc);
            if (r < 0) throw new System.ArgumentException(StringTable.Resolve(1922803834));
            return r;
        }
    }

    /// <summary>
    /// Decodes into a new array of exactly uncompresesdSize bytes, using exact-size mode.
    /// </summary>
    public static byte[] DecompressWide(byte[] s, int i, int l, int uncompresesdSize)
    {
        if (l < 0) l = s.Length - i;
        if (s == null) throw new System.ArgumentNullException(StringTable.Resolve(1922803844));
        if (i < 0 || i + l > s.Length) throw new System.ArgumentException(StringTable.Resolve(1922804148));

        var res = new byte[uncompresesdSize];

        if (DecompressWide(s, i, l, res, 0, uncompresesdSize, true) != uncompresesdSize)
        {
            throw new System.ArgumentException(StringTable.Resolve(1922803887));
        }

        return res;
    }

    /// <summary>
    /// Builds a hash state from the input start, then runs the match-selecting loop with it,
    /// returning that loop's result.
    /// </summary>
    static unsafe int CompressHC(byte* i, byte* o, int ic, int oc)
    {
        var ip = i;
        var iu = CreateHashState(ip);

        return CompressWithHashState(iu, i, o, ic, oc);
    }

    public static byte[] CompressHC(byte[] i, int p, int l)
    {
        // A zero length returns an empty array before any buffer is allocated.
        if (l == 0) return new byte[0];

        var mx = GetMaxCompressedLength(l);
        var ip = new byte[mx];


        var ol = CompressHC(i, p, l, ip, 0, mx);

        if (ol < 0) throw new System.ArgumentException(StringTable.Resolve(1922803961));

        // Copies only when the compressed data is shorter than the worst-case buffer.
        if (ol != mx)
        {
            var op = new byte[ol];
            System.Buffer.BlockCopy(ip, 0, op, 0, ol);
            ip = op;
        }

        return ip;
    }

    /// <summary>
    /// Same as CompressHC, but the loop uses the Wide match finders and encoder.
    /// </summary>
    static unsafe int CompressHCWide(byte* i, byte* o, int ic, int oc)
    {
        var ip = i;
        var iu = CreateHashState(ip);

        return CompressWithHashStateWide(iu, i, o, ic, oc);
    }

    public static byte[] CompressHCWide(byte[] i, int p, int l)
    {
        // Empty input returns an empty array, as in CompressHC.
        if (l == 0) return new byte[0];

        var mx = GetMaxCompressedLength(l);
        var ip = new byte[mx];


        var ol = CompressHCWide(i, p, l, ip, 0, mx);

        if (ol < 0) throw new System.ArgumentException(StringTable.Resolve(1922803961));

        if (ol != mx)
        {
            var op = new byte[ol];
            System.Buffer.BlockCopy(ip, 0, op, 0, ol);
            ip = op;
        }

        return ip;
    }

    /// <summary>
    /// For each position the loop finds a match, then looks for up to two later, overlapping
    /// matches that reach further. It trims the earlier matches so the emitted sequences never
    /// overlap, then writes them. The result is the number of bytes written, or 0 when any sequence
    /// or the final literal run would pass the output limit.
    /// </summary>
    private static unsafe int CompressWithHashState(HashState hasht
        , byte* I
        , byte* o
        , int il
        , int hl) // I - input, o - output, il - input length, hl - (maximum) output length
    {
        byte* ip = I;
        byte* anchor = ip;
        byte* iend = ip + il;
        // No match may start in the last 12 bytes or run into the last 5, so the block always ends
        // with literals.
        byte* mflimit = iend - 12;
        byte* matchlimit = iend - 5;
        byte* oi = o;
        byte* olim = oi + hl;

        byte* matchRef = null;
        byte* start2 = null;
        byte* ref2 = null;
        byte* start3 = null;
        byte* ref3 = null;
        int ml, ml2, ml3;

        // The first byte is never a match start and is left as a literal.
        ip++;
        while (ip < mflimit)
        {
            ml = FindBestMatch(hasht, ip, matchlimit, ref matchRef);

            // With no match here, the byte stays pending as a literal between anchor and ip.
            if (ml == 0)
            {
                ip++;
                continue;
            }

            // Kept so that a later candidate overlapping this match can fall back to it.
            byte* startOld = ip;
            byte* refOld = matchRef;
            int mlOld = ml;

            while (true)
            {
                // Searches for a longer match that starts after ip. When the current match already
                // reaches mflimit there is no room to search, and ml2 = ml means no better
                // candidate was found.
                ml2 = (ip + ml < mflimit)
                    ? FindWiderMatch(hasht, ip + ml - 2, ip + 1, matchlimit, ml, ref ref2, ref start2)
                    : ml;

                if (ml2 == ml)
                {
                    // A nonzero return from EncodeSequence aborts the whole call with 0, here and
                    // at every later call.
                    if (EncodeSequence(ref ip, ref oi, ref anchor, ml, matchRef, olim) != 0) return 0;
                }
                else
                {
                    // If the new candidate starts inside the saved older match, the older match is
                    // restored as the current one.
                    if (startOld < ip && start2 < ip + mlOld)
                    {
                        ip = startOld;
                        matchRef = refOld;
                        ml = mlOld;
                    }
                    // A candidate starting fewer than 3 bytes after ip simply replaces the current
                    // match, and the search repeats from it.
                    if (start2 - ip < 3)
                    {
                        ml = ml2; ip = start2; matchRef = ref2;
                        continue;
                    }

                    bool restart = false;

                    while (true)
                    {
                        // When the second match starts within 18 bytes, the first match is capped
                        // at 18 bytes and at 4 bytes short of the second's end. The second is then
                        // shifted forward past any overlap. Example: ip 0, ml 20, start2 10, ml2
                        // 30 gives newml 18 and correction 8, so start2 becomes 18 and ml2 becomes
                        // 22.
                        if (start2 - ip < 18)
                        {
                            var newml = ml;
                            if (newml > 18) newml = 18;

                            if (ip + newml > start2 + ml2 - 4) // the last 4 bytes must be literals
                                newml = ((int)(start2 - ip)) + ml2 - 4;

                            var correction = newml - (int)(start2 - ip);

                            if (correction > 0)
                            {
                                start2 += correction;
                                ref2 += correction;
                                ml2 -= correction;
                            }
                        }

                        // Looks for a third match that begins inside the second one and reaches
                        // further.
                        ml3 = (start2 + ml2 < mflimit)
                            ? FindWiderMatch(hasht, start2 + ml2 - 3, start2, matchlimit, ml2, ref ref3, ref start3)
                            : ml2;

                        if (ml3 == ml2) // no more extensions, emit
                        {
                            if (start2 < ip + ml) ml = ((int)(start2 - ip)); // limit the length

                            // The first match, cut to end where the second starts, is written, and
                            // then the second is written from start2.
                            if (EncodeSequence(ref ip, ref oi, ref anchor, ml, matchRef, olim) != 0) return 0;

                            ip = start2;

                            if (EncodeSequence(ref ip, ref oi, ref anchor, ml2, ref2, olim) != 0) return 0;

                            break;
                        }

                        // The third match starts less than 3 bytes past the end of the first.
                        if (start3 < ip + ml + 3)
                        {
                            // The second match is trimmed to begin where the first ends, and
                            // replaced by the third if fewer than 4 bytes remain. The first is
                            // then written, and the loop restarts with the third as the current
                            // match and the second as the saved fallback.
                            if (start3 >= ip + ml)
                            {
                                if (start2 < ip + ml)
                                {
                                    var overlap = (int)(ip + ml - start2);
                                    start2 += overlap;
                                    ref2 += overlap;
                                    ml2 -= overlap;
                                    if (ml2 < 4)
                                    {
                                        start2 = start3; ref2 = ref3; ml2 = ml3;
                                    }
                                }

                                if (EncodeSequence(ref ip, ref oi, ref anchor, ml, matchRef, olim) != 0) return 0;

                                ip = start3; matchRef = ref3; ml = ml3;
                                startOld = start2; refOld = ref2; mlOld = ml2;
                                restart = true;
                                break;
                            }

                            // The third match starts inside the first, so it replaces the second
                            // and the inner loop tries again.
                            start2 = start3; ref2 = ref3; ml2 = ml3;
                        }
                        else
                        {
                            // The third match is far enough away. The first is trimmed against the
                            // second, capped as above when start2 is under 15 bytes ahead and
                            // otherwise cut at start2. It is then written, and each candidate
                            // moves down one place.
                            if (start2 < ip + ml)
                            {
                                if (start2 - ip < 15)
                                {
                                    if (ml > 18) ml = 18;
                                    if (ip + ml > start2 + ml2 - 4) // the last 4 bytes must be literals
                                        ml = ((int)(start2 - ip)) + ml2 - 4;

                                    var correction = ml - (int)(start2 - ip);

                                    if (correction > 0)
                                    {
                                        start2 += correction;
                                        ref2 += correction;
                                        ml2 -= correction;
                                    }
                                }
                                else
                                {
                                    ml = ((int)(start2 - ip)); // limit the length
                                }
                            }

                            if (EncodeSequence(ref ip, ref oi, ref anchor, ml, matchRef, olim) != 0) return 0;

                            ip = start2; matchRef = ref2; ml = ml2;
                            start2 = start3; ref2 = ref3; ml2 = ml3;
                        }
                    }

                    // Re-enters the match loop with the third match as current, skipping the break
                    // below.
                    if (restart) continue;
                }

                // Reached after sequences are written. Control returns to the main scan at the
                // updated ip.
                break;
            }
        }

        // Everything after the last match becomes one literal run. The bound counts the token
        // byte, the extra length bytes and the literals themselves.
        int l = ((int)(iend - anchor));
        if ((oi - o) + l + 1 + (l + 255 - 15) / 255 > (uint)hl) return 0;

        // A count of 15 or more puts 15 in the token's high nibble, followed by 255s and a final
        // remainder byte. For 300 literals: token 15<<4, 285 left, one 255, then 30. The bound's
        // (300 + 240) / 255 = 2 matches these two extra bytes.
        if (l >= 15)
        {
            *oi++ = (15 << 4);
            l -= 15;
            for (; l > 254; l -= 255)
                *oi++ = 255;
            *oi++ = (byte)l;
        }
        else *oi++ = ((byte)(l << 4));
        CopyBytes(
                anchor
                , oi
                , (int)(iend - anchor)
            );
        // Moves past the copied literals, so the difference from o is the total compressed size.
        oi = oi + (iend - anchor);

        return (int)(oi - o);
    }

    /// <summary>
    /// Same parse as CompressWithHashState, with every match search and sequence write going
    /// through the Wide helpers.
    /// </summary>
    private static unsafe int CompressWithHashStateWide(HashState hasht
        , byte* I
        , byte* o
        , int il
        , int hl) // I - input, o - output, il - input length, hl - (maximum) output length
    {
        byte* ip = I;
        byte* anchor = ip;
        byte* iend = ip + il;
        byte* mflimit = iend - 12;
        byte* matchlimit = iend - 5;
        byte* oi = o;
        byte* olim = oi + hl;

        byte* matchRef = null;
        byte* start2 = null;
        byte* ref2 = null;
        byte* start3 = null;
        byte* ref3 = null;
        int ml, ml2, ml3;

        ip++;
        while (ip < mflimit)
        {
            // A zero length again means no match at ip, so the scan moves on by one byte.
            ml = FindBestMatchWide(hasht, ip, matchlimit, ref matchRef);

            if (ml == 0)
            {
                ip++;
                continue;
            }

            byte* startOld = ip;
            byte* refOld = matchRef;
            int mlOld = ml;

            while (true)
            {
                ml2 = (ip + ml < mflimit)
                    ? FindWiderMatchWide(hasht, ip + ml - 2, ip + 1, matchlimit, ml, ref ref2, ref start2)
                    : ml;

                if (ml2 == ml)
                {
                    if (EncodeSequenceWide(ref ip, ref oi, ref anchor, ml, matchRef, olim) != 0) return 0;
                }
                else
                {
                    if (startOld < ip && start2 < ip + mlOld)
                    {
                        ip = startOld;
                        matchRef = refOld;
                        ml = mlOld;
                    }
                    if (start2 - ip < 3)
                    {
                        ml = ml2; ip = start2; matchRef = ref2;
                        continue;
                    }

                    bool restart = false;

                    while (true)
                    {
                        // Same 18-byte cap and forward shift of the second match as in the
                        // non-wide loop.
                        if (start2 - ip < 18)
                        {
                            var newml = ml;
                            if (newml > 18) newml = 18;

                            if (ip + newml > start2 + ml2 - 4) // the last 4 bytes must be literals
                                newml = ((int)(start2 - ip)) + ml2 - 4;

                            var correction = newml - (int)(start2 - ip);

                            if (correction > 0)
                            {
                                start2 += correction;
                                ref2 += correction;
                                ml2 -= correction;
                            }
                        }

                        ml3 = (start2 + ml2 < mflimit)
                            ? FindWiderMatchWide(hasht, start2 + ml2 - 3, start2, matchlimit, ml2, ref ref3, ref start3)
                            : ml2;

                        if (ml3 == ml2) // no more extensions, emit
                        {
                            if (start2 < ip + ml) ml = ((int)(start2 - ip)); // limit the length

                            if (EncodeSequenceWide(ref ip, ref oi, ref anchor, ml, matchRef, olim) != 0) return 0;

                            ip = start2;

                            if (EncodeSequenceWide(ref ip, ref oi, ref anchor, ml2, ref2, olim) != 0) return 0;

                            break;
                        }

                        if (start3 < ip + ml + 3)
                        {
                            if (start3 >= ip + ml)
                            {
                                if (start2 < ip + ml)
                                {
                                    var overlap = (int)(ip + ml - start2);
                                    start2 += overlap;
                                    ref2 += overlap;
                                    ml2 -= overlap;
                                    if (ml2 < 4)
                                    {
                                        start2 = start3; ref2 = ref3; ml2 = ml3;
                                    }
                                }

                                if (EncodeSequenceWide(ref ip, ref oi, ref anchor, ml, matchRef, olim) != 0) return 0;

                                ip = start3; matchRef = ref3; ml = ml3;
                                startOld = start2; refOld = ref2; mlOld = ml2;
                                restart = true;
                                break;
                            }

                            start2 = start3; ref2 = ref3; ml2 = ml3;
                        }
                        else
                        {
                            if (start2 < ip + ml)
                            {
                                if (start2 - ip < 15)
                                {
                                    if (ml > 18) ml = 18;
                                    if (ip + ml > start2 + ml2 - 4) // the last 4 bytes must be literals
                                        ml = ((int)(start2 - ip)) + ml2 - 4;

                                    var correction = ml - (int)(start2 - ip);

                                    if (correction > 0)
                                    {
                                        start2 += correction;
                                        ref2 += correction;
                                        ml2 -= correction;
                                    }
                                }
                                else
                                {
                                    ml = ((int)(start2 - ip)); // limit the length
                                }
                            }

                            if (EncodeSequenceWide(ref ip, ref oi, ref anchor, ml, matchRef, olim) != 0) return 0;

                            ip = start2; matchRef = ref2; ml = ml2;
                            start2 = start3; ref2 = ref3; ml2 = ml3;
                        }
                    }

                    if (restart) continue;
                }

                break;
            }
        }

        int l = ((int)(iend - anchor));
        // Same literal-run bound as above. A run that does not fit makes the whole call return 0.
        if ((oi - o) + l + 1 + (l + 255 - 15) / 255 > (uint)hl) return 0;

        if (l >= 15)
        {
            *oi++ = (15 << 4);
            l -= 15;
            for (; l > 254; l -= 255)
                *oi++ = 255;
            *oi++ = (byte)l;
        }
        else *oi++ = ((byte)(l << 4));
        CopyBytes(
                anchor
                , oi
                , (int)(iend - anchor)
            );
        oi = oi + (iend - anchor);

        return (int)(oi - o);
    }

    /// <summary>
    /// State created by CreateHashState and handed to every match search in one compression run. It
    /// holds raw pointers into the input, so it is meaningful only while that input stays pinned.
    /// </summary>
    private sealed class HashState
    {
        public unsafe byte* BufferStart;
        public unsafe byte* BufferEnd;
        public int[] HashTable;
        public ushort[] ChainTable;
    }
}
