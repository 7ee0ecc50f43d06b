using System.Net;

namespace SolsaTec.GUI
{
    /// <summary>
    /// HTTP statuses the sign-in dialog compares server replies with.
    /// </summary>
    internal static class HttpStatus
    {
        internal const HttpStatusCode INTERNAL_SERVER_ERROR = HttpStatusCode.InternalServerError;
    }
}
