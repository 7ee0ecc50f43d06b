/*
 * Wraps either a System.Net HttpWebResponse or a Renlenia.LibCurl one behind a single surface, so
 * response-handling code works with both. Each constructor sets one field and nulls the other.
 * Every member forwards to whichever field is non-null, checking the .NET response first, and
 * throws the shared InvalidOperationException when both are null.
 */
using System;
using System.IO;
using System.Net;

namespace SolsaTec.Connection.Shims
{
	public class HttpWebResponseShim : IDisposable
	{
		private readonly HttpWebResponse _httpWebResponse;
		private readonly Renlenia.LibCurl.Http.HttpWebResponse _libcurlHttpWebResponse;

		/// <summary>
		/// Passing a null response here leaves both fields null, and every forwarding member then
		/// throws.
		/// </summary>
		public HttpWebResponseShim(HttpWebResponse webResponse)
		{
			this._httpWebResponse = webResponse;
			this._libcurlHttpWebResponse = null;
		}

		/// <summary>
		/// RenleniaNetManager.SendHttpRequest hands back the .NET response; callers that take the
		/// shim get it wrapped.
		/// </summary>
		public static implicit operator HttpWebResponseShim(HttpWebResponse webResponse)
		{
			// A null response converts to a null shim, not to a shim that holds two nulls.
			return webResponse == null ? null : new HttpWebResponseShim(webResponse);
		}

		public HttpWebResponseShim(Renlenia.LibCurl.Http.HttpWebResponse webResponse)
		{
			this._libcurlHttpWebResponse = webResponse;
			this._httpWebResponse = null;
		}

		/// <summary>
		/// A single instance, shared by all shims and thrown by each forwarding member.
		/// </summary>
		private static readonly InvalidOperationException _InvalidOperationException = new InvalidOperationException("Both _httpWebResponse and _libcurlHttpWebResponse are null, it seems that you have forgotten to call constructor!");

		public HttpStatusCode StatusCode
		{
			get
			{
				if (_httpWebResponse != null) return _httpWebResponse.StatusCode;
				if (_libcurlHttpWebResponse != null) return _libcurlHttpWebResponse.StatusCode;
				throw _InvalidOperationException;
			}
		}

		public string ContentType
		{
			get
			{
				if (_httpWebResponse != null) return _httpWebResponse.ContentType;
				if (_libcurlHttpWebResponse != null) return _libcurlHttpWebResponse.ContentType;
				throw _InvalidOperationException;
			}
		}

		public string ContentEncoding
		{
			get
			{
				if (_httpWebResponse != null) return _httpWebResponse.ContentEncoding;
				if (_libcurlHttpWebResponse != null) return _libcurlHttpWebResponse.ContentEncoding;
				throw _InvalidOperationException;
			}
		}

		public WebHeaderCollection Headers
		{
			get
			{
				if (_httpWebResponse != null) return _httpWebResponse.Headers;
				if (_libcurlHttpWebResponse != null) return _libcurlHttpWebResponse.Headers;
				throw _InvalidOperationException;
			}
		}

		/// <summary>
		/// Disposing the shim disposes the wrapped response, so the shim owns it; either field may
		/// be null without error.
		/// </summary>
		public void Dispose()
		{
			_httpWebResponse?.Dispose();
			_libcurlHttpWebResponse?.Dispose();
		}

		/// <summary>
		/// The stream comes from the wrapped response, which Dispose also releases.
		/// </summary>
		public Stream GetResponseStream()
		{
			if (_httpWebResponse != null) return _httpWebResponse.GetResponseStream();
			if (_libcurlHttpWebResponse != null) return _libcurlHttpWebResponse.GetResponseStream();
			throw _InvalidOperationException;
		}
	}
}
