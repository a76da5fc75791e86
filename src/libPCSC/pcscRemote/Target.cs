namespace libPCSC.pcscRemote
{
    /// <summary>
    /// Names the endpoint a remote command is addressed to.
    /// </summary>
    public enum Target
    {
        ICC = 0,
        CT = 1,
        HOST = 2,
        DRIVER = 3
    } //End enum
} //End namespace
