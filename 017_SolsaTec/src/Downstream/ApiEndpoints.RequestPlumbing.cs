using System;
using System.IO;
using System.Net;
using SolsaTec.Common;
using SolsaTec.Connection;
using SolsaTec.Connection.Shims;
using SolsaTec.DAO;
using SolsaTec.Helpers;

namespace Downstream
{
    /// <summary>
    /// The request plumbing the other ApiEndpoints parts call (session header, version and
    /// object-name replies, existence checks), the local object records that follow a server
    /// change, and the stream wrappers that apply the enterprise speed limit to transfers.
    /// </summary>
    internal partial class ApiEndpoints
    {
        #region Session header

        /// <summary>The Authorization value of a signed-in request: user and machine (base64) and the session token.</summary>
        private static string GetAuthToken() => RenleniaRequestHelper.GetAuthorizationHeader();

        private static string GetSessionContext() => GetAuthToken();

        private static string GetSid() => GetAuthToken();

        private static string GetRenleniaEnvironment() => GetAuthToken();

        #endregion

        #region Listing

        /// <summary>The server entries of one folder (all pages), for filling an on-demand folder.</summary>
        public static System.Collections.Generic.List<DownstreamObjectEntityBean> ListDirectoryEntities(RenleniaPath dir)
        {
            return FetchDirectoryEntities(dir.Sandbox.Identifier, dir.ToRenleniaPath(), null);
        }

        #endregion

        #region Badge

