/*
 * Compresses bytes written to a stream into a bit stream built from LZ77 matches and Huffman
 * codes, in the style of deflate. CompressStream collects writes into 8192-byte chunks and passes
 * each chunk to Deflater.WriteBlock. MatchFinder appends the chunk to a 65536-byte SlidingWindow
 * and uses HashChain to find earlier repeats, recording literals and length/distance pairs in a
 * BlockBuffer. Deflater counts the symbols, compares the bit cost of a stored block, the fixed
 * tables and custom trees, and emits the cheapest through BitWriter, which packs bits
 * least-significant first. Window and chain history carry over between blocks, so a later chunk
 * can match bytes from an earlier one, and Dispose writes the final block.
 */
using System;
using System.IO;

internal sealed class Compression {
    /// <summary>
    /// Write-only wrapper. Read returns 0, while Seek, SetLength and the Position setter do
    /// nothing. Dispose finishes the compressed data and disposes the base stream unless leaveOpen
    /// was set.
    /// </summary>
    public sealed class CompressStream : Stream, IDisposable {
        private Stream baseStream;
        private bool leaveOpen;
        private bool isOpen;
        /// <summary>
        /// Built over the same base stream, so its block output and BaseStream.Flush act on one
        /// stream.
        /// </summary>
        private Deflater deflater;
        /// <summary>
        /// Holds small writes until 8192 bytes are gathered. It becomes null after Dispose.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Number of valid bytes at the front of buffer, kept between 0 and 8192.
        /// </summary>
        private int bufferCount;

        public Stream BaseStream {
            get {
                return baseStream;
            }
        }

        public CompressStream(Stream stream) : this(stream, false) {
        }

        public CompressStream(Stream stream, bool leaveOpen) {
            baseStream = stream;
            this.leaveOpen = leaveOpen;
            isOpen = true;
            buffer = new byte[8192];
            deflater = new Deflater(stream);
        }

        public override bool CanSeek {
            get {
                return false;
            }
        }

        public override bool CanRead {
            get {
                return false;
            }
        }

        public override bool CanWrite {
            get {
                return true;
            }
        }

        public override long Length {
            get {
                return 0L;
            }
        }

        public override long Position {
            get {
                return 0L;
            }
            set {
            }
        }

        public override long Seek(long offset, SeekOrigin origin) {
            return 0L;
        }

        public override void SetLength(long value) {
        }

        private void EnsureOpen() {
            if (!isOpen) {
                throw new InvalidOperationException("Stream is closed.");
            }
        }

        public override int Read(byte[] data, int offset, int count) {
            return 0;
        }

        /// <summary>
        /// Small writes are gathered in buffer, and large ones bypass it. For example, with
        /// bufferCount 8000 a 500-byte write goes over 8192, so the 8000 bytes become a block first
        /// and bufferCount ends at 500.
        /// </summary>
        public override void Write(byte[] data, int offset, int count) {
            EnsureOpen();
            if (bufferCount + count > 8192) {
                FlushBuffer();
            }
            // Large writes are cut into blocks of at most WindowSize bytes, so each block fits the
            // space MatchFinder keeps after a window shift. A 70000-byte write gives blocks of
            // 32768, 32768 and 4464 bytes.
            if (count >= 8192) {
                int written = 0;
                while (count - written > Deflater.WindowSize) {
                    deflater.WriteBlock(data, offset + written, Deflater.WindowSize, false);
                    written += Deflater.WindowSize;
                }
                deflater.WriteBlock(data, offset + written, count - written, false);
                return;
            }
            Array.Copy(data, offset, buffer, bufferCount, count);
            bufferCount += count;
            // A buffer that is exactly full is encoded at once, so the next write starts from an
            // empty buffer.
            if (bufferCount == 8192) {
                FlushBuffer();
            }
        }

        /// <summary>
        /// Does nothing when the buffer is empty, so no empty data block is produced.
        /// </summary>
        private void FlushBuffer() {
            if (bufferCount > 0) {
                deflater.WriteBlock(buffer, 0, bufferCount, false);
                bufferCount = 0;
            }
        }

        /// <summary>
        /// After the buffered bytes, an empty non-final stored block is written. Its header is
        /// padded to a byte boundary, so every pending bit reaches the base stream before
        /// BaseStream.Flush.
        /// </summary>
        public override void Flush() {
            EnsureOpen();
            if (bufferCount > 0) {
                FlushBuffer();
            }
            deflater.FinishBlock(true, false);
            BaseStream.Flush();
        }

        /// <summary>
        /// Remaining buffered bytes become the final block. Otherwise an empty final block carries
        /// the final bit, and FinishBlock pads it out to a whole byte.
        /// </summary>
        private void Finish() {
            if (bufferCount > 0) {
                deflater.WriteBlock(buffer, 0, bufferCount, true);
                return;
            }
            deflater.FinishBlock(false, true);
        }

