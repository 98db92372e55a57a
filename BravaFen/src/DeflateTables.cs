/*
 * Builds and holds the DEFLATE coding tables: the fixed literal/length and distance codes, the
 * base and extra-bit tables for lengths and distances, canonical codes made from bit lengths,
 * decoding trees, length-limited code lengths made from symbol frequencies, and run-length
 * encoding of code-length lists. Data can go from frequencies through LimitTo15Bits or
 * LimitLengths, then ToCodes, then BuildTrees, which returns a TreePair of HuffmanNode trees
 * walked one code bit at a time, most significant bit first. The static constructor fills the
 * fixed tables and builds FixedTrees before any member is used. IntBuffer is the growable int list
 * that RunLengthEncode writes into.
 */
using System;

internal sealed class DeflateTables
{
    internal static ByteRange[] FixedLiteralCodes;
    internal static ByteRange[] FixedDistanceCodes;
    internal static TreePair FixedTrees;
    /// <summary>
    /// Order in which the lengths for the code-length alphabet (symbols 0 to 18) appear in a
    /// dynamic block header.
    /// </summary>
    internal static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
    /// <summary>
    /// Indexed by length symbol minus 257: symbol 257 means length 3, and symbol 285 means exactly
    /// 258 with no extra bits.
    /// </summary>
    internal static readonly int[] LengthBases = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
    internal static readonly int[] LengthExtraBits = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };
    /// <summary>
    /// Indexed by distance code 0 to 29; code i covers DistanceBases[i] up to DistanceBases[i] +
    /// 2^DistanceExtraBits[i] - 1, e.g. code 13 covers 97 to 128.
    /// </summary>
    internal static readonly int[] DistanceBases = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
    internal static readonly int[] DistanceExtraBits = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };
    static DeflateTables()
    {
        // StartByte holds the code value and EndByte its bit length; the four ranges follow the
        // fixed literal/length code of DEFLATE, e.g. symbol 0 gets the 8-bit code 48 and
        // end-of-block symbol 256 gets the 7-bit code 0.
        FixedLiteralCodes = new ByteRange[288];
        for (var i = 0; i <= 143; i++)
        {
            FixedLiteralCodes[i].StartByte = 48 + i; //0b00110000 - 0b10111111 （8 bits: 48-143
            FixedLiteralCodes[i].EndByte = 8;
        }

        for (var i = 144; i <= 255; i++)
        {
            FixedLiteralCodes[i].StartByte = 400 + i - 144; //0b110010000 - 0b111111111 （9 bits: 400-511
            FixedLiteralCodes[i].EndByte = 9;
        }

        for (var i = 256; i <= 279; i++)
        {
            FixedLiteralCodes[i].StartByte = 0 + i - 256; //0b0000000 - 0b0010111 （7 bits: 0-23
            FixedLiteralCodes[i].EndByte = 7;
        }
        for (var i = 280; i <= 287; i++)
        {
            FixedLiteralCodes[i].StartByte = 192 + i - 280; //0b11000000 - 0b11000111 （8 bits: 192-199
            FixedLiteralCodes[i].EndByte = 8;
        }

        // Every fixed distance code is 5 bits long and equal to its symbol number.
        FixedDistanceCodes = new ByteRange[32];
        for (var i = 0; i <= 31; i++)
        {
            FixedDistanceCodes[i].StartByte = i;
            FixedDistanceCodes[i].EndByte = 5;
        }

        // Must run after both arrays are filled, since BuildTree reads their lengths and codes.
        FixedTrees = BuildTrees(FixedLiteralCodes, FixedDistanceCodes) ;
    }

    /// <summary>
    /// Sums cbase[i] * src[i] over the length of cbase, so src must be at least as long; with
    /// frequencies and code lengths this is the total of coded bits.
    /// </summary>
    internal static int DotProduct(int[] cbase, int[] src)
    {
        var len_sum = 0;
        for (var i = 0; i < cbase.Length; i++)
        {
            len_sum += cbase[i] * src[i];
        }

        return len_sum;
    }
    /// <summary>
    /// Bits needed to write literal/length counts cbase and distance counts src with the fixed
    /// codes, extra bits not included; e.g. 10 literals below 144 plus one end-of-block cost 10*8 +
    /// 7 = 87. The arrays can hold at most 288 and 32 entries.
    /// </summary>
    internal static int ComputeCost(int[] cbase, int[] src)
    {
        var len_sum = 0;
        for (var i = 0; i < cbase.Length; i++)
        {
            len_sum += cbase[i] * FixedLiteralCodes[i].EndByte;
        }
        for (var i = 0; i < src.Length; i++)
        {
            len_sum += src[i] * FixedDistanceCodes[i].EndByte;
        }

        return len_sum;
    }

    /// <summary>
    /// Turns bit lengths indexed by symbol into canonical codes; zero-length symbols keep code 0
    /// and BuildTree skips them.
    /// </summary>
    internal static ByteRange[] ToCodes(int[] CodeLenList)
    {
        var list = new ByteRange[CodeLenList.Length];
        for (var i = 0; i < CodeLenList.Length; i++)
        {
            list[i].EndByte = CodeLenList[i];
        }

        AssignCanonicalCodes(list);
        return list;
    }

    /// <summary>
    /// Gives canonical codes in place from the lengths in EndByte; e.g. lengths {2,1,3,3} give
    /// first codes 0, 2, 6 for lengths 1, 2, 3, so symbol 1 gets 0, symbol 0 gets 10, and symbols 2
    /// and 3 get 110 and 111.
    /// </summary>
    internal static void AssignCanonicalCodes(ByteRange[] list)
    {
        // list must be non-empty, since its first length seeds the maximum.
        var maxlen = list[0].EndByte;
        for (var v = 1; v < list.Length; v++)
        {
            if(list[v].EndByte <= maxlen)
                continue;
            maxlen = list[v].EndByte;
        }

        //最大符号長度
        var bl_count = new int[maxlen + 1];
        for (var v = 0; v < list.Length; v++)
        {
            bl_count[list[v].EndByte]++;
        }

        // Unused symbols (length 0) must not shift the first codes, so their count is cleared.
        bl_count[0] = 0;


        var next_code = new int[maxlen + 1];

        var code = 0;
        for (var bits = 1; bits <= maxlen; bits++)
        {
            // Each length's first code is the previous length's first code plus that length's
            // count, shifted left one bit, so no shorter code is a prefix of a longer one.
            code = (code + bl_count[bits - 1]) << 1;
            next_code[bits] = code;
        }


        // Symbols of equal length get consecutive codes in increasing symbol order.
        for (var n = 0; n < list.Length; n++)
        {
            var length = list[n].EndByte;
            if (length == 0)
                continue;

            list[n].StartByte = next_code[length];
            next_code[length]++;
        }
    }

    internal static TreePair BuildTrees(ByteRange[] lit, ByteRange[] dist)
    {
        return new TreePair { LiteralTree = BuildTree(lit), DistanceTree = BuildTree(dist) };
    }

    /// <summary>
    /// Keeps only symbols with a positive length, then splits them from the root by code bit.
    /// </summary>
    internal static HuffmanNode BuildTree(ByteRange[] list)
    {
        var pathlist = new CodeSymbol[list.Length];
        var pathcount = 0;
        for (var n = 0; n < list.Length; n++)
        {
            if(list[n].EndByte <= 0)
                continue;
            var path = new CodeSymbol();
            path.Code = list[n];
            path.Symbol = (ushort)n;
            pathlist[pathcount++] = path ;
        }

        return createtreechild(pathlist, pathcount, 0, 0);
    }

    /// <summary>
    /// bits is the prefix already read and position its length; a symbol whose length equals
    /// position and whose code equals bits becomes this leaf, and the rest split on their next bit
    /// from the most significant end. E.g. fixed distance symbol 5 (00101) is reached by Zero,
    /// Zero, One, Zero, One.
    /// </summary>
    private static HuffmanNode createtreechild(CodeSymbol[] pathlist, int size, int bits, int position)
    {
        var list0 = new CodeSymbol[size];
        var list1 = new CodeSymbol[size];

        var tree = new HuffmanNode();

        int j = 0, k = 0;
        for (var i = 0; i < size; i++)
        {
            var path = pathlist[i];

            //leaf
            if(path.Code.EndByte == position && path.Code.StartByte == bits)
            {
                tree.IsLeaf = true;
                tree.Value = path.Symbol;
                continue;
            }

            // For a 5-bit code at position 0 the mask is 16, the first bit sent.
            var bitmask = 1 << (path.Code.EndByte - position - 1);
            if ((path.Code.StartByte & bitmask) == 0 )
            {
                //0
                list0[j++] = path ;
            }
            else
            {
                //1
                list1[k++] = path ;
            }
        }


        // With prefix-free codes no other symbol shares a leaf's full code, so a leaf gets no
        // children; a side with no symbols stays null.
        if (!tree.IsLeaf )
        {
            if (j > 0)
            {
                tree.Zero = createtreechild(list0, j, bits << 1, position + 1);
            }
            if (k > 0)
            {
                tree.One = createtreechild(list1, k, bits << 1 | 1, position + 1);
            }
        }


        return tree ;
    }

    /// <summary>
    /// value is a length symbol 257 to 285; bits receives its base length and extrabits its count
    /// of extra bits, e.g. 265 gives 11 and 1.
    /// </summary>
    internal static void GetLengthInfo(int value ,out int bits ,out int extrabits )
    {
        bits = LengthBases[value - 257] ;
        extrabits = LengthExtraBits[value - 257];
    }
    /// <summary>
    /// Maps a length 3 to 258 to its symbol, the extra-bit value and the extra-bit count; e.g. 12
    /// falls between bases 11 and 13, so offset 8, symbol 265, bits 1, extrabits 1, while 258
    /// matches exactly and gives 285 with none.
    /// </summary>
    internal static void DecodeLength(int value ,out int index , out int bits, out int extrabits )
    {
        //数値が範囲内か判定するために配列のOffset位置を取得
        var offset1 =  Array.BinarySearch(LengthBases, value);
        // A miss returns the complement of the insertion point; one less is the largest base not
        // above value.
        if (offset1 < 0)
        {
            //マッチ無し
            offset1 = ~offset1 - 1;
        }

        index = offset1 + 257;
        bits = value - LengthBases[offset1];
        extrabits = LengthExtraBits[offset1];
    }

    /// <summary>
    /// Same lookup for distances, with the code index not offset; e.g. 100 falls after base 97,
    /// giving code 13, bits 3, extrabits 5.
    /// </summary>
    internal static void DecodeDistance( int value , out int index ,  out int bits , out int extrabits  )
    {
        var offset1 = Array.BinarySearch(DistanceBases, value);
        if (offset1 < 0)
        {
            offset1 = ~offset1 - 1;
        }

        index = offset1;
        bits = value - DistanceBases[offset1];
        extrabits = DistanceExtraBits[offset1];
    }

    /// <summary>
    /// rotation is the longest code length allowed and sets the number of package-merge rounds.
    /// </summary>
    internal static int[] LimitLengths(int[] list, int rotation)
    {
        return HuffmanBuilder.ComputeLimitedLengths(list, rotation);
    }


    /// <summary>
    /// 15 is the longest literal/length or distance code DEFLATE allows.
    /// </summary>
    internal static int[] LimitTo15Bits(int[] list)
    {
        return HuffmanBuilder.ComputeLimitedLengths(list, 15);
    }

    /// <summary>
    /// Extra bits after each repeat symbol of the code-length alphabet; every other symbol has
    /// none.
    /// </summary>
    internal static int RepeatExtraBits(int n)
    {
        switch (n)
        {
            case 16:
                return 2;
            case 17:
                return 3;
            case 18:
                return 7;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Encodes end entries from list[start] (end is a count, not an index) in the code-length
    /// alphabet; each 16, 17 or 18 is followed in the same output by its extra-bit value.
    /// </summary>
    internal static int[] RunLengthEncode(int[] list, int start, int end)
    {
        var ret = new IntBuffer();

        for (var n = 0; n < end;)
        {
            var size = 0;
            if (list[start + n] == 0)
            {
                size = 0;
                do
                {
                    size++;
                    if (n + size >= end)
                        break;
                    // 138 is the longest zero run symbol 18 can express (11 + 127).
                    if (size >= 138)
                        break ;
                } while (list[start + n + size] == 0);

                //0を17,18
                if (size < 3)
                {
                    //3未満は0のまま扱う
                    if (size >= 1)
                    {
                        ret.Add(0);
                    }

                    if (size >= 2)
                    {
                        ret.Add(0);
                    }
                }
                else if (size < 11)
                {
                    // Runs of 3 to 10 zeros use 17 with 3 extra bits; e.g. five zeros become 17,
                    // 2.
                    ret.Add(17);
                    ret.Add(size - 3);
                }
                else
                {
                    // Runs of 11 to 138 zeros use 18 with 7 extra bits.
                    ret.Add(18);
                    ret.Add(size - 11);
                }
                n += size;
            }
            else
            {
                // A nonzero length is written once itself first, because 16 repeats the previous
                // length.
                var j = list[start + n++];
                ret.Add(j);
                size = 0;
                while (n + size < end)
                {
                    // 16 covers 3 to 6 repeats, so at most six following copies are counted.
                    if (size >= 6)
                        break;
                    if (list[start + n + size] != j)
                        break;
                    size++;
                }

                // Fewer than three repeats are not consumed here and are written one by one later;
                // e.g. 8,8,8,8,8 gives 8, 16, 1.
                if (size >= 3)
                {
                    ret.Add(16);
                    ret.Add(size - 3);
                    n += size;
                }
            }
        }


        return ret.ToArray();
    }

    private sealed class HuffmanBuilder
    {
        /// <summary>
        /// Array.Sort(keys, items) sorts the frequencies ascending and carries the symbol indices
        /// along; zero frequencies are dropped, and the lengths found for the rest go back under
        /// their own symbols, so unused symbols keep length 0.
        /// </summary>
        internal static int[] ComputeLimitedLengths(int[] list, int rotationcount)
        {
            var ints = new int[list.Length];

            for (var i = 0; i < list.Length; i++)
            {
                ints[i] = i;
            }

            var ints1 = new int[list.Length];
            Array.Copy(list, ints1, list.Length);

            Array.Sort(ints1, ints);

            int n;
            //配列先頭の0は無駄なので削除
            for (n = 0; n < ints1.Length; n++)
            {
                if (ints1[n] != 0)
                    break;
            }

            var ints2 = new int[ints1.Length - n];
            Array.Copy(ints1, n, ints2, 0, ints2.Length);

            int[] list3;
            if (ints2.Length == 0)
            {
                list3 = new int[] { };
            }
            else if (ints2.Length == 1)
            {
                // A single used symbol still needs a 1-bit code.
                list3 = new[] { 1 };
            }
            else
            {
                list3 =  PackageMerge(ints2, rotationcount);
            }

            var ints4 = new int[list.Length];
            for (var k = 0; k < list3.Length; k++)
            {
                // list3 is in sorted order; ints maps each sorted position back to its symbol.
                ints4[ints[k + n]] = list3[k];
            }

            return ints4;
        }

        /// <summary>
        /// Package-merge: each round merges the original frequencies with packages made by summing
        /// adjacent pairs of the round before. Walking back from the last round, the first 2(n-1)
        /// items are taken; each original item taken adds one bit to that symbol's length, and the
        /// count of packages taken sets how many items to take in the round below.
        /// </summary>
        static int[] PackageMerge(int[] list, int rotationcount)
        {
            var roundlist = new int[rotationcount][];

            var inptlist = list.Length - 1;
            roundlist[0] = list;

            // An odd last item has no partner and is left out of the packages.
            var newlist = new int[list.Length / 2];
            for (var k = 0; k < newlist.Length; k++)
            {
                newlist[k] = list[k * 2] + list[k * 2 + 1];
            }

            for (var r = 1; r < rotationcount; r++)
            {
                var list1 = Align(newlist, list);
                roundlist[r] = list1;
                newlist = new int[list1.Length / 2];
                for (var k = 0; k < newlist.Length; k++)
                {
                    newlist[k] = list1[k * 2] + list1[k * 2 + 1];
                }
            }

            var list2 = new int[list.Length];
            for (var n = rotationcount - 1; n >= 0; n--)
            {
                var list3 = roundlist[n];

                var xc = 0;
                var x1 = 0;
                // E.g. frequencies 1,1,2,4 with three rounds give lengths 3,3,2,1.
                for (var k = 0; k < inptlist * 2; k++)
                {
                    // Items are matched to symbols by value in order, which works because Align
                    // puts an original frequency before an equal package.
                    if (x1 < list.Length && list[x1] == list3[k])
                    {
                        list2[x1]++;
                        x1++;
                    }
                    else
                    {
                        xc++;
                    }
                }

                inptlist = xc;
            }

            return list2;
        }


        /// <summary>
        /// Merges two ascending arrays into one; on a tie the element from list2 goes first.
        /// </summary>
        private static int[] Align(int[] list1, int[] list2)
        {
            var d0 = new int[list1.Length + list2.Length];

            int n;
            int i;
            for (i = 0, n = 0; i < list1.Length && n < list2.Length;)
            {
                if (list1[i] < list2[n])
                {
                    d0[i + n] = list1[i];
                    i++;
                }
                else
                {
                    d0[i + n] = list2[n];
                    n++;
                }
            }

            for (; i < list1.Length; i++)
            {
                d0[i + n] = list1[i];
            }

            for (; n < list2.Length; n++)
            {
                d0[i + n] = list2[n];
            }

            return d0;
        }
    }

    /// <summary>
    /// Pairs a symbol with its code while the tree builder splits symbols into subtrees.
    /// </summary>
    private struct CodeSymbol
    {
        internal ByteRange Code;
        internal UInt16 Symbol;
    }
}

    /// <summary>
    /// Grows by doubling from 16 slots; Add returns the index of the new value, and ToArray copies
    /// only the count values stored.
    /// </summary>
    class IntBuffer
    {
        int[] list;

        public IntBuffer()
        {
            list = new int[16];
        }
        public int Count {
            get
            {
                return count;
            }
        }

        public int this[int index] {
            get {
                return list[index];
            }
        }

        public int Add(int n0)
        {
            if (count == list.Length)
            {
                var list1 = new int[count * 2];
                Array.Copy(list,0,list1,0,count);
                list = list1;

            }

            list[count] = n0;
            return count++;
        }

        public int[] ToArray()
        {
            var l = new int[count];
            Array.Copy(list,0,l,0,count);
            return l;
        }

        int count;
    }

    /// <summary>
    /// Zero and One are followed for code bits 0 and 1; a node with IsLeaf set holds the decoded
    /// symbol in Value.
    /// </summary>
    internal sealed class HuffmanNode
    {
        internal bool IsLeaf;
        internal UInt16 Value ;
        internal HuffmanNode Zero ;
        internal HuffmanNode One ;
    }

    /// <summary>
    /// The literal/length and distance trees used together for one block.
    /// </summary>
    internal sealed class TreePair
    {
        internal HuffmanNode LiteralTree;
        internal HuffmanNode DistanceTree;
    }
