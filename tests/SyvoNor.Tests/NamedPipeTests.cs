using System;
using System.Text;
using SyvoNor.NamedPipe;
using Xunit;

namespace SyvoNor.Tests
{
    public class NamedPipeTests
    {
        private const byte CODE_ECHO = 0x21;
        private const byte CODE_FAIL = 0x22;

        // Answers CODE_ECHO with the request body upper-cased and CODE_FAIL with an error code.
        private sealed class EchoServer : AbstractNamedPipeServer
        {
            public EchoServer(string name) : base(name, 2) { }

            protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
            {
                if (!request.IsValid())
                {
                    return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, PipeReturnCode.InvalidRequest);
                }
                if (request.Code == CODE_FAIL)
                {
                    return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, NamedPipeFrame.RESPONSE_ERROR);
                }
                string text = Encoding.UTF8.GetString(request.Body ?? new byte[0]).ToUpperInvariant();
                return NamedPipeFrame.NewFrameWithBody(request.MagicNumber, NamedPipeFrame.RESPONSE_SUCCESS, Encoding.UTF8.GetBytes(text));
            }
        }

        private sealed class EchoClient : AbstractNamedPipeClient
        {
            public EchoClient(string name) : base(name) { }

            public string Echo(string text) => SendRequestWithResponse(CODE_ECHO, Encoding.UTF8.GetBytes(text));

            public void Fail() => SendRequestCheckResponse(CODE_FAIL, null);

            public NamedPipeFrame Send(NamedPipeFrame frame) => SendRequest(frame, true);
        }

        [Fact]
        public void ClientAndServerExchangeFramesOverANamedPipe()
        {
            string name = @"\\.\pipe\SyvoNorTest" + Guid.NewGuid().ToString("N");
            new EchoServer(name).Start();
            var client = new EchoClient(name);

            Assert.Equal("HELLO PIPE", client.Echo("hello pipe"));
            // One connection per request: a second request works the same way.
            Assert.Equal("AGAIN", client.Echo("again"));

            NamedPipeFrame reply = client.Send(NamedPipeFrame.NewEmptyFrame(NamedPipeFrame.REQUEST, CODE_ECHO));
            Assert.True(reply.IsValid());
            Assert.Equal(NamedPipeFrame.REQUEST, reply.MagicNumber);
            Assert.Equal(0, reply.ContentLength);
            Assert.Null(reply.Body);

            var error = Assert.Throws<NamedPipeException>(() => client.Fail());
            Assert.Equal(PipeReturnCode.GenericError, error.ReturnCode);
        }

        [Fact]
        public void ServerRepliesInvalidToAFrameWithAnUnknownMagic()
        {
            string name = "SyvoNorTest" + Guid.NewGuid().ToString("N");
            new EchoServer(name).Start();

            NamedPipeFrame reply = new EchoClient(name).Send(NamedPipeFrame.NewEmptyFrame(0x42, CODE_ECHO));

            Assert.Equal(PipeReturnCode.InvalidRequest, reply.Code);
        }

        [Fact]
        public void FrameValidityRules()
        {
            Assert.True(NamedPipeFrame.NewEmptyResponse(0x31).IsValid());
            Assert.True(NamedPipeFrame.NewFrameWithBody(NamedPipeFrame.REQUEST, 1, new byte[] { 1, 2 }).IsValid());
            Assert.False(NamedPipeFrame.NewEmptyFrame(0x42, 1).IsValid());
            // The length must match the body.
            Assert.False(new NamedPipeFrame(NamedPipeFrame.REQUEST, 1, 3, new byte[] { 1, 2 }).IsValid());
            Assert.False(new NamedPipeFrame(NamedPipeFrame.REQUEST, 1, 0, new byte[0]).IsValid());
        }
    }
}
