/*
 * Keeps a fixed set of lowercase, dot-prefixed file extensions, filled once by the static
 * constructor. Two lookups, one for a RenleniaPath and one for a plain string, lowercase the
 * path's extension and test whether the set contains it. Paths with no extension are never in the
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolsaTec.Common;

namespace SolsaTec.Disk
{
	/// <summary>
	/// Contains a list of file names that are compressed. Reference:
	/// http://www.fileinfo.com/help/list_file_extensions.html
	/// http://msdn.microsoft.com/en-us/library/cc495130(office.12).aspx
	/// </summary>
	class CompressedFileList
	{
		/// <summary>
		/// Only the keys are used; every value is null. The default comparer is case-sensitive, so
		/// keys are stored lowercase and lookups lower the extension first.
		/// </summary>
		private static readonly Dictionary<String, Object> entries = new Dictionary<String, Object>();

		/// <summary>
		/// Throwing here means no instance can be made; all access is through the static methods.
		/// </summary>
		private CompressedFileList()
		{
			throw new NotSupportedException();
		}

		static CompressedFileList()
		{
			// Because the bound is i < 99, this adds 99 keys, .000 through .098; for example, i =
			// 7 gives ".007". Dictionary.Add throws on duplicates, so generated and literal keys
			// must never overlap.
			for (int i = 0; i < 99; i++) {
				entries.Add(String.Format(".{0:000}", i), null);
			}
			entries.Add(".264", null);
			entries.Add(".3g2", null);
			entries.Add(".3gp", null);
			entries.Add(".7z", null);
			entries.Add(".7zip", null);
			entries.Add(".777", null);
			for (int i = 0; i < 99; i++) {
				// Two-digit format gives .a00 through .a98. The same pattern follows for c, r and
				// z.
				entries.Add(String.Format(".a{0:00}", i), null);
			}
			entries.Add(".aac", null);
			entries.Add(".ace", null);
			entries.Add(".ai", null);
			entries.Add(".amr", null);
			entries.Add(".ape", null);
			entries.Add(".apk", null);
			entries.Add(".app", null);
			entries.Add(".arj", null);
			entries.Add(".avi", null);
			entries.Add(".bik", null);
			entries.Add(".bkf", null);
			entries.Add(".bz2", null);
			entries.Add(".tbz", null);
			for (int i = 0; i < 99; i++) {
				entries.Add(String.Format(".c{0:00}", i), null);
			}
			entries.Add(".cab", null);
			entries.Add(".caf", null);
			entries.Add(".cdr", null);
			entries.Add(".chm", null);
			entries.Add(".cso", null);
			entries.Add(".docm", null);
			entries.Add(".docx", null);
			entries.Add(".dotm", null);
			entries.Add(".dotx", null);
			entries.Add(".dvf", null);
			entries.Add(".emz", null);
			entries.Add(".flv", null);
			entries.Add(".gif", null);
			entries.Add(".gz", null);
			entries.Add(".tgz", null);
			entries.Add(".ico", null);
			entries.Add(".icon", null);
			entries.Add(".isz", null);
			entries.Add(".jar", null);
			entries.Add(".jpg", null);
			entries.Add(".jpeg", null);
			entries.Add(".m2ts", null);
			entries.Add(".m4a", null);
			entries.Add(".m4v", null);
			entries.Add(".m4p", null);
			entries.Add(".mdf", null);
			entries.Add(".mkv", null);
			entries.Add(".mov", null);
			entries.Add(".mp3", null);
			entries.Add(".mp4", null);
			entries.Add(".mpc", null);
			entries.Add(".mpg", null);
			entries.Add(".nbh", null);
			entries.Add(".nds", null);
			entries.Add(".png", null);
			entries.Add(".pptx", null);
			entries.Add(".ppsx", null);
			entries.Add(".potx", null);
			entries.Add(".pptm", null);
			for (int i = 0; i < 99; i++) {
				entries.Add(String.Format(".r{0:00}", i), null);
			}
			entries.Add(".rar", null);
			entries.Add(".swf", null);
			entries.Add(".vod", null);
			entries.Add(".wmv", null);
			entries.Add(".xlsx", null);
			for (int i = 0; i < 99; i++) {
				entries.Add(String.Format(".z{0:00}", i), null);
			}
			entries.Add(".zip", null);
			entries.Add(".zix", null);
		}

		public static bool IsFileCompressed(RenleniaPath path)
		{
			if (path == null) {
				throw new ArgumentNullException("File name can not be null");
			}
			// Lowercased so that mixed-case extensions match the lowercase keys.
			String ext = path.GetExtension().ToLowerInvariant();
			if (ext.Length == 0) {
				return false;
			}
			return entries.ContainsKey(ext);
		}

		public static bool IsFileCompressed(String path)
		{
			if (path == null) {
				throw new ArgumentNullException("File name can not be null");
			}
			// Path.GetExtension keeps the leading dot and takes only the last one: "movie.MKV"
			// gives ".mkv" (true), "a.tar.gz" gives ".gz", and a name without a dot gives an empty
			// string.
			String ext = Path.GetExtension(path).ToLowerInvariant();
			if (ext.Length == 0) {
				return false;
			}
			return entries.ContainsKey(ext);
		}
	}
}
