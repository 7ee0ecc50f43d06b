/*
 * Declares TLS protocol flags, a callback taking a status code and headers, and a factory
 * interface that turns a URI into a WebRequest.
 */
using System;
using System.Net;

namespace Renlenia.LibCurl.Http;

/// <summary>
/// Members combine with bitwise OR; None is the empty set.
/// </summary>
[Flags]
public enum SslProtocols
{
    None = 0,
    Tls = 192,
    Tls11 = 768,
    Tls12 = 3072,
    Tls13 = 12288
}

public delegate void HttpContinueDelegate(int StatusCode, WebHeaderCollection httpHeaders);

public interface IWebRequestCreate
{
    WebRequest Create(Uri uri);
}
