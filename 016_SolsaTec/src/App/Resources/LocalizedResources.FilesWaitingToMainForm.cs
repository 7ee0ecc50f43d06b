/*
 * Exposes localized strings and bitmap images as static read-only properties. Each getter builds
 * its resource name at read time by passing a fixed integer to StringTable.DecodeString, then asks
 * ResourceManager for that name under resourceCulture. String getters return GetString's result
 * directly, while image getters fetch an object with GetObject and cast it to
 * System.Drawing.Bitmap. No getter stores anything, so every read repeats both the name
 * computation and the lookup. All getters share ResourceManager and resourceCulture, so a change
 * to either alters what every property here returns from then on, and entries run in
 * case-insensitive alphabetical order with their integer arguments rising in the same order.
 */
namespace App.Resources {
    internal partial class LocalizedResources {

        /// <summary>
        /// Returns whatever GetString yields for the computed name, unchanged. No trimming,
        /// formatting or fallback text is applied here, so a caller that needs substitution or a
        /// default has to supply it itself.
        /// </summary>
        internal static string FILES_WAITING_FOR_PROCESS {
            get {
                // The integer is the only input that differs from one getter to the next. Two
                // properties given the same argument would pass identical input to DecodeString
                // and to the lookup, so a new entry needs its own value rather than a copy of a
                // neighbour's.
                return ResourceManager.GetString(StringTable.DecodeString(18164), resourceCulture);
            }
        }

        /// <summary>
        /// The three FILTER_EVENTS_ getters are independent lookups that share nothing beyond
        /// ResourceManager and resourceCulture. Editing one entry's argument leaves the other two
        /// unaffected.
        /// </summary>
        internal static string FILTER_EVENTS_BY_DRAG_DROP_HINT {
            get {
                // The decoded name is computed again on every read; nothing caches it between
                // calls. Code that reads this hint repeatedly, for example while a drag is in
                // progress, pays for the decode and the lookup each time.
                return ResourceManager.GetString(StringTable.DecodeString(18215), resourceCulture);
            }
        }

