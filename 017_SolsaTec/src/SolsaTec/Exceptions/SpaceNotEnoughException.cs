/*
 * Reports that available space is not enough for a file, carrying its path and size with a pooled
 * message; the two constructors differ only in wrapping an inner exception.
 */
using System;
using System.Text;

namespace SolsaTec.Exceptions
{
	public class SpaceNotEnoughException : Exception
	{
		private readonly string _path;
		/// <summary>
		/// Stored with no range check, so zero or negative sizes reach FileSize unchanged.
		/// </summary>
		private readonly long _fileSize;

		private const string MSG = "Available space not enough.";

		public SpaceNotEnoughException(string path, long fileSize)
			: base(Downstream.StringPool.GetString(159365))
		{
			this._path = path;
			this._fileSize = fileSize;
		}

		public SpaceNotEnoughException(string path, long fileSize, Exception e)
			: base(Downstream.StringPool.GetString(159365), e)
		{
			this._path = path;
			this._fileSize = fileSize;
		}

		public String Path
		{
			get { return this._path; }
		}

		public long FileSize
		{
			get { return this._fileSize; }
		}
	}
}
