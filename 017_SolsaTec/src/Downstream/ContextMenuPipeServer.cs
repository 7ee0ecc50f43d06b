/*
 * Receives request frames over a named pipe, decodes each body as UTF-16 path text and raises the
 * event that the frame's one-byte code selects. ProcessRequest validates the frame, answers empty
 * or whitespace text at once, and otherwise picks either a single-path event or a path-list event.
 * That event is then queued on the UI thread through the controller handed to the constructor. In
 * every case that does not throw, the reply is an empty frame echoing the request's magic number,
 * and it carries no handler result.
 */
using System;
using System.Linq;
using System.Text;
using SolsaTec.GUI;
using SyvoNor.NamedPipe;

namespace Downstream
{
    /// <summary>
    ///     ShellExt上下文菜单管道服务器
    /// </summary>
    internal class ContextMenuPipeServer : AbstractNamedPipeServer
    {
        /// <summary>
        /// Local-machine pipe path passed to the base server; a client has to open this exact name
        /// to reach ProcessRequest.
        /// </summary>
        private const string PIPE_NAME = "\\\\.\\pipe\\ShellExtContextMenuPipe";

        /// <summary>
        ///     多选路径之间的分隔符
        /// </summary>
        private const string MULTI_SELECTION_DELIMITER = "\r\n";

        /// <summary>
        ///     Share by e-mail (the tray form's handler; the older shell extension sends it)
        /// </summary>
        private const byte CODE_ITEM_32 = 0x20;

        /// <summary>
        /// Each code maps to the like-numbered event in ProcessRequest; a code not declared here,
        /// such as 0x2D, makes ProcessRequest throw.
        /// </summary>
        private const byte CODE_ITEM_33 = 0x21;

        private const byte CODE_ITEM_34 = 0x22;

        private const byte CODE_ITEM_35 = 0x23;

        private const byte CODE_ITEM_36 = 0x24;

        private const byte CODE_ITEM_37 = 0x25;

        private const byte CODE_ITEM_38 = 0x26;

        private const byte CODE_ITEM_39 = 0x27;

        private const byte CODE_ITEM_40 = 0x28;

        private const byte CODE_ITEM_41 = 0x29;

        private const byte CODE_ITEM_42 = 0x2A;

        private const byte CODE_ITEM_43 = 0x2B;

        /// <summary>
        /// Unlike the item codes, this code and CODE_PATHS_49 have their text split into several
        /// paths.
        /// </summary>
        private const byte CODE_PATHS_44 = 0x2C;

        private const byte CODE_ITEM_48 = 0x30;

        private const byte CODE_PATHS_49 = 0x31;

        private const byte CODE_ITEM_50 = 0x32;

        /// <summary>
        /// Set once in the constructor and used only to move event raising onto the UI thread.
        /// </summary>
        private readonly IWpfController mWpfController;

        /// <summary>
        ///     单路径操作的委托
        /// </summary>
        /// <param name="sender">触发此事件的ContextMenuPipeServer引用</param>
        /// <param name="absPath">Win32抽象路径格式</param>
        public delegate void PathActionHandler(object sender, string /* Win32抽象路径格式 */ absPath);

        /// <summary>
        ///     多路径操作的委托
        /// </summary>
        /// <param name="sender">触发此事件的ContextMenuPipeServer引用</param>
        /// <param name="paths">选中文件列表</param>
        public delegate void PathsActionHandler(object sender, string[] paths);

        /// <summary>
        ///     Ctor
        /// </summary>
        /// <param name="wpfController">UI更新操作控制器引用</param>
        public ContextMenuPipeServer(IWpfController wpfController)
            : base(PIPE_NAME)
        {
            mWpfController = wpfController;
        }

        /// <summary>
        /// Subscribers get one path with the long-path prefix removed, and they are called on the
        /// UI thread.
        /// </summary>
        public event PathActionHandler? ItemCommand32;

        public event PathActionHandler? ItemCommand33;

        public event PathActionHandler? ItemCommand34;

        public event PathActionHandler? ItemCommand35;

        public event PathActionHandler? ItemCommand36;

        public event PathActionHandler? ItemCommand37;

        public event PathActionHandler? ItemCommand38;

        public event PathActionHandler? ItemCommand39;

        public event PathActionHandler? ItemCommand40;

        public event PathActionHandler? ItemCommand41;

        public event PathActionHandler? ItemCommand42;

        public event PathActionHandler? ItemCommand48;

        public event PathActionHandler? ItemCommand43;

        public event PathActionHandler? ItemCommand50;