        /// <summary>
        /// isOpen makes this run once. Finish must come before the base stream is disposed because
        /// it still writes to it. Afterwards EnsureOpen makes Write and Flush throw
        /// InvalidOperationException.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (isOpen) {
                Finish();
                buffer = null;
                deflater = null;
                if (!leaveOpen) {
                    baseStream.Dispose();
                    baseStream = null;
                }
                isOpen = false;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Encodes one block per call into the output stream. The bit writer and match finder persist
    /// between calls, so blocks continue one bit stream and share match history.
    /// </summary>
    public sealed class Deflater {
        public const int WindowSize = 32768;

        private Stream outputStream;
        private BitWriter bitWriter;
        private MatchFinder matchFinder;

        /// <summary>
        /// A field value of -1 means unset, and the getter then returns a built-in default. Since
        /// the fields are static, a setter changes the value for every Deflater.
        /// </summary>
        private static int headerBitCount = -1;
        private static int lengthXorKey = -1;
        private static int storedHeaderCode = -1;
        private static int dynamicHeaderCode = -1;
        private static int staticHeaderCode = -1;

        public Stream OutputStream {
            get {
                return outputStream;
            }
        }

        public static int HeaderBitCount {
            get {
                if (headerBitCount == -1) {
                    return 3;
                }
                return headerBitCount;
            }
            set {
                headerBitCount = value;
            }
        }

        /// <summary>
        /// The 16-bit length of a stored block is written XORed with this value.
        /// </summary>
        public static int LengthXorKey {
            get {
                if (lengthXorKey == -1) {
                    return 13695;
                }
                return lengthXorKey;
            }
            set {
                lengthXorKey = value;
            }
        }

        public static int StoredHeaderCode {
            get {
                if (storedHeaderCode == -1) {
                    return 1;
                }
                return storedHeaderCode;
            }
            set {
                storedHeaderCode = value;
            }
        }

        public static int DynamicHeaderCode {
            get {
                if (dynamicHeaderCode == -1) {
                    return 4;
                }
                return dynamicHeaderCode;
            }
            set {
                dynamicHeaderCode = value;
            }
        }

        public static int StaticHeaderCode {
            get {
                if (staticHeaderCode == -1) {
                    return 2;
                }
                return staticHeaderCode;
            }
            set {
                staticHeaderCode = value;
            }
        }

        public Deflater(Stream stream) {
            outputStream = stream;
            bitWriter = new BitWriter(stream);
            matchFinder = new MatchFinder();
        }

        /// <summary>
        /// Walks the symbol list built by BlockBuffer. Values up to 256 are single entries: bytes
        /// and the end marker. A value above 256 starts a four-entry match: length code, length
        /// extra, distance code, distance extra. Each match also has two entries in distances
        /// holding extra-bit counts, which are added into extraBits. Codes must be below 286 and 30
        /// to index the count arrays.
        /// </summary>
        internal void CountCodes(BlockBuffer block, out int[] literalCounts, out int[] distanceCounts, out int extraBits) {
            literalCounts = new int[286];
            distanceCounts = new int[30];
            extraBits = 0;
            int symbol = 0;
            int extra = 0;
            while (symbol < block.literals.Count) {
                ushort code = (ushort)block.literals[symbol];
                if (code > 256) {
                    literalCounts[code]++;
                    distanceCounts[(ushort)block.literals[symbol + 2]]++;
                    symbol += 4;
                    extraBits = extraBits + (block.distances[extra] + block.distances[extra + 1]);
                    extra += 2;
                } else {
                    literalCounts[code]++;
                    symbol++;
                }
            }
        }

        /// <summary>
        /// Writes a block that holds no data. The stored form writes the header, aligns to a byte
        /// and writes the XORed zero length. The other form uses DynamicHeaderCode, which
        /// WriteBlock pairs with the fixed tables, followed by the fixed code for symbol 256. In a
        /// ByteRange, StartByte is passed as the code and EndByte as its bit count.
        /// </summary>
        public void FinishBlock(bool stored, bool isFinal) {
            bitWriter.WriteBit(isFinal);
            if (stored) {
                bitWriter.WriteBits(StoredHeaderCode, HeaderBitCount);
                bitWriter.FlushBits();
                bitWriter.WriteBits((ushort)(0 ^ LengthXorKey), 16);
            } else {
                bitWriter.WriteBits(DynamicHeaderCode, HeaderBitCount);
                ByteRange endCode = DeflateTables.FixedLiteralCodes[256];
                bitWriter.WriteReversedBits(endCode.StartByte, endCode.EndByte);
            }
            if (isFinal) {
                bitWriter.FlushBits();
            }
        }

