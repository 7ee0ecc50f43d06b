/*
 * Exposes localized text and bitmap images as static read-only properties, each of which looks up
 * one resource entry every time it is read. A getter first turns a fixed integer into the resource
 * key by calling StringTable.DecodeString, then passes that key and the class's resourceCulture to
 * ResourceManager. String properties return GetString's result as it comes back. Bitmap properties
 * fetch with GetObject and cast the result to System.Drawing.Bitmap. No property stores its
 * result, so every read repeats both the decode and the lookup, and a change to resourceCulture
 * takes effect on the next read. No getter depends on another having run first.
 */
namespace App.Resources {
    internal partial class LocalizedResources {
        
        /// <summary>
        /// DAY passes 13998 to StringTable.DecodeString and uses the returned string, unchanged, as
        /// the resource name; the integer means something only to DecodeString.
        /// </summary>
        internal static string DAY {
            get {
                // Decoding and lookup both happen inside the getter, so a caller that reads DAY in
                // a loop repeats both on every pass; keep the value in a local if that matters.
                return ResourceManager.GetString(StringTable.DecodeString(13998), resourceCulture);
            }
        }
        
        /// <summary>
        /// DEFAULT_BOOK_MARK_DIR comes back as plain text; nothing here joins it to a base path or
        /// checks that it exists, so any path handling falls to the caller.
        /// </summary>
        internal static string DEFAULT_BOOK_MARK_DIR {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14005), resourceCulture);
            }
        }
        
        /// <summary>
        /// The key comes only from the integer 14048, so changing that number points the property
        /// at a different entry, and nothing at compile time checks that the entry exists.
        /// </summary>
        internal static string DEFAULT_SYNC_FOLDER_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14048), resourceCulture);
            }
        }
        
        /// <summary>
        /// DELETE and delete_icon differ only in case and return type. They are separate properties
        /// with separate key numbers, 14097 and 14211, so editing one never affects the other.
        /// </summary>
        internal static string DELETE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14097), resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter does no formatting. If the stored text holds placeholders, the caller must
        /// fill them before showing the message.
        /// </summary>
        internal static string DELETE_ACCOUNT_FAILED_CLOSE_OPENING_FILE_AND_RETRY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14110), resourceCulture);
            }
        }
        
        /// <summary>
        /// Bitmap properties call GetObject rather than GetString because the entry is not text;
        /// the cast on the following line is what gives the property its Bitmap type.
        /// </summary>
        internal static global::System.Drawing.Bitmap delete_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(14211), resourceCulture);
                // This is an explicit reference cast. A null obj becomes a null Bitmap, while an
                // object of any other type throws InvalidCastException here rather than later at
                // the drawing call.
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Key number 14234. Like every string property in this class, it yields what GetString
        /// returns for resourceCulture at the moment of the read.
        /// </summary>
        internal static string DELETE_SANDBOX_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14234), resourceCulture);
            }
        }
        
        internal static string DELETING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14277), resourceCulture);
            }
        }
        
        /// <summary>
        /// DEPEND_SERVICE_ABNORMAL only supplies text; nothing in this getter checks any service.
        /// </summary>
        internal static string DEPEND_SERVICE_ABNORMAL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14294), resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter reports nothing about a real folder; it returns the entry found under the key
        /// decoded from 14341.
        /// </summary>
        internal static string DESTINATION_FOLDER_IS_NOT_EMPTY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14341), resourceCulture);
            }
        }
        
        /// <summary>
        /// device_hover_icon and device_icon are looked up separately, with keys 14404 and 14439.
        /// Nothing here ties them together, so swapping images on hover takes one read of each
        /// property by the caller.
        /// </summary>
        internal static global::System.Drawing.Bitmap device_hover_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(14404), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap device_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(14439), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// The key comes only from 14462, not from the property name. Renaming
        /// DID_NOT_SPECIFIE_RECIPIENT changes its call sites but leaves the resource entry it reads
        /// unchanged.
        /// </summary>
        internal static string DID_NOT_SPECIFIE_RECIPIENT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14462), resourceCulture);
            }
        }
        
        /// <summary>
        /// Key number 14515; the text is returned as is, with no location inserted into it.
        /// </summary>
        internal static string DIR_AUTHORITY_ERRO_PLEASE_TRY_ANOTHER_LOCATION {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14515), resourceCulture);
            }
        }
        
        internal static string DIR_CANNOT_ACCESS_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14608), resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_AUTH_FAILED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14651), resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_CONNECT_SERVER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14700), resourceCulture);
            }
        }
        
        /// <summary>
        /// DIR_SELECTOR_EMPTY_PATH_TEXT and DIR_SELECTOR_EMPTY_PATH_TITLE are independent lookups,
        /// with keys 14755 and 14812. A dialog that shows both performs two decodes and two
        /// lookups.
        /// </summary>
        internal static string DIR_SELECTOR_EMPTY_PATH_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14755), resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_EMPTY_PATH_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14812), resourceCulture);
            }
        }
        
        /// <summary>
        /// The WRONG_PATH pair follows the same pattern, with 14871 for the text and 14928 for the
        /// title; the two must be kept consistent by hand.
        /// </summary>
        internal static string DIR_SELECTOR_WRONG_PATH_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14871), resourceCulture);
            }
        }
        
        internal static string DIR_SELECTOR_WRONG_PATH_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14928), resourceCulture);
            }
        }
        
        internal static string DISABLED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(14987), resourceCulture);
            }
        }
        
        /// <summary>
        /// DISABLED_FOR_FREE_USER does not test any account state; it returns only the text under
        /// key 15004.
        /// </summary>
        internal static string DISABLED_FOR_FREE_USER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15004), resourceCulture);
            }
        }
        
        internal static string DISABLING_APP_AUTOSTART {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15049), resourceCulture);
            }
        }
        
        /// <summary>
        /// DISK_SPACE_NOT_ENOUGH and DISK_SPACE_NOT_ENOUGH_MSG are distinct entries, 15096 and
        /// 15139. No free space is measured here.
        /// </summary>
        internal static string DISK_SPACE_NOT_ENOUGH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15096), resourceCulture);
            }
        }
        
        internal static string DISK_SPACE_NOT_ENOUGH_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15139), resourceCulture);
            }
        }
        
        internal static string DO_NOT_HAVE_EMAIL_CLIENT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15190), resourceCulture);
            }
        }
        
        internal static string DO_YOU_WANT_TO_DELETE_BOOKMARK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15239), resourceCulture);
            }
        }
        
        /// <summary>
        /// Key number 15300. Which files count as code files is not decided by this getter.
        /// </summary>
        internal static string DONOT_SYNC_CODE_FILES {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15300), resourceCulture);
            }
        }
        
        internal static string DONT_HAVE_PERMISSION_TO_UPLOAD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15343), resourceCulture);
            }
        }
        
        internal static string DOWNLOAD_FAILURED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15404), resourceCulture);
            }
        }
        
        internal static string DOWNLOAD_FINISH {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15439), resourceCulture);
            }
        }
        
        /// <summary>
        /// DOWNLOADED_N_FILES returns the text without inserting any count; the caller supplies the
        /// number if the text expects one.
        /// </summary>
        internal static string DOWNLOADED_N_FILES {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15470), resourceCulture);
            }
        }
        
        internal static string DOWNLOADED_SINGLE_FILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15507), resourceCulture);
            }
        }
        
        internal static string DOWNLOADING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15552), resourceCulture);
            }
        }
        
        /// <summary>
        /// As with DOWNLOADED_N_FILES, no current or total count is substituted here; only the
        /// entry under key 15575 is returned.
        /// </summary>
        internal static string DOWNLOADING_NUMBER_OF_TOTAL_FILES {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15575), resourceCulture);
            }
        }
        
        /// <summary>
        /// drag_and_drop_private, drag_and_drop_resync and drag_and_drop_share are three bitmaps
        /// with keys 15642, 15685 and 15726. Because each read calls GetObject again, code that
        /// needs the same image twice can keep the first result.
        /// </summary>
        internal static global::System.Drawing.Bitmap drag_and_drop_private {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(15642), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap drag_and_drop_resync {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(15685), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap drag_and_drop_share {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(15726), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Key number 15765; DRAG_FILES_TO_HERE and DRAG_NOTICE below are separate entries.
        /// </summary>
        internal static string DRAG_FILES_TO_HERE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15765), resourceCulture);
            }
        }
        
        internal static string DRAG_NOTICE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15802), resourceCulture);
            }
        }
        
        /// <summary>
        /// DUPLICATED_INPUT performs no comparison; it only returns the message text under key
        /// 15825.
        /// </summary>
        internal static string DUPLICATED_INPUT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15825), resourceCulture);
            }
        }
        
        /// <summary>
        /// EDIT, EDITING_FILE and EDITTING are three distinct entries, with keys 15858, 15867 and
        /// 15892, so each must be translated on its own.
        /// </summary>
        internal static string EDIT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15858), resourceCulture);
            }
        }
        
        internal static string EDITING_FILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15867), resourceCulture);
            }
        }
        
        internal static string EDITTING {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15892), resourceCulture);
            }
        }
        
        internal static string EMAIL {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15909), resourceCulture);
            }
        }
        
        /// <summary>
        /// EMAIL_BODY_TOO_LONG applies no length limit; any check on body length lives with the
        /// caller.
        /// </summary>
        internal static string EMAIL_BODY_TOO_LONG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15920), resourceCulture);
            }
        }
        
        internal static string EMAIL_CLIENT_BODY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15959), resourceCulture);
            }
        }
        
        internal static string EMAIL_HAS_BEEN_REGISTERED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(15994), resourceCulture);
            }
        }
        
        /// <summary>
        /// email_success and email1 are separate bitmap entries, 16045 and 16162. Each goes through
        /// the same cast, so a non-Bitmap entry fails only when its own property is read.
        /// </summary>
        internal static global::System.Drawing.Bitmap email_success {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16045), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// EMAIL_TOO_SHORT enforces no minimum length; it returns the text under 16072.
        /// </summary>
        internal static string EMAIL_TOO_SHORT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16072), resourceCulture);
            }
        }
        
        internal static string EMAIL_VERIFY_TOO_MANY_REQUEST {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16103), resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap email1 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16162), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// No file size is examined here; the getter returns the entry under key 16175.
        /// </summary>
        internal static string EMPTY_FILE_CAN_NOT_BE_UPLOADED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16175), resourceCulture);
            }
        }
        
        /// <summary>
        /// The returned value is used as it comes back; nothing here checks it for characters that
        /// are invalid in file names.
        /// </summary>
        internal static string EN_RENLENIA_SYNC_SHORTCUT_GUIDE_FILE_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16236), resourceCulture);
            }
        }
        
        internal static string ENABLED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16319), resourceCulture);
            }
        }
        
        /// <summary>
        /// ep_SignIn_Hover, ep_SignIn_Normal and ep_SignIn_Press use keys 16334, 16365 and 16398. A
        /// button that swaps among them reads three independent entries, and any one of them can be
        /// null while the others load.
        /// </summary>
        internal static global::System.Drawing.Bitmap ep_SignIn_Hover {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16334), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ep_SignIn_Normal {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16365), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ep_SignIn_Press {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16398), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// ep_user_icon follows the same GetObject-then-cast path, with key 16429.
        /// </summary>
        internal static global::System.Drawing.Bitmap ep_user_icon {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16429), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// Error is a Bitmap property, not text; the message string is ERROR_OCCURS, which follows
        /// it with key 16465.
        /// </summary>
        internal static global::System.Drawing.Bitmap Error {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16454), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ERROR_OCCURS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16465), resourceCulture);
            }
        }
        
        /// <summary>
        /// No collaborator count is checked here; the text under 16490 is returned unchanged.
        /// </summary>
        internal static string EXCEED_COLLABORATORS_LIMITS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16490), resourceCulture);
            }
        }
        
        /// <summary>
        /// exchange_32 is an image entry with key 16545, cast to Bitmap like the other image
        /// properties.
        /// </summary>
        internal static global::System.Drawing.Bitmap exchange_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16545), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// EXECUTE_AT_ONCE and EXECUTING_PLEASE_WAIT are separate strings, with keys 16568 and
        /// 16599.
        /// </summary>
        internal static string EXECUTE_AT_ONCE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16568), resourceCulture);
            }
        }
        
        internal static string EXECUTING_PLEASE_WAIT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16599), resourceCulture);
            }
        }
        
        /// <summary>
        /// EXIT is text with key 16642; the images exit_32 and exit32 follow.
        /// </summary>
        internal static string EXIT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16642), resourceCulture);
            }
        }
        
        /// <summary>
        /// exit_32 and exit32 read different keys, 16651 and 16666, so in this code they are
        /// distinct entries, not aliases.
        /// </summary>
        internal static global::System.Drawing.Bitmap exit_32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16651), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap exit32 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16666), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// expired00 through expired05 are six separate properties with keys from 16679 to 16774.
        /// There is no indexer, so choosing one of them by number needs a switch or an array built
        /// by the caller.
        /// </summary>
        internal static global::System.Drawing.Bitmap expired00 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16679), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap expired01 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16698), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap expired02 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16717), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// expired03 uses key 16736; like its neighbours, it casts the result of GetObject to
        /// Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap expired03 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16736), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap expired04 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16755), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap expired05 {
            get {
                object obj = ResourceManager.GetObject(StringTable.DecodeString(16774), resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        /// EXPLORER_NEW_FILE_PREFIX returns only the prefix text; any full name built from it, and
        /// any uniqueness numbering, is done by the caller.
        /// </summary>
        internal static string EXPLORER_NEW_FILE_PREFIX {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16793), resourceCulture);
            }
        }
        
        internal static string EXPLORER_NEW_FOLDER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16842), resourceCulture);
            }
        }
        
        /// <summary>
        /// Key number 16881; FAILED_TEXT is a separate entry from the more specific FAILED_TO_
        /// messages that follow.
        /// </summary>
        internal static string FAILED_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16881), resourceCulture);
            }
        }
        
        internal static string FAILED_TO_ADD_BOOKMARK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16904), resourceCulture);
            }
        }
        
        internal static string FAILED_TO_AUTHENTICATE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16949), resourceCulture);
            }
        }
        
        /// <summary>
        /// FAILED_TO_BIND_SANDBOX_BALLOON_MSG_TEXT and its _TITLE partner, keys 16994 and 17073,
        /// are read separately for the two parts of one notification.
        /// </summary>
        internal static string FAILED_TO_BIND_SANDBOX_BALLOON_MSG_TEXT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(16994), resourceCulture);
            }
        }
        
        internal static string FAILED_TO_BIND_SANDBOX_BALLOON_MSG_TITLE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17073), resourceCulture);
            }
        }
        
        /// <summary>
        /// FAILED_TO_CONNECT_TO_SERVER makes no network call; it only looks up the text under
        /// 17154.
        /// </summary>
        internal static string FAILED_TO_CONNECT_TO_SERVER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17154), resourceCulture);
            }
        }
        
        internal static string FAILED_TO_COPY_THE_LINK {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17209), resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter does not touch any driver; key 17256 yields the message text only.
        /// </summary>
        internal static string FAILED_TO_ENABLE_FILTER_DRIVER {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17256), resourceCulture);
            }
        }
        
        internal static string FAILED_TO_GET_RECENT_EVENTS {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17317), resourceCulture);
            }
        }
        
        internal static string FAILED_TO_SHARE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17372), resourceCulture);
            }
        }
        
        /// <summary>
        /// FETCHING_ACCOUNT_INFO is a status string under key 17403; no account data is fetched
        /// here.
        /// </summary>
        internal static string FETCHING_ACCOUNT_INFO {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17403), resourceCulture);
            }
        }
        
        internal static string FILE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17446), resourceCulture);
            }
        }
        
        /// <summary>
        /// FILE_BEING_LOCKED, FILE_LOCKED_BY and FILE_LOCKED_BY_OTHERS_OR_LOCKED_ON_OTHER_DEVICE
        /// are three separate entries, 17455, 17672 and 17701.
        /// </summary>
        internal static string FILE_BEING_LOCKED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17455), resourceCulture);
            }
        }
        
        internal static string FILE_CANNOT_ACCESS_MSG {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17490), resourceCulture);
            }
        }
        
        /// <summary>
        /// FILE_HAS_CONFLICT does not detect conflicts; it returns the text under 17535.
        /// </summary>
        internal static string FILE_HAS_CONFLICT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17535), resourceCulture);
            }
        }
        
        internal static string FILE_IS_DELETED_AVAILABLE_ON_WEB {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17570), resourceCulture);
            }
        }
        
        internal static string FILE_IS_NOT_SYNCED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17635), resourceCulture);
            }
        }
        
        /// <summary>
        /// No user or device name is inserted here; if the text needs one, the caller formats it.
        /// </summary>
        internal static string FILE_LOCKED_BY {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17672), resourceCulture);
            }
        }
        
        internal static string FILE_LOCKED_BY_OTHERS_OR_LOCKED_ON_OTHER_DEVICE {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17701), resourceCulture);
            }
        }
        
        /// <summary>
        /// FILE_NOT_MODITED_WILL_NOT_UPLOAD is kept under its name as declared; its key is 17796.
        /// </summary>
        internal static string FILE_NOT_MODITED_WILL_NOT_UPLOAD {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17796), resourceCulture);
            }
        }
        
        internal static string FILE_OVERWRITE_FAILURED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17861), resourceCulture);
            }
        }
        
        /// <summary>
        /// FILE_SAVE_NAME is returned as text with key 17908; it is not checked against existing
        /// files.
        /// </summary>
        internal static string FILE_SAVE_NAME {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17908), resourceCulture);
            }
        }
        
        /// <summary>
        /// FILE_STATISTIC computes nothing; it returns the entry under 17937.
        /// </summary>
        internal static string FILE_STATISTIC {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17937), resourceCulture);
            }
        }
        
        internal static string FILE_UPLOADED {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17966), resourceCulture);
            }
        }
        
        /// <summary>
        /// FILE_WAS_DOWNLOADING_FOR_WEB_EDIT, FILE_WAS_UPLOADING_FOR_WEB_EDIT and
        /// FILE_WAS_WEB_EDITING, with keys 17993, 18060 and 18123, are distinct messages. No
        /// editing state is read here.
        /// </summary>
        internal static string FILE_WAS_DOWNLOADING_FOR_WEB_EDIT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(17993), resourceCulture);
            }
        }
        
        internal static string FILE_WAS_UPLOADING_FOR_WEB_EDIT {
            get {
                return ResourceManager.GetString(StringTable.DecodeString(18060), resourceCulture);
            }
        }
        
        internal static string FILE_WAS_WEB_EDITING {
            get {
                // This is the last lookup in this part of the class, with key 18123. It runs on
                // every read, like all the others, so the culture used is the one set at the time
                // of the call.
                return ResourceManager.GetString(StringTable.DecodeString(18123), resourceCulture);
            }
        }
    }
}
