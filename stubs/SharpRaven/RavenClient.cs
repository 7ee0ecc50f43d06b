// Stand-in for SharpRaven's RavenClient: only what 013 calls (the constructor, which takes the
// project's DSN apart as the real client does; nothing is sent from here).
using System;

namespace SharpRaven
{
    public class RavenClient
    {
        /// <exception cref="ArgumentException">The DSN is not a URL with a public key and a project id.</exception>
        public RavenClient(string dsn)
        {
            if (!Uri.TryCreate(dsn, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.UserInfo) || uri.AbsolutePath.Trim('/').Length == 0)
            {
                throw new ArgumentException("Invalid DSN: " + dsn, nameof(dsn));
            }

            PublicKey = uri.UserInfo.Split(':')[0];
            ProjectId = uri.AbsolutePath.Trim('/');
            SentryUri = new Uri(uri.GetLeftPart(UriPartial.Authority) + "/api/" + ProjectId + "/store/");
        }

        public string PublicKey { get; }

        public string ProjectId { get; }

        public Uri SentryUri { get; }
    }
}
