namespace Downstream
{
    /// <summary>
    /// Result of building a signature file; size -1 marks an entry that holds no usable file.
    /// </summary>
    internal class SignatureEntry
    {
        private string path;
        private long size;

        private SignatureEntry()
        {
        }

        internal SignatureEntry(string path, long size)
        {
            this.path = path;
            this.size = size;
        }

        internal static SignatureEntry CreateEmpty()
        {
            // Path stays null and size is -1, so IsValid is false.
            return new SignatureEntry { size = -1 };
        }

        internal bool IsValid()
        {
            // Both checks are needed: a normal constructor can still pass a null path.
            return size != -1 && path != null;
        }

        internal string Path
        {
            get { return path; }
            set { path = value; }
        }

        internal long Size
        {
            get { return size; }
            set { size = value; }
        }
    }
}