        /// <summary>
        /// count must fit in 16 bits because the cast keeps only the low 16. FlushBits leaves the
        /// bit writer aligned, so the two length bytes and the raw bytes follow on byte boundaries.
        /// </summary>
        public void WriteStoredBlock(byte[] data, int offset, int count, bool isFinal) {
            bitWriter.WriteBit(isFinal);
            bitWriter.WriteBits(StoredHeaderCode, HeaderBitCount);
            bitWriter.FlushBits();
            int length = count ^ LengthXorKey;
            bitWriter.WriteBits((ushort)length, 16);
            WriteRaw(data, offset, count);
        }

        /// <summary>
        /// Matches the chunk against the window and appends the end marker. It then counts symbols,
        /// derives code lengths limited to 15 bits, and picks a stored, fixed-table or custom-tree
        /// encoding by estimated bit cost.
        /// </summary>
        public void WriteBlock(byte[] data, int offset, int count, bool isFinal) {
            BlockBuffer block = matchFinder.FindMatches(data, offset, count);
            block.EndBlock();
            int[] literalCounts, distanceCounts;
            int extraBits;
            CountCodes(block, out literalCounts, out distanceCounts, out extraBits);
            int[] literalLengths = DeflateTables.LimitTo15Bits(literalCounts);
            int[] distanceLengths = DeflateTables.LimitTo15Bits(distanceCounts);

            // The stored cost counts four header bytes plus the data, plus the padding needed to
            // reach a byte boundary. FreeBits is the number of bits left in the current byte. With
            // bitCount 2, FreeBits is 6, so a 100-byte block costs 104*8+3 = 835.
            int storedCost = (4 + count) * 8;
            if (bitWriter.FreeBits >= 3) {
                storedCost += bitWriter.FreeBits - 3;
            } else {
                storedCost += 5 + bitWriter.FreeBits;
            }

            // dynamicCost counts only the symbols coded with the derived lengths. The cost of the
            // trees is added later, and only when needed.
            int dynamicCost = DeflateTables.DotProduct(literalLengths, literalCounts) + DeflateTables.DotProduct(distanceLengths, distanceCounts) + extraBits;
            int fixedCost = DeflateTables.ComputeCost(literalLengths, distanceLengths) + extraBits;
            // useFixed means a custom tree is not worth it. Fixed or stored already costs no more
            // than the symbols alone, and if not, no more than the symbols plus the tree header.
            // For example, with dynamic 900, fixed 1000, stored 1200 and header 80, the total is
            // 980 and trees win. With a header of 150 the total is 1050, so the fixed tables are
            // used.
            bool useFixed = fixedCost <= dynamicCost || !(storedCost > dynamicCost);
            if (!useFixed) {
                int totalDynamicCost = dynamicCost + TreeHeaderCost(literalLengths, distanceLengths);
                useFixed = fixedCost <= totalDynamicCost || !(storedCost > totalDynamicCost);
            }
            // Stored is chosen only when trees were rejected and stored costs strictly less than
            // fixed. Otherwise the fixed tables are used.
            bool storedCheaper = storedCost < fixedCost;

            bitWriter.WriteBit(isFinal);
            // The final bit is already written for all three forms. Raw bytes come from the
            // caller's data, not from the window.
            if (storedCheaper & useFixed) {
                bitWriter.WriteBits(StoredHeaderCode, HeaderBitCount);
                bitWriter.FlushBits();
                int length = count ^ LengthXorKey;
                bitWriter.WriteBits(length, 16);
                bitWriter.FlushBits();
                WriteRaw(data, offset, count);
            } else {
                ByteRange[] literalCodes;
                ByteRange[] distanceCodes;
                // DynamicHeaderCode goes with the fixed tables, and StaticHeaderCode goes with the
                // trees written by WriteTrees. A decoder must follow this pairing.
                if (useFixed) {
                    bitWriter.WriteBits(DynamicHeaderCode, HeaderBitCount);
                    literalCodes = DeflateTables.FixedLiteralCodes;
                    distanceCodes = DeflateTables.FixedDistanceCodes;
                } else {
                    bitWriter.WriteBits(StaticHeaderCode, HeaderBitCount);
                    WriteTrees(literalLengths, distanceLengths);
                    literalCodes = DeflateTables.ToCodes(literalLengths);
                    distanceCodes = DeflateTables.ToCodes(distanceLengths);
                }
                WriteSymbols(block, literalCodes, distanceCodes);
            }
            // Only the final block is padded to a byte boundary. Earlier blocks may end partway
            // through a byte.
            if (isFinal) {
                bitWriter.FlushBits();
            }
        }

        /// <summary>
        /// Drops the window and hash history, so later blocks cannot refer to bytes written before
        /// this call.
        /// </summary>
        public void ResetMatcher() {
            matchFinder = new MatchFinder();
        }