        /// <summary>
        /// The token the badge helper presents to the badge event server, with that server's host
        /// and scheme (handed on to the badge over the badge pipe).
        /// </summary>
        public static BadgeServerTokenResponse GetBadgeServerToken()
        {
            var request = RenleniaRequest.MakeGetBadgeServerTokenRequest(GetAuthToken());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request, null))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<BadgeServerTokenResponse>(response);
            }
        }

        #endregion

        #region Replies

        /// <summary>Sends a metadata write and returns the object version the server assigned.</summary>
        private static long SendRequestForVersion(RenleniaRequest request)
        {
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<UpdateResponse>(response).version;
            }
        }

        /// <summary>Sends an object upload and returns the name the server stored it under.</summary>
        private static string SendStoreRequest(RenleniaRequest request)
        {
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                return RenleniaNetManager.RetrieveJsonObjectFromResponse<ObjectNameResponse>(response).name;
            }
        }

        /// <summary>
        /// True when the server has the block (list); false only on a 404 whose error code names
        /// that kind of object, any other failure is thrown.
        /// </summary>
        private static bool CheckExists(RenleniaRequest request, bool isBlockList)
        {
            try
            {
                RenleniaNetManager.SendNoResponseEntityRequest(request);
                return true;
            }
            catch (RequestException e)
            {
                if (e.ReturnCode == HttpStatusCode.NotFound
                    && (isBlockList ? "BlockListNotFound" : "BlockNotFound").Equals(e.ErrorCode))
                {
                    return false;
                }
                throw;
            }
        }

        public static EtpConfBean GetEtpConf() => RenleniaRequestHelper.GetEtpCustomizedConf(null, ClientConfig.Instance.UseSsl);

        #endregion

        #region Local object records

        /// <summary>Adds the record, or replaces the one already kept for its path.</summary>
        public static void SaveObject(RenleniaObject renleniaObject)
        {
            var existing = RenleniaObjectDAO.GetObject(renleniaObject.NsPath);
            if (existing == null)
            {
                RenleniaRequestHelper.InsertToLocalDB(renleniaObject);
            }
            else
            {
                RenleniaRequestHelper.ReplaceDBRecord(existing, renleniaObject);
            }
        }

        public static void PrepareLocalItem(RenleniaObject renleniaObject) => SaveObject(renleniaObject);

        public static void UpdateLocalExAttr(RenleniaObject renleniaObject) => SaveObject(renleniaObject);

        /// <summary>Replaces <paramref name="oldObject"/> (or adds when there was none) with <paramref name="newObject"/>.</summary>
        public static void UpdateNSObjectToDatabase(RenleniaObject oldObject, RenleniaObject newObject)
        {
            if (oldObject == null)
            {
                SaveObject(newObject);
            }
            else
            {
                RenleniaRequestHelper.ReplaceDBRecord(oldObject, newObject);
            }
        }

        public static void Insert(RenleniaObject oldObject, RenleniaObject newObject) => UpdateNSObjectToDatabase(oldObject, newObject);

        public static void ReplaceObject(RenleniaObject oldObject, RenleniaObject newObject) => UpdateNSObjectToDatabase(oldObject, newObject);

        public static void UpdateObject(RenleniaObject oldObject, RenleniaObject newObject) => UpdateNSObjectToDatabase(oldObject, newObject);

        public static void ReplicateMetadata(RenleniaObject oldObject, RenleniaObject newObject) => UpdateNSObjectToDatabase(oldObject, newObject);

        /// <summary>Drops the record and its signature file (a folder drops its signature directory).</summary>
        public static void Delete(RenleniaObject renleniaObject) => RenleniaRequestHelper.DeleteFromLocalDB(renleniaObject);

        public static void DeleteMetaData(RenleniaObject renleniaObject) => Delete(renleniaObject);

        public static void ReplicateDeletion(RenleniaObject renleniaObject) => Delete(renleniaObject);

        public static void RecordSubdirectoriesFromSubEntries(RenleniaPath dirPath, System.Collections.Generic.IEnumerable<RenleniaObject> children)
        {
            RenleniaObjectDAO.InsertDirChildren(dirPath, System.Linq.Enumerable.ToList(children));
        }

        #endregion

        #region Transfer streams

        /// <summary>Reads and writes through the enterprise speed limit (ClientConfig.SpeedLimit).</summary>
        public static Stream WrapStream(Stream stream, bool upload) => new ThrottledStream(stream, ClientConfig.Instance.SpeedLimit);

        public static Stream WrapInputStream(Stream stream) => WrapStream(stream, true);

        public static Stream WrapDownloadStream(Stream stream) => WrapStream(stream, false);

        public static Stream OpenStreamForRead(Stream stream) => WrapStream(stream, false);

        /// <summary>A download body made seekable: copied to a temporary file that is deleted when closed.</summary>
        public static Stream MakeSeekableStream(Stream stream)
        {
            if (stream.CanSeek)
            {
                return stream;
            }
            var temp = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920,
                FileOptions.DeleteOnClose);
            WrapDownloadStream(stream).CopyTo(temp);
            temp.Seek(0, SeekOrigin.Begin);
            return temp;
        }

        private sealed class ThrottledStream : Stream
        {
            private readonly Stream inner;
            private readonly RateLimiter limiter;

            public ThrottledStream(Stream inner, RateLimiter limiter)
            {
                this.inner = inner;
                this.limiter = limiter;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int allowed = limiter == null ? count : (int)Math.Max(1, limiter.Consume(count));
                int read = inner.Read(buffer, offset, allowed);
                if (limiter != null && read < allowed) limiter.ReturnTokens(allowed - read);
                return read;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                while (count > 0)
                {
                    int allowed = limiter == null ? count : (int)Math.Max(1, limiter.Consume(count));
                    inner.Write(buffer, offset, allowed);
                    offset += allowed;
                    count -= allowed;
                }
            }

            public override bool CanRead => inner.CanRead;
            public override bool CanSeek => inner.CanSeek;
            public override bool CanWrite => inner.CanWrite;
            public override long Length => inner.Length;
            public override long Position { get => inner.Position; set => inner.Position = value; }
            public override void Flush() => inner.Flush();
            public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
            public override void SetLength(long value) => inner.SetLength(value);

            protected override void Dispose(bool disposing)
            {
                if (disposing) inner.Dispose();
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}

namespace Downstream
{
    /// <summary>Reply of the badge server token request (ApiEndpoints.GetBadgeServerToken).</summary>
    internal class BadgeServerTokenResponse
    {
        [Newtonsoft.Json.JsonProperty("token")]
        public string Token { get; set; }

        [Newtonsoft.Json.JsonProperty("domainName")]
        public string DomainName { get; set; }

        [Newtonsoft.Json.JsonProperty("useSSL")]
        public bool UseSSL { get; set; }
    }
}
