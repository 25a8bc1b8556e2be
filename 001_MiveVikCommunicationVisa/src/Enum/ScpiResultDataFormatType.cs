namespace MiveVik.Communication.Enum
{
    /// <summary>
    /// Format of the data a read returns: plain text, or a definite-length binary block
    /// (#&lt;digits&gt;&lt;length&gt;&lt;bytes&gt;) whose bytes are returned without the header.
    /// </summary>
    public enum ScpiResultDataFormatType
    {
        Text,
        BinaryBlock
    }
}
