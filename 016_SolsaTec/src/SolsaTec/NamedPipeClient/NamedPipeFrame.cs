/*
 * Builds and checks named-pipe frames. The generic factories take any magic byte, the response
 * factories always stamp the private 0xED constant, and IsValid accepts either magic only when the
 * declared length agrees with the body.
 */
using System;
using System.Text;
using log4net;

namespace SyvoNor.NamedPipe
{
    /// <summary>
    /// One message on the named pipe: a magic byte, a code byte, a 16-bit length and an optional
    /// body. Compiled into SyvoNor (the one frame class of both client generations).
    /// </summary>
    public class NamedPipeFrame
    {
        /// <summary>
        /// Magic byte of the newer clients' requests; servers answer with the request's magic.
        /// </summary>
        public const byte REQUEST = 0xEE;

        /// <summary>
        /// Both response codes alias PipeReturnCode values, so they stay in step with that type.
        /// </summary>
        public const byte RESPONSE_SUCCESS = PipeReturnCode.Ok;

        public const byte RESPONSE_ERROR = PipeReturnCode.GenericError;

        /// <summary>
        /// The constructor stores its arguments as given without checking them; call IsValid to
        /// test their consistency.
        /// </summary>
        public NamedPipeFrame(byte magicNumber, byte code, ushort contentLength, byte[] body) 
        {
            this.magicNumber = magicNumber;
            this.code = code;
            this.contentLength = contentLength;
            this.body = body;
        }

        public static NamedPipeFrame NewEmptyFrame(byte magicNumber, byte code)
        {
            return new NamedPipeFrame(magicNumber, code, 0, null);
        }

        /// <summary>
        /// The length is cast to ushort, so a body over 65535 bytes wraps: 65536 bytes gives length
        /// 0 and 70000 gives 4464, and either frame then fails IsValid. A null body throws here.
        /// </summary>
        public static NamedPipeFrame NewFrameWithBody(byte magicNumber, byte code, byte[] body)
        {
            return new NamedPipeFrame(magicNumber, code, (ushort)body.Length, body);
        }

        public static NamedPipeFrame NewEmptyResponse(byte code)
        {
            return new NamedPipeFrame(RENLENIA_MAGIC_NUMBER, code , 0, null);
        }

        public static NamedPipeFrame NewResponseWithBody(byte code, byte[] body)
        {
            return new NamedPipeFrame(RENLENIA_MAGIC_NUMBER, code , (ushort)body.Length, body);
        }

        public bool IsValid()
        {
            bool isMagicValid = false;
            bool isContentValid = false;
            if (magicNumber == RENLENIA_MAGIC_NUMBER || magicNumber == REQUEST)
                isMagicValid = true;
            // Valid content is either a non-null body of exactly contentLength bytes, or length 0
            // with a null body. A zero-length array body is therefore invalid, which is what
            // NewFrameWithBody produces when given an empty array.
            if (contentLength > 0 && body != null && body.Length == contentLength)
                isContentValid = true;
            else if (contentLength == 0 && body == null)
                isContentValid = true;
            else
                isContentValid = false;
            return isMagicValid && isContentValid;
        }

        private const byte RENLENIA_MAGIC_NUMBER = 0xED;

        private byte magicNumber;
        public byte MagicNumber
        {
            get { return this.magicNumber; }
        }

        private byte code;
        public byte Code
        {
            get { return this.code; }
        }

        private UInt16 contentLength = 0;
        public UInt16 ContentLength
        {
            get { return this.contentLength; }
        }

        private byte[] body;
        public byte[] Body
        {
            get { return this.body; }
        }

        public override string ToString()
        {
            // The body is decoded as UTF-16 for display, whatever bytes it actually holds.
            return string.Format("ShellFrame: [magicNumber:{0}, code:{1}, contentLength:{2}, body:{3}]",
                this.magicNumber, this.code, this.contentLength,
                this.body == null ? "null" : System.Text.Encoding.Unicode.GetString(this.body));
        }
    }
}
