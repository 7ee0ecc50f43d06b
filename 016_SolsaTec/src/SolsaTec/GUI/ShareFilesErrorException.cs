using System;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Reported when a share link for the native mail program could not be made.
    /// </summary>
    public class ShareFilesErrorException : Exception
    {
    }
}
