namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// The start of a TOC file: what the file is, its version and how many entries follow.
    /// </summary>
    public struct TOCHeader
    {
        /// <summary>"TOC1", the first four bytes of every TOC file.</summary>
        public const uint MAGIC = 0x31434F54;
        public const int SIZE_BYTES = 16;

        public PayloadType OverallPayloadType;
        public uint Version;
        public uint EntryCount;
    }
}
