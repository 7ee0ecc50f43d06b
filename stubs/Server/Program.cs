// Stand-in for the client's cloud server (stubs/Server): a small HttpListener program on 127.0.0.1
// that serves the calls the client builds in Connection/RenleniaRequest (app server /cmd/ and
// /mcmd/, the comet server's /subscribeV2 and /httpPingV1, /static/exe/latestVersion and the
// download / web-edit URLs it hands out). Sign-in is a plain stand-in: it accepts only the account
// given on the command line. Usage:
//   mono Server.exe [--port=18765] [--user=user@renlenia.example] [--password=password]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    /// <summary>Error reply: status code plus the {errorCode, detailMsg, payload} body the client parses.</summary>
    class ApiError : Exception
    {
        public readonly int Status;
        public readonly string Code;
        public ApiError(int status, string code, string msg = null) : base(msg ?? code) { Status = status; Code = code; }
    }

    /// <summary>One request: query, body (decoded from gzip/deflate) and the reply being built.</summary>
    class Req
    {
        public HttpListenerContext Ctx;
        public NameValueCollection Query;
        public byte[] Body;
        JObject json;
        public int Status = 200;
        public string ContentType = "application/json; charset=UTF-8";
        public byte[] Reply;

        public string Path => Ctx.Request.Url.AbsolutePath;
        public string Host => Ctx.Request.Url.Authority;
        public string BodyText => Encoding.UTF8.GetString(Body);

        public JObject Json
        {
            get
            {
                if (json == null)
                {
                    var t = BodyText.Trim();
                    json = t.StartsWith("{") ? JObject.Parse(t) : new JObject();
                }
                return json;
            }
        }

        /// <summary>First of the names present in the query or the JSON body (the client's two generations name some fields differently).</summary>
        public JToken Field(params string[] names)
        {
            foreach (var n in names)
            {
                var q = Query[n];
                if (q != null) return q;
                if (Json.TryGetValue(n, StringComparison.OrdinalIgnoreCase, out var v) && v.Type != JTokenType.Null) return v;
            }
            return null;
        }

        public string Str(params string[] names) => Field(names)?.ToString();
        public long Long(long def, params string[] names) { var v = Field(names); return v == null ? def : Convert.ToInt64(v.ToString()); }
        public bool Bool(params string[] names) { var v = Field(names); return v != null && bool.TryParse(v.ToString(), out var b) && b; }
        public long Hex(string name) { var v = Query[name]; return v == null ? 0 : Convert.ToInt64(v, 16); }

        /// <summary>A path sent as byte[] (Json.NET writes Base64) or as plain text.</summary>
        public string PathField(params string[] names) => DecodePath(Str(names));

        public static string DecodePath(string v)
        {
            if (v == null) return null;
            if (v.Length == 0 || v.StartsWith("/")) return Store.Normalize(v);
            try
            {
                var s = Encoding.UTF8.GetString(Convert.FromBase64String(v));
                if (s.StartsWith("/")) return Store.Normalize(s);
            }
            catch (FormatException) { }
            return Store.Normalize(v);
        }

        /// <summary>Text sent as byte[] (Base64 in the JSON) or as a plain string.</summary>
        public static string DecodeText(string v)
        {
            if (string.IsNullOrEmpty(v) || v.Length % 4 != 0) return v;
            try
            {
                var s = new UTF8Encoding(false, true).GetString(Convert.FromBase64String(v));
                return s.Any(char.IsControl) ? v : s;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException) { return v; }
        }

        public void Send(object o) { Reply = Encoding.UTF8.GetBytes(o is string s ? s : JsonConvert.SerializeObject(o)); }
        public void NoContent() { Status = 204; Reply = null; }
        public void Lines(IEnumerable<object> items)
        {
            ContentType = "text/plain; charset=UTF-8";
            Reply = Encoding.UTF8.GetBytes(string.Concat(items.Select(i => JsonConvert.SerializeObject(i) + "\n")));
        }
        public void Header(string name, string value) => Ctx.Response.AddHeader(name, value);
    }

    class Program
    {
        static readonly byte[] SignatureKey = Encoding.ASCII.GetBytes("CLIENT_SIGNATURE_KEY_PLACEHOLDER");

        static void Main(string[] args)
        {
            int port = 18765;
            string user = "user@renlenia.example", password = "password";
            foreach (var a in args)
            {
                if (a.StartsWith("--port=")) port = int.Parse(a.Substring(7));
                else if (a.StartsWith("--user=")) user = a.Substring(7);
                else if (a.StartsWith("--password=")) password = a.Substring(11);
                else if (int.TryParse(a, out var p)) port = p;
            }
            // Long polls hold a pool thread each while they wait.
            ThreadPool.SetMinThreads(32, 32);
            var api = new Api(new Store(user, password));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Server stand-in listening on http://127.0.0.1:" + port + "/ for account " + user);
            while (true)
            {
                var ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(api, ctx));
            }
        }

        static void Serve(Api api, HttpListenerContext ctx)
        {
            var r = new Req { Ctx = ctx };
            try
            {
                r.Query = HttpUtility.ParseQueryString(ctx.Request.Url.Query, Encoding.UTF8);
                r.Body = ReadBody(ctx.Request);
                CheckSignature(ctx.Request, r.Body);
                api.Dispatch(r);
            }
            catch (ApiError e)
            {
                r.Status = e.Status;
                r.ContentType = "application/json; charset=UTF-8";
                r.Send(new { errorCode = e.Code, detailMsg = e.Message, payload = (string)null });
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is OverflowException)
            {
                r.Status = 400;
                r.Send(new { errorCode = "IllegalArgument", detailMsg = e.Message, payload = (string)null });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                r.Status = 500;
                r.Send(new { errorCode = "InternalError", detailMsg = e.Message, payload = (string)null });
            }
            Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " -> " + r.Status);
            try
            {
                var resp = ctx.Response;
                resp.StatusCode = r.Status;
                if (r.Reply != null)
                {
                    resp.ContentType = r.ContentType;
                    var data = r.Reply;
                    // Replies are gzipped when the client asks for it, as the client reads Content-Encoding.
                    if ((ctx.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip") && r.Status == 200)
                    {
                        var ms = new MemoryStream();
                        using (var gz = new GZipStream(ms, CompressionMode.Compress, true)) gz.Write(data, 0, data.Length);
                        data = ms.ToArray();
                        resp.AddHeader("Content-Encoding", "gzip");
                    }
                    resp.ContentLength64 = data.Length;
                    resp.OutputStream.Write(data, 0, data.Length);
                }
                resp.Close();
            }
            catch (Exception e) { Console.Error.WriteLine("reply failed: " + e.Message); }
        }

        static byte[] ReadBody(HttpListenerRequest req)
        {
            if (!req.HasEntityBody) return new byte[0];
            Stream s = req.InputStream;
            var enc = (req.Headers["Content-Encoding"] ?? "").ToLowerInvariant();
            if (enc == "gzip") s = new GZipStream(s, CompressionMode.Decompress);
            else if (enc == "deflate") s = Inflate(s);
            var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>Deflate bodies may come raw or with a zlib header; the header (2 bytes) is skipped when present.</summary>
        static Stream Inflate(Stream s)
        {
            var ms = new MemoryStream();
            s.CopyTo(ms);
            var b = ms.ToArray();
            int off = b.Length > 2 && (b[0] & 0x0f) == 8 && ((b[0] << 8) | b[1]) % 31 == 0 ? 2 : 0;
            return new DeflateStream(new MemoryStream(b, off, b.Length - off), CompressionMode.Decompress);
        }

        /// <summary>X-Client-Signature = HMAC-SHA256 of the body under the code's placeholder key (hex or Base64).</summary>
        static void CheckSignature(HttpListenerRequest req, byte[] body)
        {
            var sig = req.Headers["X-Client-Signature"];
            if (sig == null) return;
            byte[] mac;
            using (var h = new HMACSHA256(SignatureKey)) mac = h.ComputeHash(body);
            if (!sig.Equals(Store.Hex(mac), StringComparison.OrdinalIgnoreCase) && sig != Convert.ToBase64String(mac))
                throw new ApiError(403, "IllegalArgument", "bad client signature");
        }
    }
}