        /// <summary>
        /// The array always has at least one entry, because whitespace-only text is answered before
        /// dispatch.
        /// </summary>
        public event PathsActionHandler? PathsCommand49;

        public event PathsActionHandler? PathsCommand44;

        /// <summary>
        ///     处理核心操作工作
        /// </summary>
        /// <param name="request">上下文菜单管道客户端发来的请求帧</param>
        /// <returns>空Body帧，OK帧，不承载任何数据</returns>
        /// <exception cref="ArgumentException">无效请求帧</exception>
        protected override NamedPipeFrame ProcessRequest(NamedPipeFrame request)
        {
            // Validation runs before any decoding, so a malformed frame throws instead of getting
            // a reply.
            if (!request.IsValid())
            {
                throw new ArgumentException("request无效");
            }

            string? RequestText = null;
            var body = request.Body;
            if (body != null)
            {
                // Encoding.Unicode is UTF-16 little-endian, so the client must send the path text
                // in that form.
                RequestText = Encoding.Unicode.GetString(request.Body);
            }

            // This check comes before the code switch, so a frame with an unknown code but blank
            // text gets this reply instead of an exception.
            if (string.IsNullOrWhiteSpace(RequestText))
            {
                // The code here differs from the one returned after dispatch, which tells the
                // client that no event was raised.
                return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 226);
            }

            // 根据code选择核心工作的函数
            PathActionHandler? SingleHandler = null;
            PathsActionHandler? MultiHandler = null;

            // Each event's current delegate is copied here, so a subscriber added after this point
            // is not called for this request.
            switch (request.Code)
            {
                case CODE_ITEM_32:
                    SingleHandler = ItemCommand32;
                    break;
                case CODE_ITEM_33:
                    SingleHandler = ItemCommand33;
                    break;
                case CODE_ITEM_34:
                    SingleHandler = ItemCommand34;
                    break;
                case CODE_ITEM_35:
                    SingleHandler = ItemCommand35;
                    break;
                case CODE_ITEM_36:
                    SingleHandler = ItemCommand36;
                    break;
                case CODE_ITEM_37:
                    SingleHandler = ItemCommand37;
                    break;
                case CODE_ITEM_38:
                    SingleHandler = ItemCommand38;
                    break;
                case CODE_ITEM_39:
                    SingleHandler = ItemCommand39;
                    break;
                case CODE_ITEM_40:
                    SingleHandler = ItemCommand40;
                    break;
                case CODE_ITEM_41:
                    SingleHandler = ItemCommand41;
                    break;
                case CODE_ITEM_42:
                    SingleHandler = ItemCommand42;
                    break;
                case CODE_ITEM_48:
                    SingleHandler = ItemCommand48;
                    break;
                case CODE_ITEM_43:
                    SingleHandler = ItemCommand43;
                    break;
                case CODE_ITEM_50:
                    SingleHandler = ItemCommand50;
                    break;
                case CODE_PATHS_49:
                    MultiHandler = PathsCommand49;
                    break;
                case CODE_PATHS_44:
                    MultiHandler = PathsCommand44;
                    break;
                default:
                    // Unknown code: nothing is queued and the base server sees the exception.
                    throw new ArgumentException("无效的指令请求");
            }

            // 在UI线程中触发
            if (mWpfController != null)
            {
                mWpfController.BeginInvokeOnUiThread(() =>
                {
                    if (SingleHandler != null)
                    {
                        // RequestText cannot be null here, because null or blank text returned
                        // early.
                        var str = RequestText!;
                        if (str.StartsWith(PathUtility.WIN_LONG_PATH_PREFIX))
                        {
                            // Removes the first four characters, the length this code assumes for
                            // the prefix.
                            str = str.Substring(4);
                        }

                        SingleHandler(this, str);
                    }
                    else if (MultiHandler != null)
                    {
                        // The delimiter is split as the separate characters '\r' and '\n', so
                        // "a\r\nb" first yields "a", "", "b", and RemoveEmptyEntries leaves
                        // ["a","b"]; each entry then has the prefix stripped on its own.
                        var paths = RequestText!
                            .Split(MULTI_SELECTION_DELIMITER.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                            .Select(c => c.StartsWith(PathUtility.WIN_LONG_PATH_PREFIX) ? c.Substring(4) : c)
                            .ToArray();
                        // If no subscriber was attached, MultiHandler is null and this branch is
                        // skipped, so the request is dropped quietly.
                        MultiHandler(this, paths);
                    }
                });
            }

            // Built right after the work is queued, so this reply does not depend on what the
            // handlers do.
            return NamedPipeFrame.NewEmptyFrame(request.MagicNumber, 225);
        }
    }
}
