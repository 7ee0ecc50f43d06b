/*
 * One-byte status codes sent over the pipe, with the add-in subclass adding its own. The values
 * start at 0xE1 and fit NamedPipeException.ReturnCode.
 */
namespace SyvoNor.NamedPipe {
    public class PipeReturnCode {
        public const byte Ok = (byte)0xe1;
        public const byte GenericError = (byte)0xE2;
        public const byte InvalidRequest = (byte)0xE3;
        public const byte UnknownRequestType = (byte)0xe4;
        public const byte NetworkError = (byte)0xe5;
    }

    public class OutlookAddInPipeReturnCode : PipeReturnCode {
        public const byte PhoneNotVerified = (byte)0xea;
        public const byte IgnoredFile = (byte)0xeb;
        public const byte FileTooLarge = (byte)0xec;
    }

}