        /// <summary>
        /// Walks the same layout as CountCodes. Huffman codes are written reversed through
        /// WriteReversedBits, and extra-bit values are written plainly, only when their count is
        /// nonzero. The end marker 256 takes the literal path, so each block ends with its end
        /// code.
        /// </summary>
        private void WriteSymbols(BlockBuffer block, ByteRange[] literalCodes, ByteRange[] distanceCodes) {
            int symbol = 0;
            int extra = 0;
            while (symbol < block.literals.Count) {
                int code = (ushort)block.literals[symbol];
                if (code <= 256) {
                    ByteRange literal = literalCodes[code];
                    bitWriter.WriteReversedBits(literal.StartByte, literal.EndByte);
                    symbol++;
                    continue;
                }
                ByteRange lengthCode = literalCodes[code];
                bitWriter.WriteReversedBits(lengthCode.StartByte, lengthCode.EndByte);
                if (block.distances[extra] > 0) {
                    bitWriter.WriteBits((ushort)block.literals[symbol + 1], block.distances[extra]);
                }
                symbol += 2;
                extra++;
                // symbol has moved past the length pair and extra past its bit count, so both now
                // refer to the distance half of the match.
                ByteRange distanceCode = distanceCodes[(ushort)block.literals[symbol]];
                bitWriter.WriteReversedBits(distanceCode.StartByte, distanceCode.EndByte);
                if (block.distances[extra] > 0) {
                    bitWriter.WriteBits((ushort)block.literals[symbol + 1], block.distances[extra]);
                }
                symbol += 2;
                extra++;
            }
        }

        /// <summary>
        /// Writes straight to the stream, skipping BitWriter. Callers must align the bit writer
        /// first, as the stored path does.
        /// </summary>
        private void WriteRaw(byte[] data, int offset, int count) {
            OutputStream.Write(data, offset, count);
        }

        private void WriteTrees(int[] literalLengths, int[] distanceLengths) {
            int[] codeLengthCounts = new int[19];
            int literalCount = 286;
            // Trailing zero lengths are cut, keeping at least 257 literal lengths and 1 distance
            // length. Those minimums are what allows the 5-bit fields below to hold count minus
            // 257 and count minus 1.
            while (literalCount > 257 && literalLengths[literalCount - 1] == 0) {
                literalCount--;
            }
            int distanceCount = 30;
            while (distanceCount > 1 && distanceLengths[distanceCount - 1] == 0) {
                distanceCount--;
            }
            int[] lengths = new int[literalCount + distanceCount];
            Array.Copy(literalLengths, 0, lengths, 0, literalCount);
            Array.Copy(distanceLengths, 0, lengths, literalCount, distanceCount);
            // Both tables are run-length encoded as one sequence. Any run symbol of 16 or more is
            // followed by an entry holding its repeat count, which both loops skip when reading
            // symbols.
            int[] runs = DeflateTables.RunLengthEncode(lengths, 0, lengths.Length);
            for (int i = 0; i < runs.Length; i++) {
                codeLengthCounts[runs[i]]++;
                if (runs[i] >= 16) {
                    i++;
                }
            }

            // Code-length codes are limited to 7 bits because each length is sent in a 3-bit
            // field.
            int[] codeLengthLengths = DeflateTables.LimitLengths(codeLengthCounts, 7);
            int[] order = DeflateTables.CodeLengthOrder;
            int codeLengthCount = 19;
            // The lengths are sent in CodeLengthOrder, and trailing zeros in that order are
            // dropped down to a minimum of 4, which the 4-bit field stores as count minus 4.
            while (codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0) {
                codeLengthCount--;
            }

            ByteRange[] codeLengthCodes = DeflateTables.ToCodes(codeLengthLengths);
            // For example, 270 literal lengths are sent as 13 in 5 bits.
            bitWriter.WriteBits(literalCount - 257, 5);
            bitWriter.WriteBits(distanceCount - 1, 5);
            bitWriter.WriteBits(codeLengthCount - 4, 4);
            for (int i = 0; i < codeLengthCount; i++) {
                bitWriter.WriteBits(codeLengthLengths[order[i]], 3);
            }

            // Each run symbol is written with its code-length code. A repeat symbol is followed by
            // its count in RepeatExtraBits(run) bits.
            for (int i = 0; i < runs.Length; i++) {
                int run = runs[i];
                ByteRange code = codeLengthCodes[run];
                bitWriter.WriteReversedBits(code.StartByte, code.EndByte);
                if (run >= 16) {
                    i++;
                    bitWriter.WriteBits(runs[i], DeflateTables.RepeatExtraBits(run));
                }
            }
        }

