namespace Renlenia.COMLocalServer.Interop
{
    public static class HResults
    {
        /// <summary>
        /// The success value for an HRESULT to indicate no error occured.
        /// </summary>
        public const int S_OK = 0x00000000;

        /// <summary>
        /// The success value for an HRESULT to indicate no error occured but the result was false.
        /// </summary>
        public const int S_FALSE = 0x00000001;

        /// <summary>
        /// The error value for when a method is not implemented.
        /// </summary>
        public const int E_NOTIMPL = unchecked((int)0x80004001);

        /// <summary>
        /// Returned when a requested COM interface is not supported.
        /// </summary>
        public const int E_NOINTERFACE = unchecked((int) 0x80004002);

        /// <summary>
        /// The error value for when a COM pointer is invalid.
        /// </summary>
        public const int E_POINTER = unchecked((int)0x80004003);

        /// <summary>
        /// The error value for when a method unexpectedly aborts.
        /// </summary>
        public const int E_ABORT = unchecked((int)0x80004004);

        /// <summary>
        /// The error value for when a method fails non-specifically.
        /// </summary>
        public const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// The error value for when a method is passed an invalid argument.
        /// </summary>
        public const int E_INVALIDARG = unchecked((int)0x80070057);

        /// <summary>
        /// The error value for when a method is denied access.
        /// </summary>
        public const int E_ACCESSDENIED = unchecked((int)0x80070005);

        /// <summary>
        /// Indicates that there was not enough memory for a memory request.
        /// </summary>
        public const int E_OUTOFMEMORY = unchecked((int) 0x8007000E);

        /// <summary>
        /// The error value for when an unexpected error occurs.
        /// </summary>
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);

        /// <summary>
        /// Marks an operation whose result is not yet available.
        /// </summary>
        public const int E_PENDING = unchecked((int)0x8000000A);

        /// <summary>
        /// Constructs a HRESULT from a severity, a facility and a code.
        /// </summary>
        public static int MAKE_HRESULT(uint sev, uint fac, uint code)
        {
            // Severity goes in bit 31, facility in bits 16–30, code in bits 0–15; a code wider
            // than 16 bits spills into the facility. Example: MAKE_HRESULT(1, 7, 5) = 0x80070005,
            // which equals E_ACCESSDENIED.
            return unchecked((int)((sev << 31) | (fac << 16) | code));
        }
    }
}
