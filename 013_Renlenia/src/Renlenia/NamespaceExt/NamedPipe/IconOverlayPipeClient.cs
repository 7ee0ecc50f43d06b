/*
 * Asks a service on a local named pipe for the sync state of a file path and turns the returned
 * byte code into an overlay icon path. The single instance is built by the static constructor.
 * Building it first runs each known overlay .ico through the shell's SHGetFileInfo under a lock
 * and records which paths succeeded. GetItemStateInfo sends one framed request with the path in
 * UTF-16, reads the state from the reply frame's Code and any text from its body, then maps that
 * state to an icon under OVERLAY_ICON_FODLER. This client passes false to its base, so its
 * requests skip the desktop-client wake-up step.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using log4net;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;
using Pri.LongPath;
using static SyvoNor.Utils.DirectoryUtils;

namespace Renlenia.NamespaceExt.NamedPipe
{
    public sealed class IconOverlayPipeClient : PipeClientBase
    {
        private static readonly ILog _LOG = LogManager.GetLogger(typeof(IconOverlayPipeClient));

        /// <summary>
        /// State codes arrive as the Code byte of the reply frame, and GetItemStateInfo maps each
        /// of them either to an icon file or to no icon.
        /// </summary>
        public const byte RENLENIA_STATE_WRONG_PATH = 0x10;
        public const byte RENLENIA_STATE_SYNCING = 0x11;
        public const byte RENLENIA_STATE_UPTODATE = 0x12;
        public const byte RENLENIA_STATE_PENDING = 0x13;
        public const byte RENLENIA_STATE_IGNORED = 0x14;
        public const byte RENLENIA_STATE_LOCKED = 0x15;
        public const byte RENLENIA_STATE_READONLY = 0x16;
        public const byte RENLENIA_STATE_PLACEHOLDER = 0x17;

        private static readonly IconOverlayPipeClient _INSTANCE;

        static IconOverlayPipeClient()
        {
            _INSTANCE = new IconOverlayPipeClient();
        }

        private const string PIPE_NAME = @"\\.\pipe\ShellExtIconOverlayPipe";
        private const byte OPERATION_CODE_GET_FILE_STATE = 0x03;
        private const byte FRAME_TAG_OPERATION = 0xEE;
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_OVERLAYINDEX = 0x40;

        private readonly object syncLock = new object();
        /// <summary>
        /// Used only as a set of icon paths that have already loaded, and the values stored are
        /// always null.
        /// </summary>
        private readonly Dictionary<string, object> preLoadedStateIconFiles = new Dictionary<string, object>();

        /// <summary>
        /// Runs once, from the static constructor, so the icon preload happens when the type is
        /// first used.
        /// </summary>
        private IconOverlayPipeClient() : base(PIPE_NAME, false)
        {
            ExtractIconOverlayFiles();
        }

        public static IconOverlayPipeClient Instance => _INSTANCE;

        private NamedPipeFrame SendRequestInternal(byte frameCode, byte[] requestBody)
        {
            // A null body gives an empty frame and any other body is attached. Both frames carry
            // the operation tag and the given code, and the reply is always read.
            var rqFrame = requestBody == null ? NamedPipeFrame.NewEmptyFrame(FRAME_TAG_OPERATION, frameCode) : NamedPipeFrame.NewFrameWithBody(FRAME_TAG_OPERATION, frameCode, requestBody);
            var rpFrame = SendRequest(rqFrame, true);
            return rpFrame;
        }

        public ObjectStateInfo GetItemStateInfo(string fullPath)
        {
            // Starts as WRONG_PATH, so an empty path or a failed request falls through to the
            // no-icon case.
            var ret = new ObjectStateInfo { ObjectState = RENLENIA_STATE_WRONG_PATH };

            string iconFileName = null;
            if (!string.IsNullOrEmpty(fullPath))
            {
                try
                {
                    // The path is sent as UTF-16 (Encoding.Unicode), and the reply body is decoded
                    // the same way.
                    var rpFrame = SendRequestInternal(OPERATION_CODE_GET_FILE_STATE, System.Text.Encoding.Unicode.GetBytes(fullPath));
                    ret.ObjectState = rpFrame.Code;
                    if (rpFrame.Body != null && rpFrame.Body.Length > 0)
                    {
                        ret.Payload = System.Text.Encoding.Unicode.GetString(rpFrame.Body);
                    }
                }
                catch (Exception e)
                {
                    // A transport failure is only logged. ObjectState keeps WRONG_PATH and the
                    // result carries no icon.
                    _LOG.Warn(e);
                }
                // This switch is outside the try, so a reply code outside 0x10–0x17 throws
                // InvalidOperationException to the caller instead of being logged. PENDING shares
                // the LOCKED icon.
                switch (ret.ObjectState)
                {
                    case RENLENIA_STATE_SYNCING:
                        iconFileName = @"overlay\SYNCING.ico";
                        break;
                    case RENLENIA_STATE_UPTODATE:
                        iconFileName = @"overlay\UPTODATE.ico";
                        break;
                    case RENLENIA_STATE_PENDING:
                    case RENLENIA_STATE_LOCKED:
                        iconFileName = @"overlay\LOCKED.ico";
                        break;
                    case RENLENIA_STATE_READONLY:
                        iconFileName = @"overlay\READONLY.ico";
                        break;
                    case RENLENIA_STATE_PLACEHOLDER:
                        iconFileName = @"overlay\PLACEHOLDER.ico";
                        break;
                    case RENLENIA_STATE_WRONG_PATH:
                    case RENLENIA_STATE_IGNORED:
                        iconFileName = string.Empty;
                        break;
                    default:
                        throw new InvalidOperationException($"cannot find icon for index '{ret.ObjectState}'");
                }
            }
            // Both null (empty input path) and string.Empty (WRONG_PATH or IGNORED) leave
            // OverlayIcon null.
            if (!string.IsNullOrEmpty(iconFileName))
            {
                ret.OverlayIcon = Path.Combine(OVERLAY_ICON_FODLER, iconFileName);
            }
            return ret;
        }

        private void ExtractIconOverlayFiles()
        {
            // PENDING has no entry in this list because it reuses LOCKED.ico.
            foreach (var shortName in new[] { @"overlay\PLACEHOLDER.ico", @"overlay\UPTODATE.ico", @"overlay\SYNCING.ico", @"overlay\LOCKED.ico", @"overlay\READONLY.ico" })
            {
                var fullPath = Path.Combine(OVERLAY_ICON_FODLER, shortName);

                TryLoadIconFileIfNotLoaded(fullPath);
            }
        }

        private void TryLoadIconFileIfNotLoaded(string fullFileName)
        {
            lock (syncLock)
            {
                if (string.IsNullOrEmpty(fullFileName))
                {
                    return;
                }
                // A path that is already recorded skips the shell call, so repeated calls are
                // cheap.
                if (preLoadedStateIconFiles.ContainsKey(fullFileName))
                {
                    return;
                }
                var shf = new SHFILEINFO();
                uint flags = SHGFI_ICON | SHGFI_OVERLAYINDEX;
                // SHGFI_ICON with SHGFI_OVERLAYINDEX makes the shell load the icon for this file.
                // Only a non-zero return marks the path as loaded, so a path that failed is tried
                // again on the next call.
                var hSuccess = Shell32Utils.SHGetFileInfo(fullFileName, 0, ref shf, (uint)Marshal.SizeOf(shf), flags);
                if (hSuccess != IntPtr.Zero)
                {
                    preLoadedStateIconFiles.Add(fullFileName, null);
                }
            }
        }
    }

    /// <summary>
    /// Result of GetItemStateInfo. ObjectState holds the raw reply code widened from a byte,
    /// OverlayIcon is null when no icon applies, and Payload is null when the reply had no body.
    /// </summary>
    public class ObjectStateInfo
    {
        public int ObjectState
        {
            get; set;
        }
        public string OverlayIcon { get; set; }
        public string Payload { get; set; }
    }
}