        /// <summary>
        /// Estimates the bits WriteTrees will spend before the symbols. Unlike WriteTrees, it
        /// run-length encodes the two tables separately and derives code-length lengths with
        /// LimitTo15Bits.
        /// </summary>
        private int TreeHeaderCost(int[] literalLengths, int[] distanceLengths) {
            int[] codeLengthCounts = new int[19];
            int extraBits = 0;

            int literalCount = 286;
            while (literalCount > 257 && literalLengths[literalCount - 1] == 0) {
                literalCount--;
            }
            int[] literalRuns = DeflateTables.RunLengthEncode(literalLengths, 0, literalCount);
            for (int i = 0; i < literalRuns.Length; i++) {
                codeLengthCounts[literalRuns[i]]++;
                if (literalRuns[i] >= 16) {
                    extraBits += DeflateTables.RepeatExtraBits(literalRuns[i]);
                    i++;
                }
            }

            int distanceCount = 30;
            while (distanceCount > 1 && distanceLengths[distanceCount - 1] == 0) {
                distanceCount--;
            }
            int[] distanceRuns = DeflateTables.RunLengthEncode(distanceLengths, 0, distanceCount);
            for (int i = 0; i < distanceRuns.Length; i++) {
                codeLengthCounts[distanceRuns[i]]++;
                if (distanceRuns[i] >= 16) {
                    extraBits += DeflateTables.RepeatExtraBits(distanceRuns[i]);
                    i++;
                }
            }

            // treeBits is the count times the length for each run symbol, which is the cost of
            // coding the runs themselves.
            int[] codeLengthLengths = DeflateTables.LimitTo15Bits(codeLengthCounts);
            int treeBits = DeflateTables.DotProduct(codeLengthCounts, codeLengthLengths);
            int[] order = DeflateTables.CodeLengthOrder;
            int codeLengthCount = 19;
            while (codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0) {
                codeLengthCount--;
            }
            // 14 is the 5+5+4 bits of count fields, and each kept code-length length costs 3 bits.
            // For example, 15 kept lengths, 200 tree bits and 30 extra bits give 14+45+200+30 =
            // 289.
            return 14 + codeLengthCount * 3 + treeBits + extraBits;
        }
    }

    /// <summary>
    /// Tuning for FindLazyMatches and FindLongestMatch. NiceLength is the starting number of
    /// candidates to try. MaxChainLength stops the search once a match is that long, and a value of
    /// 0 turns matching off. LazyMatchLength is the length below which the next position is also
    /// tried. ChainBreak is the best length from which the candidate budget is divided by four.
    /// </summary>
    private sealed class MatchConfig {
        public static readonly MatchConfig Default = new MatchConfig() { ChainBreak = 8, LazyMatchLength = 32, MaxChainLength = 128, NiceLength = 256 };

        public int ChainBreak;
        public int LazyMatchLength;
        public int MaxChainLength;
        public int NiceLength;
    }

    private sealed class MatchFinder {
        private SlidingWindow window;
        private HashChain hashChain;
        private MatchConfig config;
        /// <summary>
        /// Window offset up to which bytes have been inserted into hashChain. It moves with window
        /// shifts so it keeps pointing at the same bytes.
        /// </summary>
        private int hashedPosition;

        internal MatchConfig Config {
            get {
                return config;
            }
        }

        internal MatchFinder() : this(MatchConfig.Default) {
        }

        internal MatchFinder(MatchConfig config) {
            this.config = config;
            window = new SlidingWindow(65536);
            hashChain = new HashChain(Deflater.WindowSize);
            hashedPosition = 0;
        }

        /// <summary>
        /// Adds bytes to the history without producing symbols. The next FindMatches call hashes
        /// them.
        /// </summary>
        public void AppendWindow(byte[] data, int offset, int count) {
            if (window.Position + count > window.Size) {
                // Keeps the newest 32768 bytes as history. This needs count to be at most 32768,
                // otherwise the shift is negative or the write still overflows the 65536-byte
                // window. For example, Position 60000 with count 8192 shifts by 27232.
                int shift = window.Position - Deflater.WindowSize;
                window.Shift(shift);
                // If the shift drops bytes that were never hashed, the chain counter skips past
                // them. This keeps chain positions in step with window offsets, which
                // FindLongestMatch relies on when it turns a chain distance into a window index.
                if (hashedPosition < shift) {
                    hashChain.Skip(shift - hashedPosition);
                    hashedPosition = 0;
                } else {
                    hashedPosition -= shift;
                }
            }
            window.Write(data, offset, count);
        }

