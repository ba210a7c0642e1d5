namespace Common.Utilities.Security.Data
{
    public enum SignatureFileFormat
    {
        Bmp,
        Png,
        /// <summary>The bitmap as captured.</summary>
        Uncompressed = Bmp
    }
}
