/*
 * Names the NTFS alternate data streams stored alongside files; each name starts with a colon, so
 * appending it to a file path addresses that stream.
 */
namespace SolsaTec.Shared.Constants
{
    public static class AlternateDataStreamNames
    {
        public const string NS_SYNC_SHORTCUT_ADS = ":EvroTorFP";
        public const string NS_SYNC_SHORTCUT_GUIDE_ADS = ":NsShortcutGuide";
        public const string NS_SYNC_FINGERPRINT_ADS = ":EvroTorFP";
        public const string NS_DATA_PIN_ADS = ":NsDataPin";
        public const string NS_PLACEHOLDER_ADS = @":NsPh";
        public const string NS_PLACEHOLDER_THUMBNAIL_ADS = @":NsPhTbl";
        public const string NS_ORIGINAL_DIR_ADS = @":NsOrigDir";
    }
}