        internal static string FILTER_EVENTS_ITEM_NOT_IN_SANDBOX {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18278), resourceCulture);
            }
        }

        internal static string FILTER_EVENTS_RELEASE_MOUSE_TO_START {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18345), resourceCulture);
            }
        }

        internal static string FINDING_DIFFS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18418), resourceCulture);
            }
        }

        internal static string FINISH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18445), resourceCulture);
            }
        }

        /// <summary>
        /// FOLDER and the lower-case folder_ image getters below are distinct identifiers because
        /// C# names are case-sensitive. They also return different types, string here and Bitmap
        /// there, so they are not interchangeable.
        /// </summary>
        internal static string FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18458), resourceCulture);
            }
        }

        /// <summary>
        /// Fetches the resource as object and casts it to Bitmap. Under C# cast rules a null result
        /// passes through as null. A stored object of any other type throws InvalidCastException at
        /// the moment this property is read.
        /// </summary>
        internal static global::System.Drawing.Bitmap folder_16x16 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18471), resourceCulture);
                // The cast result is returned without being kept in any field. Every read calls
                // GetObject again, so a caller that draws the same image many times can hold on to
                // the returned reference instead of re-reading the property.
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The global:: prefix makes System.Drawing resolve from the root namespace. Because of it,
        /// a namespace or type named System inside App or App.Resources cannot capture the name and
        /// change which Bitmap type is meant.
        /// </summary>
        internal static global::System.Drawing.Bitmap folder_22x16 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18496), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap folder_24x24 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18521), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap folder_ask {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18546), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap folder_exists_notice {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18567), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Sits between folder_exists_notice and folder_sync because ordering ignores case.
        /// Comparing letter by letter, "folder_s" follows "folder_e", and "folder_statistic" comes
        /// before "folder_sync" at "t" versus "y". The arguments 18567, 18608 and 18641 rise to
        /// match.
        /// </summary>
        internal static string FOLDER_STATISTIC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18608), resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap folder_sync {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18641), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Follows folder_sync because the shorter name is a prefix of the longer one and sorts
        /// first. The arguments go from 18641 to 18664 accordingly.
        /// </summary>
        internal static string FOLDER_SYNCED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18664), resourceCulture);
            }
        }
        
        internal static string FORGET_PASSWORD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18691), resourceCulture);
            }
        }
        
        internal static string FORM_MINIMIZE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18722), resourceCulture);
            }
        }
        
        /// <summary>
        /// FOUND_CONFLICT and FOUND_CONFLICT_DIR read separate resources through separate
        /// arguments. A text change to one does not carry over into the other.
        /// </summary>
        internal static string FOUND_CONFLICT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18749), resourceCulture);
            }
        }
        
        internal static string FOUND_CONFLICT_DIR {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18778), resourceCulture);
            }
        }

        /// <summary>
        /// No values are formatted into the text here. If the stored string contains placeholders,
        /// the caller has to fill them, for example with string.Format.
        /// </summary>
        internal static string FROM_TO {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18815), resourceCulture);
            }
        }

        /// <summary>
        /// function is an ordinary identifier in C#, not a keyword, so it needs no @ prefix. It
        /// follows the same fetch-and-cast pattern as the folder images.
        /// </summary>
        internal static global::System.Drawing.Bitmap function {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18830), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap function_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18847), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string GENERATE_PASSWORD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18870), resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap get_share_link {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18905), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string GETTING_WEB_EDIT_INFO {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18934), resourceCulture);
            }
        }

        /// <summary>
        /// Unlike its neighbours, this name starts with a capital letter. In the case-insensitive
        /// order it still falls between GETTING_WEB_EDIT_INFO and google_authenticator_logo: "ge"
        /// comes before "gl", and "gl" comes before "go".
        /// </summary>
        internal static global::System.Drawing.Bitmap Globe {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18977), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// A long identifier does not change the lookup. The resource read is chosen only by the
        /// decoded argument 18988, so this property can be renamed without touching which image
        /// comes back.
        /// </summary>
        internal static global::System.Drawing.Bitmap google_authenticator_logo {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(18988), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap green_shield {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19039), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap grey_lock_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19064), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string GROUP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19089), resourceCulture);
            }
        }
        
        internal static string GROUP_SHARING_DENIED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19100), resourceCulture);
            }
        }

        /// <summary>
        /// guide1 through guide5 are five separate bitmap getters, not an indexed collection. Code
        /// that steps through them by number has to name each property, and a sixth image would
        /// need another getter with its own argument.
        /// </summary>
        internal static global::System.Drawing.Bitmap guide1 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19141), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap guide2 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19154), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap guide3 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19167), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap guide4 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19180), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap guide5 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19193), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The string and image getters use the same ResourceManager and culture and differ only in
        /// the method called, GetString or GetObject. A culture switch therefore changes both the
        /// text and the images together.
        /// </summary>
        internal static string HANDLE_CONFLICTS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19206), resourceCulture);
            }
        }

        internal static string HAS_BEEN_DOWNLOADED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19239), resourceCulture);
            }
        }
        
        internal static string HAS_CONTENT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19278), resourceCulture);
            }
        }
        
        internal static string HAS_INPUT_EMAIL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19301), resourceCulture);
            }
        }
        
        internal static string HAS_NOT_LOCAL_RESULT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19332), resourceCulture);
            }
        }
        
        internal static string HAS_ONLINE_EDITING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19373), resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap help {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19410), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap help_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19419), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap help_square {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19434), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap history_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19457), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// HOT_KEY_ALREADY_REGISTERED comes before HOUR because "hot" sorts ahead of "hou" at "t"
        /// versus "u". HOW_TO_HANDLE_CONFLICTS_SELECTED then follows at "w".
        /// </summary>
        internal static string HOT_KEY_ALREADY_REGISTERED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19478), resourceCulture);
            }
        }
        
        internal static string HOUR {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19531), resourceCulture);
            }
        }
        
        internal static string HOW_TO_HANDLE_CONFLICTS_SELECTED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19540), resourceCulture);
            }
        }

        internal static string IF_DRAG_NO_EFFECT_PLEASE_DOWNLOAD_IT_FIRST {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19605), resourceCulture);
            }
        }
        
        internal static string IGNORE_PATH_SETTING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19690), resourceCulture);
            }
        }
        
        internal static string ILLEGAL_CHARACTOR_IN_NICK_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19729), resourceCulture);
            }
        }
        
        /// <summary>
        /// indication and indication_selected are resolved and cast separately. Nothing here links
        /// the two, so reading one never triggers a lookup of the other.
        /// </summary>
        internal static global::System.Drawing.Bitmap indication {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19790), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap indication_selected {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(19811), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string INITIALIZING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19850), resourceCulture);
            }
        }

        internal static string INPUT_EMAIL_TO_INVITE_MORE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19875), resourceCulture);
            }
        }

        /// <summary>
        /// The identifier is used as spelled. Renaming it means changing every caller, and it has
        /// no effect on which resource is read, because that depends only on the argument given to
        /// DecodeString.
        /// </summary>
        internal static string INPUT_IS_MAILFORMED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19928), resourceCulture);
            }
        }
        
        /// <summary>
        /// Kept as a separate resource from INPUT_IS_MAILFORMED rather than built by joining that
        /// text with more words. Each string is fetched whole, under its own argument.
        /// </summary>
        internal static string INPUT_IS_MAILFORMED_PLEASE_SELECT_FROM_CONTACTS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(19967), resourceCulture);
            }
        }
        
        internal static string INPUT_NEW_PASSWORD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20062), resourceCulture);
            }
        }
        
        internal static string INSTALLING_FILTER_DRIVER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20099), resourceCulture);
            }
        }
        
        internal static string INTERNATIONAL_SMS_ONLY_FOR_PAID_USER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20148), resourceCulture);
            }
        }
        
        internal static string INVALID_BOOKMARK_CANNOT_FIND_LINKED_FILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20221), resourceCulture);
            }
        }

        internal static string INVALID_EMAIL_PLEASE_MODIFY_AND_RETRY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20302), resourceCulture);
            }
        }

        internal static string INVALID_EMAIL_SUFFIX {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20377), resourceCulture);
            }
        }
        
        internal static string INVALID_GROUP_NAME_PLEASE_SELECT_FROM_CONTACTS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20418), resourceCulture);
            }
        }
        
        internal static string INVALID_INPUT_DATA {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20511), resourceCulture);
            }
        }
        
        /// <summary>
        /// INVALID_PATH_CHARS, INVALID_PATH_CHARS_MSG and INVALID_PATH_CHARS_NOTIFY_MSG are three
        /// independent lookups. A caller that shows more than one reads each property, and each
        /// read repeats the decode and the GetString call.
        /// </summary>
        internal static string INVALID_PATH_CHARS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20548), resourceCulture);
            }
        }
        
        internal static string INVALID_PATH_CHARS_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20585), resourceCulture);
            }
        }
        
        internal static string INVALID_PATH_CHARS_NOTIFY_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20630), resourceCulture);
            }
        }
        
        internal static string INVALID_SERVER_ADDRESS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20689), resourceCulture);
            }
        }
        
        internal static string INVALID_SIGNUP_INFO {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20734), resourceCulture);
            }
        }
        
        internal static string INVALID_SYNC_SHORTCUT_CONTENT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20773), resourceCulture);
            }
        }

        internal static string INVALID_USER_ACCOUNT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20832), resourceCulture);
            }
        }

        /// <summary>
        /// invite_32 sorts before INVITE_FRIEND_TO_SYNC because, after the shared "invite_", the
        /// digit 3 comes before the letter f whether the comparison uses upper or lower case.
        /// </summary>
        internal static global::System.Drawing.Bitmap invite_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(20873), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string INVITE_FRIEND_TO_SYNC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20892), resourceCulture);
            }
        }
        
        internal static string INVITE_FRIEND_TO_SYNC_SUB_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(20935), resourceCulture);
            }
        }
        
        /// <summary>
        /// invite_friends follows INVITE_FRIEND_TO_SYNC_SUB_TITLE because at the first difference
        /// "_" comes before "s" in lower-case comparison. invite_friends_hover_icon then comes
        /// before invite_friends_icon at "h" versus "i".
        /// </summary>
        internal static global::System.Drawing.Bitmap invite_friends {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(20998), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap invite_friends_hover_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21027), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap invite_friends_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21078), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string IO_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21117), resourceCulture);
            }
        }
        
        internal static string IS_NOT_FIXED_DRIVE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21136), resourceCulture);
            }
        }
        
        /// <summary>
        /// The four KEEP_ strings are separate resources with rising arguments 21173, 21224, 21263
        /// and 21308. Changing the wording of one does not affect the others.
        /// </summary>
        internal static string KEEP_LATEST_DELETE_OTHERS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21173), resourceCulture);
            }
        }
        
        internal static string KEEP_LATEST_VERSION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21224), resourceCulture);
            }
        }
        
        internal static string KEEP_SPECIFIED_VERSION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21263), resourceCulture);
            }
        }
        
        internal static string KEEP_SPECIFIED_VERSION_DELETE_OTHERS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21308), resourceCulture);
            }
        }

        internal static string KNOWLEDGE_MAP {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21381), resourceCulture);
            }
        }

        internal static string LIMITED_FREE_SPACE_CLEAN_THEN_RESTART {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21408), resourceCulture);
            }
        }

        internal static string LOADING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21483), resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap loading_detail {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21498), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// LOCK is a valid identifier only because C# is case-sensitive, since lower-case lock is a
        /// keyword. The image getters lock_16 and lock_32 are also legal names, because the suffix
        /// makes each one a different identifier.
        /// </summary>
        internal static string LOCK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21527), resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap lock_16 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21536), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap lock_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21551), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap log {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21566), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// log_32 comes before LOGIN_SUCCESS_RENLENIA_WILL_RESTART_AND_IT_MAY_COSTS_SOME_SECONDS
        /// because at the fourth character "_" (0x5F) sorts ahead of "i" (0x69). logo_mini then
        /// follows at "i" versus "o".
        /// </summary>
        internal static global::System.Drawing.Bitmap log_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21573), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Callers use the long identifier exactly as written. Shortening it is a rename across
        /// every call site and leaves the resource it reads unchanged.
        /// </summary>
        internal static string LOGIN_SUCCESS_RENLENIA_WILL_RESTART_AND_IT_MAY_COSTS_SOME_SECONDS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21586), resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap logo_mini {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21718), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string MAIL_NOTIFY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(21737), resourceCulture);
            }
        }
        
        /// <summary>
        /// main_form_logo comes after MAIL_NOTIFY because "l" precedes "n". It comes before
        /// mainForm_close because "_" sorts ahead of "f" once case is ignored.
        /// </summary>
        internal static global::System.Drawing.Bitmap main_form_logo {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21760), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        /// mainForm_close and mainForm_close_hover, like the minimize pair below, are looked up
        /// independently on each read. Switching between the two at run time costs a fresh
        /// GetObject call and cast every time, unless the caller keeps both references.
        /// </summary>
        internal static global::System.Drawing.Bitmap mainForm_close {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21789), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap mainForm_close_hover {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21818), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap mainForm_minimize {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21859), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// This is the last entry here, and its argument 21894 is the highest in the sequence. An
        /// entry added after it in alphabetical order would keep the pattern by using a larger
        /// value.
        /// </summary>
        internal static global::System.Drawing.Bitmap mainForm_minimize_hover {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(21894), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
