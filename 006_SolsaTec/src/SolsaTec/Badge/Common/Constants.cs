namespace SolsaTec.Badge.Common
{
    /// <summary>Window classes shared by the Adobe plugins.</summary>
    public static class Constants
    {
        /// <summary>Class of Photoshop's main window (the same as its process name).</summary>
        public const string PhotoshopClassName = "Photoshop";
    }
}
