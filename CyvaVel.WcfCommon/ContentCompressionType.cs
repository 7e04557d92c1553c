namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// How CommonMessageEncoder compresses a message after the inner encoder has written it.
    /// </summary>
    public enum ContentCompressionType
    {
        None = 0,
        GZip = 1
    }
}
