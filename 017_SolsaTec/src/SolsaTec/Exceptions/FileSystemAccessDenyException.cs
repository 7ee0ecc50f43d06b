/*
 * Reports denied read or write access to a path, keeping the path and whether it is a directory
 * alongside a message looked up from Downstream.StringPool.
 */
using System;
using System.Text;

namespace SolsaTec.Exceptions
{
	public class FileSystemAccessDenyException : Exception
	{
		private const string MSG = "Has no permission to read or write";

		/// <summary>
		/// Both constructors store isDir and path exactly as given, a null path included, and
		/// expose them read-only through IsDirectory and Path.
		/// </summary>
		private readonly bool _isDir;
		private readonly string _path;
		public FileSystemAccessDenyException(string path, bool isDir)
			: base(Downstream.StringPool.GetString(159148))
		{
			this._isDir = isDir;
			this._path = path;
		}

		public FileSystemAccessDenyException(string path, bool isDir, Exception e)
			: base(Downstream.StringPool.GetString(159148), e)
		{
			this._isDir = isDir;
			this._path = path;
		}

		public bool IsDirectory
		{
			get { return this._isDir; }
		}

		public String Path
		{
			get { return this._path; }
		}
	}
}
