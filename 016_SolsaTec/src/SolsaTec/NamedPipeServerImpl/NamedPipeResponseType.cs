namespace SolsaTec.NamedPipeServerImpl
{
    /// <summary>
    /// Result codes the client's pipe servers put in a reply frame's code byte (the Outlook add-in
    /// pipe reads them): one success code, then the refusals.
    /// </summary>
    public enum NamedPipeResponseType : byte
    {
        WELL_FORMED_GOOD = 0x10,
        BAD_FORMAT = 0x11,
        UNEXPECTED_REQUEST_TYPE = 0x12,
        RENLENIA_NOT_RUNNING = 0x13,
        SANBOX_NOT_MAINTAINED = 0x14,
        PHONE_VERIFY_REQUIRED = 0x15,
        IGNORE_TARGET_NS_PATH_TOO_LONG = 0x16,
        IGNORE_TARGET_NS_PATH_FORBIDED_TYPE = 0x17
    }
}
