using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using App.Resources;
using Client.Tests.Engine;
using SolsaTec.Commands;
using SolsaTec.Common;
using SolsaTec.LANSync;
using SolsaTec.LANSync.Client;
using SolsaTec.LANSync.Server;
using Xunit;

namespace Client.Tests.Services
{
    /// <summary>
    /// LAN sync: a file this machine holds (recorded in the sync folder's object table) is fetched by a
    /// peer's LANSyncClient from the LANSyncServer on 127.0.0.1 (fixed port 34642), header and body
    /// encrypted with the folder's LAN key from the server's sandbox info.
    /// </summary>
    [Collection(Client.Tests.Core.ClientState.Name)]
    public class LanSyncTests
    {
        [Fact]
        public void FileIsFetchedFromAPeerOverTheLan()
        {
            // Signed in: the folder's context holds the server's sandbox info (channel id, LAN key).
            var context = SignedInClient.Current.Context;
            var content = Encoding.UTF8.GetBytes("held by this machine");
            var local = Path.Combine(context.Name.LocalAbsPath, "lan.txt");
            File.WriteAllBytes(local, content);
            var path = RenleniaPath.FromRenleniaPath(context.Name, "/lan.txt");
            string hash;
            using (var sha = SHA256.Create())
            {
                hash = Convert.ToBase64String(sha.ComputeHash(content));
            }
            AccountApi.AddObject(RenleniaObject.Builder.FileBuilder(path, new FileFingerprint(local), 1, hash).Build());

            new LANSyncServer().Start();
            var command = new DownstreamObjectCommand.Builder(path, ObjectType.FILE, 2, false, "peer", null)
                .Size(content.Length).SHA256HashBase64(hash).Build();
            var peer = new NSPeer("this machine", IPAddress.Loopback, IPAddress.Loopback);
            GetFileResult result = null;
            for (int i = 0; result == null; i++)
            {
                try
                {
                    result = new LANSyncClient(context, peer).GetFile(command);
                }
                catch (Exception e) when ((e is IOException || e is SocketException) && i < 50)
                {
                    Thread.Sleep(100); // the server's listener thread is still starting
                }
            }

            Assert.Equal(LANSyncHeader.MsgCode.GET_FILE_SUCCESS, result.ReturnCode);
            Assert.Equal(hash, result.Sha256HashBase64);
            using (var body = new MemoryStream())
            {
                result.Stream.CopyTo(body);
                result.Stream.Dispose();
                Assert.Equal(content, body.ToArray());
            }
        }
    }
}
