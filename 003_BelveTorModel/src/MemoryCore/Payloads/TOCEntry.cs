namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// One payload of a TOC file: its type and version, and where its bytes lie (from the start of
    /// the file).
    /// </summary>
    public struct TOCEntry
    {
        public const int SIZE_BYTES = 20;

        public PayloadType PayloadType;
        public uint Version;
        public uint ComponentIndex;
        public uint Offset;
        public uint Size;
    }
}