        public BlockBuffer FindMatches(byte[] data, int offset, int count) {
            if (window.Position + count > window.Size) {
                int shift = window.Position - Deflater.WindowSize;
                window.Shift(shift);
                if (hashedPosition < shift) {
                    hashChain.Skip(shift - hashedPosition);
                    hashedPosition = 0;
                } else {
                    hashedPosition -= shift;
                }
            }
            // start is the window offset of the new chunk. Bytes before it are history that
            // matches can refer back to.
            int start = window.Position;
            window.Write(data, offset, count);
            // Bytes left unhashed earlier, by AppendWindow or the two tail bytes of the previous
            // block, are hashed only after Write. Hash reads three bytes, so near the old end it
            // needs the new chunk's bytes to be present.
            if (hashedPosition < start) {
                hashChain.InsertRange(window.Data, hashedPosition, start - hashedPosition);
            }
            BlockBuffer block;
            if (Config.MaxChainLength > 0) {
                block = FindLazyMatches(hashChain, window.Data, start, count, out hashedPosition);
            } else {
                block = CollectLiterals(window.Data, start, count);
            }
            return block;
        }

        /// <summary>
        /// Used when MaxChainLength is 0. Every byte becomes a literal, and the chain is not
        /// updated.
        /// </summary>
        private BlockBuffer CollectLiterals(byte[] data, int start, int count) {
            BlockBuffer block = new BlockBuffer();
            for (int i = 0; i < count; i++) {
                block.AddLiteral(data[start + i]);
            }
            return block;
        }

        /// <summary>
        /// Greedy matching with one step of lookahead. The loop stops two bytes before the end
        /// because Hash reads three bytes. The last bytes are emitted as literals and left
        /// unhashed, and hashedUntil tells the caller where hashing stopped.
        /// </summary>
        private BlockBuffer FindLazyMatches(HashChain chain, byte[] data, int start, int count, out int hashedUntil) {
            BlockBuffer block = new BlockBuffer();
            MatchResult? pending = null;
            int i = 0;
            while (i < count - 2) {
                HashChain.ChainCursor cursor = chain.Find(data, start + i);
                if (cursor != null) {
                    MatchResult match;
                    if (pending != null) {
                        match = pending.Value;
                        pending = null;
                    } else {
                        // A pending match was found at i-1 as a longer alternative, so it is
                        // reused here instead of searching again.
                        match = FindLongestMatch(data, start, count, i, cursor, 3);
                    }
                    bool useMatch = match.Length2 >= 3;
                    // A short match is held back if the next position gives a strictly longer one.
                    // For example, a 4-byte match at i and a 6-byte match at i+1 give a literal
                    // for data[start+i], and then the 6-byte match on the next pass.
                    if (useMatch && i < count - 3 && match.Length2 < config.LazyMatchLength) {
                        HashChain.ChainCursor next = chain.Find(data, start + i + 1);
                        if (next != null) {
                            MatchResult nextMatch = FindLongestMatch(data, start, count, i + 1, next, match.Length2 + 1);
                            if (nextMatch.Length2 > match.Length2) {
                                pending = nextMatch;
                                useMatch = false;
                            }
                        }
                    }
                    if (useMatch) {
                        // MatchResult.Distance holds the earlier position relative to start, so i
                        // minus it gives the backward distance. For example, i 100 and candidate
                        // 40 give distance 60.
                        block.AddMatch(i - match.Distance, match.Length2);
                        chain.Insert(data, start + i);
                        i += match.Length2;
                        // Only the match's first byte is inserted. The chain counter skips the
                        // other bytes so positions stay aligned with window offsets.
                        chain.Skip(match.Length2 - 1);
                    } else {
                        block.AddLiteral(data[start + i]);
                        chain.Insert(data, start + i);
                        i++;
                    }
                } else {
                    block.AddLiteral(data[start + i]);
                    chain.Insert(data, start + i);
                    i++;
                }
            }
            hashedUntil = start + i;
            for (; i < count; i++) {
                block.AddLiteral(data[start + i]);
            }
            return block;
        }

        /// <summary>
        /// Follows the chain from the nearest candidate outward. candidate is relative to start and
        /// may be negative when the match lies in earlier history. A candidate is fully compared
        /// only if it agrees at checkIndex, the index it must match to reach the current best
        /// length.
        /// </summary>
        private MatchResult FindLongestMatch(byte[] data, int start, int count, int position, HashChain.ChainCursor cursor, int minLength) {
            int maxIterations = config.NiceLength;
            int bestLength = 0;
            int bestPosition = -1;
            int iterations = 0;
            int checkIndex = minLength - 1;
            int current = start + position;
            while (cursor.Advance()) {
                int length = 0;
                int candidate = position - cursor.Start;
                // Stops when the byte at checkIndex would lie beyond the chunk, since no longer
                // match can fit.
                if (position + checkIndex >= count) {
                    break;
                }
                int candidateStart = start + candidate;
                if (data[candidateStart + checkIndex] == data[current + checkIndex]) {
                    // Match length is capped at 258 and at the end of the chunk. The two regions
                    // may overlap.
                    while (length < 258 && position + length < count && data[candidateStart + length] == data[current + length]) {
                        length++;
                    }
                    // Ties replace the best, so a farther candidate of equal length wins. The next
                    // candidates must then agree at the new best length.
                    if (length >= bestLength) {
                        bestLength = length;
                        checkIndex = length;
                        bestPosition = candidate;
                        if (bestLength >= config.MaxChainLength) {
                            break;
                        }
                    }
                    // After a good match is found, each further agreeing candidate cuts the
                    // remaining budget to a quarter.
                    if (bestLength >= config.ChainBreak) {
                        maxIterations >>= 2;
                    }
                }
                if ((iterations = iterations + 1) >= maxIterations) {
                    break;
                }
            }
            return new MatchResult() { Length2 = bestLength, Distance = bestPosition };
        }

