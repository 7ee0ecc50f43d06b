namespace Downstream
{
    /// <summary>
    /// Finds content-defined chunk boundaries one byte at a time (<see cref="ContentChunkHasher"/>).
    /// </summary>
    internal interface IBoundaryDetector
    {
        bool IsBoundary(byte value);

        void Reset();
    }

    /// <summary>
    /// A boundary detector whose mask (how often boundaries fall) can be changed on reset, as
    /// <see cref="BoundaryDetectorFactory"/> hands out per thread.
    /// </summary>
    internal interface BoundaryDetectorBase : IBoundaryDetector
    {
        void Reset(ulong mask);
    }

    /// <summary>A hash over the last bytes fed in (<see cref="RollingHasher"/>).</summary>
    internal interface IRollingHasher
    {
        void Update(byte value);

        ulong GetHash();

        void Reset();
    }

    /// <summary>Kinds of members a <see cref="MemberKindAttribute"/> says are reached by reflection.</summary>
    [System.Flags]
    internal enum MemberKind
    {
        None = 0
    }

    /// <summary>The server's answer to a captcha request (<see cref="ApiEndpoints.GetCaptcha"/>).</summary>
    public class CaptchaResponse
    {
    }
}

namespace Downstream
{
    /// <summary>Names shared with the client's Windows services.</summary>
    internal static class SharedStrings
    {
        /// <summary>The USN change-journal service that <see cref="UsnJournalPipeClient"/> talks to.</summary>
        public const string RENLENIA_USN_JOURNAL_SERVICE_NAME = "RenleniaUsnJournal";
    }
}

namespace Downstream
{
    /// <summary>The server's answer to a link request (office edit, discussion): the link path.</summary>
    internal class LinkUrlResponse
    {
        [Newtonsoft.Json.JsonProperty("url")]
        public string Url { get; set; }
    }

    internal partial class ApiEndpoints
    {
        /// <summary>A metadata write whose new version the caller does not need.</summary>
        private static void SendWriteMetaRequest(SolsaTec.Connection.RenleniaRequest request)
        {
            SendRequestForVersion(request);
        }
    }
}

namespace SolsaTec.Interceptor
{
    /// <summary>Which file extensions are program source code (the source-file interceptors count them).</summary>
    public static class CodeExtensionUtils
    {
        private static readonly System.Collections.Generic.HashSet<string> SourceExtensions =
            new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
            {
                ".c", ".h", ".cc", ".cpp", ".hpp", ".cxx", ".cs", ".java", ".kt", ".scala", ".go", ".rs", ".py",
                ".rb", ".php", ".js", ".jsx", ".ts", ".tsx", ".m", ".mm", ".swift", ".vb", ".fs", ".lua", ".pl",
                ".sh", ".ps1", ".sql"
            };

        /// <summary><paramref name="extension"/> with or without its leading dot.</summary>
        public static bool IsSourceCode(string extension)
        {
            if (string.IsNullOrEmpty(extension)) return false;
            return SourceExtensions.Contains(extension.StartsWith(".") ? extension : "." + extension);
        }
    }
}

namespace Downstream
{
    internal partial class ApiEndpoints
    {
        private static long ExecuteWriteMetaRequest(SolsaTec.Connection.RenleniaRequest request) => SendRequestForVersion(request);
    }

}

namespace Downstream
{
    internal partial class ApiEndpoints
    {
        /// <summary>Keeps the local record of an object whose metadata the server already has (case variants).</summary>
        public static void UpdateMetaData(SolsaTec.Common.RenleniaObject oldObject, SolsaTec.Common.RenleniaObject newObject) =>
            UpdateNSObjectToDatabase(oldObject, newObject);
    }
}


namespace Downstream
{
    /// <summary>Reply header names and encodings of the server's paged replies.</summary>
    internal static class Config
    {
        /// <summary>The event id the next page starts from (RenleniaRequest.LATEST_EVENTID_HEADER in the older code).</summary>
        public const string HEADER_FIELD_NEXT_EVENT_ID = "x-latest-event";

        /// <summary>Present while the server has more to send (RenleniaRequest.MORE_DATA_HEADER in the older code).</summary>
        public const string HEADER_FIELD_NEXT = "x-more-data";

        public const string HTTP_CONTENT_ENCODING_GZIP = "gzip";
    }
}
