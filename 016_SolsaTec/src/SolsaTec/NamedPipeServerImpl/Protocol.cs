namespace SolsaTec.NamedPipeServerImpl
{
    /// <summary>
    /// Server error codes the Outlook add-in pipe server compares with a failed request's
    /// RequestException.ErrorCode.
    /// </summary>
    internal static class Protocol
    {
        internal static class ErrorCodes
        {
            // The server refuses the share until the account's phone number is verified. The
            // code's text is not in the source; it is given in the form of the server's other
            // codes (RequestException.ERROR_CODE_*, e.g. "OperationNotAllowed").
            public const string OPERATION_NOT_CAPTCHA_VERIFIED = "OperationNotCaptchaVerified";
        }
    }
}