        /// <summary>
        /// Length2 is the match length and Distance is the earlier position relative to the chunk
        /// start. Distance is -1 and Length2 is 0 when nothing matched.
        /// </summary>
        internal struct MatchResult {
            public int Distance;
            public int Length2;
        }
    }

    /// <summary>
    /// Hash chains over 3-byte hashes. heads stores, for each of 256 hash values, the counter
    /// position of the latest insert, with 65535 meaning empty. links is a ring of size entries
    /// holding the gap back to the previous position with the same hash, where 0 ends the chain.
    /// position counts bytes inserted or skipped.
    /// </summary>
    private sealed class HashChain {
        private int size;
        private ushort[] links;
        private int[] heads;
        private int position;

        internal HashChain(int size) {
            this.size = size;
            links = new ushort[this.size];
            heads = new int[256];
            for (int i = 0; i < 256; i++) {
                heads[i] = 65535;
            }
        }

        internal void Reset() {
            position = 0;
            for (int i = 0; i < 256; i++) {
                heads[i] = 65535;
            }
        }

        /// <summary>
        /// Returns a cursor at the gap to the latest position with this hash, or null if there is
        /// none within size. The gap is at least 1 because position is the next free position.
        /// </summary>
        internal ChainCursor Find(byte[] data, int index) {
            int hash = Hash(data, index);
            if (heads[hash] == 65535) {
                return null;
            }
            if (position - heads[hash] <= size) {
                return new ChainCursor(this, position - heads[hash]);
            }
            return null;
        }

        /// <summary>
        /// Gaps of size or more are stored as 0, which ends the chain there, because the ring keeps
        /// only size entries.
        /// </summary>
        internal void Insert(byte[] data, int index) {
            int hash = Hash(data, index);
            int slot = position % size;
            if (heads[hash] == 65535 || position - heads[hash] >= size) {
                links[slot] = 0;
            } else {
                links[slot] = (ushort)(position - heads[hash]);
            }
            heads[hash] = position;
            position++;
            // Near 2^24 positions, all positions are rebased down by a multiple of size, so ring
            // slots (position % size) stay the same. With size 32768, rebase is 16744448 and
            // position becomes 32768. Heads older than the rebase are set to 0.
            if (position < 16777216) {
                return;
            }
            int rebase = position - size;
            rebase -= rebase % size;
            for (int i = 0; i < heads.Length; i++) {
                if (heads[i] >= rebase) {
                    heads[i] -= rebase;
                } else {
                    heads[i] = 0;
                }
            }
            position -= rebase;
        }

        internal void InsertRange(byte[] data, int offset, int count) {
            for (int i = 0; i < count; i++) {
                Insert(data, offset + i);
            }
        }

        internal void Skip(int count) {
            position += count;
        }

        /// <summary>
        /// Sum of the three bytes, kept to its low 8 bits. For example, 200+100+10 = 310 gives 54.
        /// </summary>
        private static int Hash(byte[] data, int index) {
            return (byte)(data[index] + data[index + 1] + data[index + 2]);
        }

        /// <summary>
        /// Walks one chain. The first Advance yields the starting gap. Each later call adds the
        /// stored link for the current position and stops at a zero link or at a gap above size.
        /// </summary>
        internal sealed class ChainCursor {
            private HashChain chain;
            private int distance;
            private int state;

            internal int Start {
                get {
                    return distance;
                }
            }

            internal ChainCursor(HashChain chain, int distance) {
                this.chain = chain;
                this.distance = distance;
            }

