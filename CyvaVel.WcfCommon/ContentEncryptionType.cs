namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// What ClientCryptographer encrypts: nothing, the content of the envelope element, or the
    /// content of the Body element (the headers stay readable).
    /// </summary>
    public enum ContentEncryptionType
    {
        None = 0,
        Element = 1,
        Body = 2
    }
}
