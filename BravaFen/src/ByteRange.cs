internal struct ByteRange
{
    internal int StartByte;
    internal int EndByte;
}