            internal bool Advance() {
                if (state == 0) {
                    state = 1;
                    return true;
                }
                if (state == 1) {
                    // The slot for the current candidate is position minus distance. For example,
                    // position 1000 and distance 10 read the slot for 990, and a link of 25 moves
                    // to distance 35, which is position 965.
                    ushort link = chain.links[(chain.position - distance) % chain.size];
                    if (link != 0) {
                        distance += link;
                        if (distance <= chain.size) {
                            return true;
                        }
                    }
                    state = 2;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// A fixed buffer whose position is the number of bytes held. Write does no checks of its own,
    /// so a write past the end makes Array.Copy throw.
    /// </summary>
    private sealed class SlidingWindow {
        private int size;
        private byte[] data;
        private int position;

        public byte[] Data {
            get {
                return data;
            }
        }

        public int Size {
            get {
                return size;
            }
        }

        public int Position {
            get {
                return position;
            }
        }

        public SlidingWindow(int size) {
            this.size = size;
            data = new byte[size];
            position = 0;
        }

        public void Write(byte[] source, int offset, int count) {
            Array.Copy(source, offset, data, position, count);
            position += count;
        }

        public void Shift(int amount) {
            // Moves the retained tail to the front. Callers must shift before Write overflows
            // data.
            Array.Copy(data, amount, data, 0, Position - amount);
            position -= amount;
        }

        /// <summary>
        /// Only resets the fill count. The old bytes stay in data.
        /// </summary>
        public void Clear() {
            position = 0;
        }
    }

    /// <summary>
    /// Symbol list for one block. literals holds each byte or marker as one entry, and each match
    /// as four entries. distances holds two extra-bit counts per match. symbolCount adds one per
    /// literal and the match length per match.
    /// </summary>
    public sealed class BlockBuffer {
        internal int symbolCount;
        internal IntBuffer literals = new IntBuffer();
        internal IntBuffer distances = new IntBuffer();

        public void AddLiteral(byte value) {
            literals.Add(value);
            symbolCount++;
        }

        /// <summary>
        /// DeflateTables splits the length and the distance into a code, an extra value and an
        /// extra-bit count. The codes and values go to literals and the counts to distances, in the
        /// order CountCodes and WriteSymbols read them.
        /// </summary>
        public void AddMatch(int distance, int length) {
            int lengthCode, lengthExtra, lengthExtraBits;
            DeflateTables.DecodeLength(length, out lengthCode, out lengthExtra, out lengthExtraBits);
            int distanceCode, distanceExtra, distanceExtraBits;
            DeflateTables.DecodeDistance(distance, out distanceCode, out distanceExtra, out distanceExtraBits);
            literals.Add((ushort)lengthCode);
            literals.Add((ushort)lengthExtra);
            distances.Add((byte)lengthExtraBits);
            literals.Add((ushort)distanceCode);
            literals.Add((ushort)distanceExtra);
            distances.Add((byte)distanceExtraBits);
            symbolCount += length;
        }

        /// <summary>
        /// Appends the end marker 256. WriteBlock calls it once, before counting, so the end code
        /// is both counted and written.
        /// </summary>
        internal void EndBlock() {
            literals.Add(256);
        }
    }

    /// <summary>
    /// Packs bits least-significant first into whole bytes. Between calls bitBuffer holds fewer
    /// than 8 pending bits, and bitCount gives their number.
    /// </summary>
    private sealed class BitWriter {
        private uint bitBuffer;
        private int bitCount;
        private Stream output;

        internal Stream Output {
            get {
                return output;
            }
        }

        /// <summary>
        /// Bits left before the next byte boundary: 0 when aligned, 3 when bitCount is 5.
        /// </summary>
        internal int FreeBits {
            get {
                return (32 - bitCount) % 8;
            }
        }

        internal BitWriter(Stream output) {
            this.output = output;
        }

        internal void WriteBit(bool value) {
            WriteBits(value ? 1 : 0, 1);
        }

        internal void WriteBits(int value, int count) {
            // The value is placed above the pending bits. The checked cast throws
            // OverflowException for a negative value. The value must fit in count bits, or its
            // high bits mix into later writes. For example, bitCount 3 plus WriteBits(0xFF, 8)
            // gives 11 bits, so one byte is written and 3 bits remain.
            uint buffer = bitBuffer | checked((uint)value) << bitCount;
            int total = bitCount + count;
            for (; total >= 8; total -= 8) {
                Output.WriteByte((byte)buffer);
                buffer >>= 8;
            }
            bitBuffer = buffer;
            bitCount = total;
        }

        /// <summary>
        /// Reverses the low count bits, so Huffman codes go out highest bit first inside the
        /// least-significant-first packing. Value 0b110 with count 3 is written as 0b011.
        /// </summary>
        internal void WriteReversedBits(int value, int count) {
            int reversed = 0;
            for (int i = count - 1; i >= 0; i--) {
                reversed <<= 1;
                reversed |= value & 1;
                value >>= 1;
            }
            WriteBits(reversed, count);
        }

        /// <summary>
        /// Pads the partial byte with zero bits and writes it, leaving the writer byte-aligned. It
        /// does nothing when already aligned.
        /// </summary>
        internal void FlushBits() {
            if (bitCount > 0) {
                Output.WriteByte((byte)bitBuffer);
                bitBuffer = 0u;
                bitCount = 0;
            }
        }
    }
}
