/*
 * Binds libcurl's easy, multi, slist and version functions, curl_global_init, OpenSSL start-up and
 * a few kernel32 pipe calls through P/Invoke. Native pointers are wrapped in SafeHandle
 * subclasses, each freed by its matching cleanup call. The first use of the LibCurl class runs its
 * static constructor, which forces CurlGlobal's static constructor. That constructor reads the SSL
 * backend name, sets up OpenSSL when the name is empty or mentions OpenSSL, and then calls
 * curl_global_init once. Each callback setter boxes the managed delegate into a CallbackState,
 * holds the box through a GCHandle and hands that handle to the caller as a PinnedHandle, which
 * must outlive every native use of the callback.
 */
namespace Renlenia.LibCurl.Common
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using Microsoft.Win32.SafeHandles;
    using SyvoNor.Utils;

    internal static class Native
    {
        /// <summary>
        /// Touching any member here first runs the static constructor below, so curl_global_init
        /// has already run before any easy or multi handle is created or any option is set.
        /// </summary>
        internal static class LibCurl
        {
            /// <summary>
            /// A read callback returns this instead of a byte count to make libcurl stop the
            /// transfer, which then ends with CURLE_ABORTED_BY_CALLBACK (42).
            /// </summary>
            internal const uint ReadFuncAbort = 0x10000000;//268435456 

            /// <summary>
            /// A read callback returns this to pause sending; the transfer stays paused until
            /// curl_easy_pause is called again to resume it.
            /// </summary>
            internal const uint ReadFuncPause = ReadFuncAbort + 1;//268435457 

            /// <summary>
            /// Same number as ReadFuncPause; a write callback returns it to pause receiving, and
            /// libcurl delivers the same data again to the callback after the transfer resumes.
            /// </summary>
            internal const uint WriteFuncPause = ReadFuncAbort + 1;//268435457 

            internal const uint ChunkSize = 102400;

            // curl_global_init() flags
            internal const int GlobalSsl = 1 << 0;// CURL_GLOBAL_SSL (1)
            internal const int GlobalWin32 = 1 << 1;// CURL_GLOBAL_WIN32 (2)
            internal const int GlobalAckEintr = 1 << 2;

            // SSL backend names
            internal const string OpenSslPrefix = "OpenSSL/";
            internal const string SecureTransportName = "SecureTransport";
            internal const string LibreSslName = "LibreSSL";

            /// <summary>
            /// Calling the empty CurlGlobal.EnsureInitialized is what makes the runtime run
            /// CurlGlobal's static constructor, so global and OpenSSL setup are finished before any
            /// binding below is reached.
            /// </summary>
            static LibCurl()
            {
                CurlGlobal.EnsureInitialized();
            }

            #region Easy Interfaces

            /// <summary>
            /// Returned directly by the curl_easy_init import: the marshaller builds it with the
            /// parameterless constructor and then stores the native pointer. A NULL result leaves
            /// IsInvalid true, and SafeHandle never calls ReleaseHandle for an invalid handle, so
            /// curl_easy_cleanup only sees non-zero pointers.
            /// </summary>
            internal sealed class CurlEasyHandle : SafeHandle
            {
                public CurlEasyHandle() : base(IntPtr.Zero, true) { }

                public override bool IsInvalid => handle == IntPtr.Zero;

                /// <summary>
                /// Runs once, when the handle is disposed or finalized and no DangerousAddRef is
                /// outstanding; zeroing the field afterwards keeps the freed pointer from being
                /// read through this object.
                /// </summary>
                protected override bool ReleaseHandle()
                {
                    FreeEasyHandle(handle);
                    SetHandle(IntPtr.Zero);
                    return true;
                }
            }

            /// <summary>
            /// Owns a GCHandle in its IntPtr form, produced by the callback setters. Releasing it
            /// frees the GCHandle, after which the boxed CallbackState and the delegates inside it
            /// can be collected. A zero pointer never reaches FreeGcHandle, which matters because
            /// GCHandle.FromIntPtr throws on zero.
            /// </summary>
            internal sealed class PinnedHandle : SafeHandle
            {
                public PinnedHandle() : base(IntPtr.Zero, true) { }

                /// <summary>
                /// Takes ownership of the given pointer at once; from here on this object frees it,
                /// not the caller.
                /// </summary>
                public PinnedHandle(IntPtr handle) : base(handle, true) { }

                public override bool IsInvalid => handle == IntPtr.Zero;

                protected override bool ReleaseHandle()
                {
                    FreeGcHandle(handle);
                    SetHandle(IntPtr.Zero);
                    return true;
                }
            }

            /// <summary>
            /// CreateEasyHandle only forwards, so callers must test IsInvalid on the result before
            /// setting options or performing.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_easy_init", CallingConvention = CallingConvention.Cdecl)]
            private static extern CurlEasyHandle curl_easy_init();
            /// <summary>
            /// Wrap curl library curl_easy_init. Do not use this directly unless you know what you are doing.
            /// </summary>
            public static CurlEasyHandle CreateEasyHandle() =>
                curl_easy_init();

            /// <summary>
            /// Reached from CurlEasyHandle.ReleaseHandle; calling FreeEasyHandle by hand on a
            /// pointer that a CurlEasyHandle still owns would free it a second time when the
            /// SafeHandle is released.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_easy_cleanup", CallingConvention = CallingConvention.Cdecl)]
            private static extern void curl_easy_cleanup(IntPtr handle);
            /// <summary>
            /// Wrap curl library curl_easy_cleanup.
            /// </summary>
            /// <remarks>
            ///     Do not use it directly unless you know what you are doing.
            /// </remarks>
            public static void FreeEasyHandle(IntPtr handle) =>
                curl_easy_cleanup(handle);

            /// <summary>
            /// One pointer-sized overload serves string, long and pointer options alike: libcurl
            /// reads the argument according to the type encoded in the option number (see
            /// CurlOption).
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_easy_setopt", CallingConvention = CallingConvention.Cdecl)]
            private static extern CURLcode curl_easy_setopt(
                CurlEasyHandle handle,
                CurlOption option,
                IntPtr value);

            /// <summary>
            /// Returns a pointer to a static string owned by libcurl; convert it with
            /// Marshal.PtrToStringAnsi and never free it.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_easy_strerror", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr curl_easy_strerror(CURLcode code);

            /// <summary>
            /// Takes a raw IntPtr rather than a SafeHandle, so it also accepts easy pointers that
            /// come back from the multi interface, such as the one ReadMultiInfo returns.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_easy_getinfo", CallingConvention = CallingConvention.Cdecl)]
            private static extern CURLcode curl_easy_getinfo(
                IntPtr handle,
                CurlInfo info,
                out IntPtr value);

            [DllImport("libcurl", EntryPoint ="curl_easy_perform",CallingConvention =CallingConvention.Cdecl)]
            private static extern CURLcode curl_easy_perform(CurlEasyHandle handle);

            [DllImport("libcurl", EntryPoint = "curl_easy_pause", CallingConvention = CallingConvention.Cdecl)]
            private static extern CURLcode curl_easy_pause(CurlEasyHandle handle, PauseFlags bitmask);


            /// <summary>
            /// Wrap curl library curl_easy_setopt
            /// </summary>
            /// <remarks>
            ///  The curl_easy_setopt function is the main option setting function for curl's easy interface.
            /// </remarks>
            [DllImport("libcurl", EntryPoint = "curl_easy_setopt", CallingConvention = CallingConvention.Cdecl)]
            private static extern void curl_easy_setopt(
                CurlEasyHandle handle,
                CurlOption option,
                SeekCallback callback
            );

            /// <summary>
            /// Wrap curl library curl_easy_setopt
            /// </summary>
            /// <remarks>
            ///  The curl_easy_setopt function is the main option setting function for curl's easy interface.
            /// </remarks>
            [DllImport("libcurl", EntryPoint = "curl_easy_setopt", CallingConvention = CallingConvention.Cdecl)]
            private static extern void curl_easy_setopt(
                CurlEasyHandle handle,
                CurlOption option,
                WriteCallback callback
            );

            /// <summary>
            /// The delegate overloads make the marshaller pass a native function pointer for the
            /// managed delegate; that pointer is valid only while the delegate object is reachable,
            /// which is why the setters below keep the delegate alive through a GCHandle.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_easy_setopt", CallingConvention = CallingConvention.Cdecl)]
            private static extern void curl_easy_setopt(
                CurlEasyHandle handle,
                CurlOption option,
                SslCtxCallback callback
            );

            [DllImport("libcurl", EntryPoint = "curl_easy_setopt", CallingConvention = CallingConvention.Cdecl)]
            private static extern void curl_easy_setopt(
                CurlEasyHandle handle,
                CurlOption option,
                DebugCallback callback
            );

            /// <summary>
            /// Encodes the value as UTF-8 with a trailing zero byte and pins the array only while
            /// the native call runs; libcurl copies the string options listed in CurlOption, so the
            /// array may be collected afterwards. Example: "GET" becomes the four bytes 47 45 54
            /// 00.
            /// </summary>
            public static unsafe CURLcode SetStringOption(
                CurlEasyHandle handle,
                CurlOption option,
                string value)
            {
                // Null and empty are treated alike: both pass NULL, which libcurl takes as
                // resetting the option to its default rather than storing an empty string.
                if (string.IsNullOrEmpty(value))
                {
                    return curl_easy_setopt(handle, option, IntPtr.Zero);
                }

                //释放占用ptr在c方法执行结束时
                fixed (byte* ptr = &Encoding.UTF8.GetBytes(value + "\0")[0])
                {
                    return curl_easy_setopt(handle, option, new IntPtr(ptr));
                }
            }

            /// <summary>
            /// Widens the value to a pointer-sized argument. In a 32-bit process, new IntPtr(long)
            /// throws OverflowException for values outside the int range. Example: SetLongOption(h,
            /// CurlOption.Verbose, 1) passes IntPtr(1).
            /// </summary>
            public static CURLcode SetLongOption(
                CurlEasyHandle handle,
                CurlOption option,
                long value)
            {
                return curl_easy_setopt(handle, option, new IntPtr(value));
            }

            public static CURLcode SetPointerOption(
                CurlEasyHandle handle,
                CurlOption option,
                IntPtr value)
            {
                return curl_easy_setopt(handle, option, value);
            }

            /// <summary>
            /// Passes the raw pointer without adding a reference, so the SafeHandle must stay
            /// undisposed for as long as libcurl may use it; for HttpHeader, libcurl keeps the
            /// slist pointer instead of copying the list.
            /// </summary>
            public static CURLcode SetPointerOption(
                CurlEasyHandle handle,
                CurlOption option,
                SafeHandle value)
            {
                return curl_easy_setopt(handle, option, value.DangerousGetHandle());
            }

            /// <summary>
            /// The cast does not check that the number is a declared CURLcode; libcurl answers an
            /// unknown code with a generic message rather than failing.
            /// </summary>
            public static IntPtr GetErrorString(int code) =>
                curl_easy_strerror((CURLcode)code);

            /// <summary>
            /// Wraps curl library curl_easy_getinfo.
            /// </summary>
            /// <remarks>
            /// This should be called only after a request has completed using this easy handle.
            /// </remarks> 
            public static CURLcode GetInfo(
                IntPtr handle,
                CurlInfo info,
                out IntPtr value)
            {
                return curl_easy_getinfo(handle, info, out value);
            }

            /// <summary>
            /// Borrows the raw pointer without DangerousAddRef, so the handle must not be disposed
            /// while this call runs.
            /// </summary>
            public static CURLcode GetInfo(
                CurlEasyHandle handle,
                CurlInfo info,
                out IntPtr value)
            {
                return curl_easy_getinfo(handle.DangerousGetHandle(), info, out value);
            }

            /// <summary>
            /// Long-typed infos are read into a pointer-sized slot and widened with ToInt64.
            /// CurlInfo values encode their result type: ResponseCode 2097154 is 0x200000 + 2, and
            /// 0x200000 marks a long, so it suits this method, whereas string infos such as
            /// EffectiveUrl (0x100000 + 1) do not.
            /// </summary>
            public static CURLcode GetInfoLong(
                CurlEasyHandle handle,
                CurlInfo info,
                out long value)
            {
                var ptr = default(IntPtr);
                var rc = curl_easy_getinfo(handle.DangerousGetHandle(), info, out ptr);
                // value is assigned even when rc is not CURLE_OK, so callers must check rc before
                // using it.
                value = ptr.ToInt64();
                return rc;
            }

            /// <summary>
            /// Runs the whole transfer synchronously; the registered callbacks are invoked on the
            /// calling thread before this returns.
            /// </summary>
            public static CURLcode Perform(
                CurlEasyHandle handle)
            {
                return curl_easy_perform(handle);
            }

            /// <summary>
            /// PauseFlags.All is 5, Recv (1) plus Send (4), so both directions stop until another
            /// curl_easy_pause call resumes them.
            /// </summary>
            public static CURLcode PauseHandle(
                CurlEasyHandle handle)
            {
                return curl_easy_pause(handle, PauseFlags.All);
            }

            /// <summary>
            /// Wrap curl library curl_easy_setopt
            /// </summary>
            /// <remarks>
            ///  The curl_easy_setopt function is the main option setting function for curl's easy interface.
            /// </remarks>
            public static void SetSeekCallback(
                CurlEasyHandle handle, 
                SeekCallback callback,
                IntPtr userData, 
                ref PinnedHandle pinnedHandle
                )
            {
                // The boxed CallbackState holds a managed reference to the delegate. While the
                // GCHandle lives, the delegate, and with it the function pointer libcurl stores,
                // stays valid.
                var gcHandle = GCHandle.Alloc(new CallbackState() { SeekFunc = callback, SeekUserData = userData,  });

                var handlePointer = GCHandle.ToIntPtr(gcHandle);
                // libcurl hands userData, not the GCHandle pointer, back to the seek function as
                // its first argument, so the callback finds its context through userData alone.
                curl_easy_setopt(
                    handle,
                    CurlOption.SeekData,
                    userData
                );

                curl_easy_setopt(
                    handle,
                    CurlOption.SeekFunction,
                    callback
                );

                // The caller's PinnedHandle receives the GCHandle only after both options are set.
                // Dispose it only once libcurl can no longer call the seek function. A
                // PinnedHandle already held in the reference is overwritten here without being
                // disposed.
                pinnedHandle = new PinnedHandle(handlePointer);
            }

            /// <summary>
            /// Wrap curl library curl_easy_setopt
            /// </summary>
            /// <remarks>
            ///  The curl_easy_setopt function is the main option setting function for curl's easy interface.
            /// </remarks>
            public static void SetTypedCallback(
                CurlEasyHandle handle,
                CallbackKind kind,
                WriteCallback callback,
                IntPtr userData, 
                ref PinnedHandle pinnedHandle)
            {
                // Starts as a default struct with every field null or zero, and only the pair for
                // the chosen kind is filled in. Those fields must be set before GCHandle.Alloc,
                // because Alloc boxes a copy and later writes to state would not reach it.
                var state = default(CallbackState);

                // A kind other than Write, Read or Header matches no case: no option is set and
                // pinnedHandle keeps its previous value.
                switch (kind)
                {
                    case CallbackKind.Write:
                        state.WriteFunc = callback;
                        state.WriteUserData = userData;
                        var writePointer = GCHandle.ToIntPtr(GCHandle.Alloc(state));
                        curl_easy_setopt(
                            handle,
                            CurlOption.WriteData,
                            userData
                        );

                        curl_easy_setopt(
                            handle,
                            CurlOption.WriteFunction,
                            callback
                        );

                        pinnedHandle = new PinnedHandle(writePointer);

                        break;

                    // Read and Header reuse the WriteCallback type because libcurl's read and
                    // header callbacks take the same buffer, size, nitems and userdata arguments.
                    // A read callback fills the buffer with at most size × nitems bytes and
                    // returns the count it wrote, 0 at end of data, or ReadFuncAbort or
                    // ReadFuncPause.
                    case CallbackKind.Read:
                        state.ReadFunc = callback;
                        state.ReadUserData = userData;
                        var readPointer = GCHandle.ToIntPtr(GCHandle.Alloc(state));

                        curl_easy_setopt(
                            handle,
                            CurlOption.ReadData,
                            userData
                        );

                        curl_easy_setopt(
                            handle,
                            CurlOption.ReadFunction,
                            callback
                        );

                        pinnedHandle = new PinnedHandle(readPointer);
                        break;

                    // libcurl calls the header function once per header line, including the status
                    // line and the empty line that ends each header block.
                    case CallbackKind.Header:
                        state.HeaderFunc = callback;
                        state.HeaderUserData = userData;
                        var headerPointer = GCHandle.ToIntPtr(GCHandle.Alloc(state));

                        curl_easy_setopt(
                            handle,
                            CurlOption.HeaderData,
                            userData
                        );

                        curl_easy_setopt(
                            handle,
                            CurlOption.HeaderFunction,
                            callback
                        );

                        pinnedHandle = new PinnedHandle(headerPointer);
                        break;
                }
            }

            /// <summary>
            /// Wrap curl library curl_easy_setopt
            /// </summary>
            /// <remarks>
            ///  The curl_easy_setopt function is the main option setting function for curl's easy interface.
            /// </remarks>
            public static CURLcode SetSslCtxCallback(
                CurlEasyHandle handle, 
                SslCtxCallback callback,
                IntPtr userData, 
                ref PinnedHandle pinnedHandle)
            {
                // Uses the same ownership scheme as SetSeekCallback, but this setter uses the
                // IntPtr overload for the data option, so it can check that option's result before
                // installing the function.
                var gcHandle = GCHandle.Alloc(new CallbackState() { SslCtxFunc = callback, SslCtxUserData = userData, });
                var handlePointer = GCHandle.ToIntPtr(gcHandle);

                var result = curl_easy_setopt(
                    handle,
                    CurlOption.SslCtxData,
                    userData
                );

                // On failure the function option is never set and pinnedHandle is left unassigned;
                // only the data option's code reaches the caller.
                if (result != CURLcode.CURLE_OK)
                {
                    return result;
                }

                // libcurl calls this function with its TLS library's context before the handshake,
                // and only for backends that expose such a context, such as OpenSSL.
                curl_easy_setopt(
                    handle,
                    CurlOption.SslCtxFunction,
                    callback
                );

                pinnedHandle = new PinnedHandle(handlePointer);

                return CURLcode.CURLE_OK;
            }

            /// <summary>
            /// Wrap curl library curl_easy_setopt
            /// </summary>
            /// <remarks>
            ///  The curl_easy_setopt function is the main option setting function for curl's easy interface.
            /// </remarks>
            public static CURLcode SetDebugCallback(
                CurlEasyHandle handle, 
                DebugCallback callback,
                IntPtr userData, 
                ref PinnedHandle pinnedHandle)
            {
                // libcurl invokes the debug function only while the Verbose option is 1, so
                // registering it alone produces no calls.
                var gcHandle = GCHandle.Alloc(new CallbackState() { DebugFunc = callback, DebugUserData = userData, });
                var handlePointer = GCHandle.ToIntPtr(gcHandle);

                var result = curl_easy_setopt(
                    handle,
                    CurlOption.DebugData,
                    userData
                );

                if (result != CURLcode.CURLE_OK)
                {
                    return result;
                }

                curl_easy_setopt(
                    handle,
                    CurlOption.DebugFunction,
                    callback
                );

                pinnedHandle = new PinnedHandle(handlePointer);

                return CURLcode.CURLE_OK;
            }

            /// <summary>
            /// Reached only from PinnedHandle.ReleaseHandle with a non-zero pointer; the
            /// IsAllocated test skips Free when the restored GCHandle reports that nothing is
            /// allocated.
            /// </summary>
            private static void FreeGcHandle(IntPtr handle)
            {
                var gcHandle = GCHandle.FromIntPtr(handle);
                if (gcHandle.IsAllocated)
                {
                    gcHandle.Free();
                }
            }

            #endregion

            #region Multi Interfaces
            /// <summary>
            /// Cleaning up a multi handle does not free the easy handles added to it; each
            /// CurlEasyHandle is still released by its own SafeHandle.
            /// </summary>
            internal sealed class CurlMultiHandle : SafeHandle
            {
                public CurlMultiHandle() : base(IntPtr.Zero, true) { }

                public override bool IsInvalid => handle == IntPtr.Zero;

                protected override bool ReleaseHandle()
                {
                    // curl_multi_cleanup's code becomes the SafeHandle result, false when it is
                    // not Ok. The OpenSSL error queue is kept per thread, so ClearErrors empties
                    // the queue of whichever thread runs the release, which may be the finalizer
                    // thread.
                    bool succeeded = CleanupMulti(handle) == CURLMcode.Ok;
                    SetHandle(IntPtr.Zero);
                    OpenSslErrors.ClearErrors();
                    return succeeded;
                }
            }

            [DllImport("libcurl", EntryPoint = "curl_multi_init", CallingConvention = CallingConvention.Cdecl)]
            private static extern CurlMultiHandle curl_multi_init();
            /// <summary>
            /// Wraps curl library curl_multi_init.
            /// </summary>
            /// <remarks>
            /// curl_multi_init() returns a CURLM multi handle to be used as input to all the other multi-functions. This init
            /// call MUST have a corresponding call to curl_multi_cleanup when the operation is complete.
            /// </remarks>
            public static CurlMultiHandle CreateMultiHandle() => curl_multi_init();

            /// <summary>
            /// Private, so it is reached only through CurlMultiHandle.ReleaseHandle, which runs
            /// once per handle.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_multi_cleanup", CallingConvention = CallingConvention.Cdecl)]
            private static extern CURLMcode curl_multi_cleanup(IntPtr multiHandle);
            private static CURLMcode CleanupMulti(IntPtr handle)
                => curl_multi_cleanup(handle);

            /// <summary>
            /// An easy handle can belong to one multi handle at a time; adding it again returns
            /// AddedAlready (7). The transfer starts on the next perform, poll or socket action.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_multi_add_handle", CallingConvention = CallingConvention.Cdecl)]
            private static extern CURLMcode curl_multi_add_handle(
                CurlMultiHandle multiHandle,
                CurlEasyHandle easyHandle);

            /// <summary>
            /// An easy handle that is still added must be removed here before its CurlEasyHandle is
            /// disposed.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_multi_remove_handle", CallingConvention = CallingConvention.Cdecl)]
            private static extern CURLMcode curl_multi_remove_handle(
                CurlMultiHandle multiHandle,
                CurlEasyHandle easyHandle);

            /// <summary>
            /// These overloads take the delegate directly and no GCHandle is taken for it, so the
            /// caller must keep the SocketCallback or SocketTimerCallback reachable while the multi
            /// handle can call it.
            /// </summary>
            [DllImport("libcurl", EntryPoint ="curl_multi_setopt")]
            private static extern CURLMcode curl_multi_setopt(
                CurlMultiHandle multiHandle,
                CurlMultiOption option,
                SocketCallback value);

            [DllImport("libcurl", EntryPoint ="curl_multi_setopt")]
            private static extern CURLMcode curl_multi_setopt(
                CurlMultiHandle multiHandle,
                CurlMultiOption option,
                SocketTimerCallback value);

            /// <summary>
            /// Used for options below 10000, such as MaxHostConnections (7) and Pipelining (3),
            /// which take a long argument.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_multi_setopt", CallingConvention = CallingConvention.Cdecl)]
            private static extern CURLMcode curl_multi_setopt(
                CurlMultiHandle multiHandle,
                CurlMultiOption option,
                long value);

            /// <summary>
            /// socket is the descriptor a SocketCallback reported, or CURL_SOCKET_TIMEOUT (-1)
            /// after the timer fires; events is a PollEvents mask, and runningHandles reports how
            /// many transfers are still active.
            /// </summary>
            [DllImport("libcurl", EntryPoint = nameof(curl_multi_socket_action))]
            public static extern CURLMcode curl_multi_socket_action(
                CurlMultiHandle multiHandle,
                System.IntPtr socket,
                PollEvents events,
                out int runningHandles);


            /// <summary>
            /// Blocks for at most timeoutMs waiting for activity on the handle's sockets;
            /// WakeupMulti, called from another thread, ends the wait early.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_multi_poll")]
            private static extern CURLMcode curl_multi_poll(
                CurlMultiHandle multiHandle,
                System.IntPtr extraFds,
                uint extraFdCount,
                int timeoutMs,
                out int numFds);

            [DllImport("libcurl", EntryPoint = "curl_multi_wakeup")]
            private static extern CURLMcode curl_multi_wakeup(
                CurlMultiHandle multiHandle);

            /// <summary>
            /// runningHandles is passed by reference and overwritten by libcurl with the number of
            /// transfers still in progress.
            /// </summary>
            [DllImport("libcurl", EntryPoint ="curl_multi_perform",CallingConvention =CallingConvention.Cdecl)]
            private static extern CURLMcode curl_multi_perform(
                CurlMultiHandle multiHandle,
                ref int runningHandles);



            /// <summary>
            /// Returns a pointer to a CURLMsg owned by libcurl, valid only until the next call on
            /// the same multi handle or until its easy handle is removed, so ReadMultiInfo copies
            /// it at once.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_multi_info_read")]
            private static extern IntPtr curl_multi_info_read(
                CurlMultiHandle multiHandle,
                out int messagesInQueue);

            [DllImport("libcurl", EntryPoint = "curl_multi_strerror", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr curl_multi_strerror(CURLMcode code);

            public static CURLMcode AddHandle(CurlMultiHandle multiHandle, CurlEasyHandle easyHandle)
            {
                return curl_multi_add_handle(multiHandle, easyHandle);
            }

            public static CURLMcode RemoveHandle(CurlMultiHandle multiHandle, CurlEasyHandle easyHandle)
            {
                return curl_multi_remove_handle(multiHandle, easyHandle);
            }

            public static CURLMcode SetMultiCallback(CurlMultiHandle multiHandle, CurlMultiOption option, SocketCallback value)
            {
                return curl_multi_setopt(multiHandle, option, value);
            }

            public static CURLMcode SetMultiCallback(CurlMultiHandle multiHandle, CurlMultiOption option, SocketTimerCallback value)
            {
                return curl_multi_setopt(multiHandle, option, value);
            }

            /// <summary>
            /// Passes no extra descriptors (IntPtr.Zero and a count of 0); numFds receives how many
            /// of the handle's own sockets had activity.
            /// </summary>
            public static CURLMcode PollMulti(CurlMultiHandle multiHandle, int timeoutMs, out int numFds)
            {
                return curl_multi_poll(multiHandle, IntPtr.Zero, 0, timeoutMs, out numFds);
            }

            public static CURLMcode WakeupMulti(CurlMultiHandle multiHandle)
            {
                return curl_multi_wakeup(multiHandle);
            }

            /// <summary>
            /// Wraps curl library curl_multi_perform(int*)
            /// </summary>
            /// <remarks>Performs transfers on all added handles</remarks>
            public static CURLMcode PerformMulti(CurlMultiHandle multiHandle)
            {
                // The running count libcurl writes into this local is dropped, so callers learn of
                // finished transfers through ReadMultiInfo instead.
                var runningHandles = 0;
                return curl_multi_perform(multiHandle, ref runningHandles);
            }

            /// <summary>
            /// Check for completed transfers
            /// </summary>
            public static bool ReadMultiInfo(
                CurlMultiHandle multiHandle,
                out MessageKind message,
                out IntPtr easyHandle,
                out CURLcode result)
            {
                // Each call dequeues one message, so callers loop until it returns false; the
                // remaining-queue count libcurl reports is discarded.
                var messagesInQueue = 0;
                var messagePointer = curl_multi_info_read(multiHandle, out messagesInQueue);
                // An empty queue returns NULL; every out value still gets a neutral value, None,
                // IntPtr.Zero and CURLE_OK.
                if (messagePointer == IntPtr.Zero)
                {
                    message = MessageKind.None;
                    easyHandle = IntPtr.Zero;
                    result = CURLcode.CURLE_OK;
                    return false;
                }
                // Copies the message into a managed struct before any other libcurl call can
                // invalidate it; Data.Result is meaningful only when Msg is Done.
                var messageInfo = Marshal.PtrToStructure<MessageInfo>(messagePointer);
                message = messageInfo.Msg;
                easyHandle = messageInfo.Handle;
                result = messageInfo.Data.Result;
                return true;
            }

            /// <summary>
            /// Returns a string with a textual description of the
            /// error code CURLMcode。this can be one of the error codes returned by
            /// curl_multi_setopt() or curl_multi_perform() etc.
            /// </summary>
            public static IntPtr GetMultiErrorString(int code)
            {
                // Like curl_easy_strerror, this returns a static string owned by libcurl, which
                // must not be freed.
                return curl_multi_strerror((CURLMcode)code);
            }

            public static CURLMcode SetMultiLongOption(CurlMultiHandle multiHandle, CurlMultiOption option, long value)
            {
                return curl_multi_setopt(multiHandle, option, value);
            }

            #endregion

            #region Utilities
            /// <summary>
            /// CharSet.Ansi marshals value as a temporary ANSI copy, unlike SetStringOption, which
            /// encodes UTF-8; libcurl duplicates the string, so the temporary may be freed after
            /// the call.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_slist_append", CharSet =CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr curl_slist_append(IntPtr list, string data);
            private static IntPtr AppendToSlist(IntPtr list, string value)
            {
                return curl_slist_append(list, value);
            }

            /// <summary>
            /// Wraps curl library curl_slist_append.
            /// </summary>
            internal static bool AppendToSlist(SlistHandle list, string value)
            {
                // DangerousAddRef keeps another thread or the finalizer from releasing the list
                // while libcurl works on the raw pointer; the finally block releases the reference
                // only if it was actually added.
                var addedRef = false;
                try
                {
                    list.DangerousAddRef(ref addedRef);

                    // A fresh SlistHandle holds zero, and curl_slist_append with a NULL list
                    // creates a one-node list, so the first append also works. Example: appending
                    // "A: 1" then "B: 2" stores the new head after the first call, and the second
                    // call returns that same head.
                    var newHandle = AppendToSlist(list.DangerousGetHandle(), value);
                    // NULL means the append failed; the existing list stays as it was and the
                    // method returns false.
                    if (newHandle != IntPtr.Zero)
                    {
                        list.SetListHandle(newHandle);
                        return true;
                    }

                    return false;
                }
                finally
                {
                    if (addedRef)
                    {
                        list.DangerousRelease();
                    }
                }
            }

            /// <summary>
            /// Owns the whole list through its head pointer; releasing it frees every node and its
            /// copied string in one curl_slist_free_all call.
            /// </summary>
            internal sealed class SlistHandle : SafeHandle
            {
                public SlistHandle() : base(IntPtr.Zero, true)
                {
                }

                public override bool IsInvalid
                {
                    get { return handle == IntPtr.Zero; }
                }

                /// <summary>
                /// Exposes the protected SetHandle so AppendToSlist can store the head pointer
                /// returned by libcurl.
                /// </summary>
                public void SetListHandle(IntPtr newHandle) => SetHandle(newHandle);

                protected override bool ReleaseHandle()
                {
                    FreeSlist(handle);
                    SetListHandle(IntPtr.Zero);
                    return true;
                }
            }

            [DllImport("libcurl", EntryPoint = "curl_slist_free_all", CallingConvention = CallingConvention.Cdecl)]
            private static extern void curl_slist_free_all(IntPtr list);
            private static void FreeSlist(IntPtr list)
            {
                curl_slist_free_all(list);
            }

            /// <summary>
            /// Returns a pointer to static data owned by libcurl; the structs built from it are
            /// read and never freed.
            /// </summary>
            [DllImport("libcurl", EntryPoint = "curl_version_info", CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr curl_version_info(CurlVersionAge age);
            /// <summary>
            /// Wraps curl library curl_version_info.
            /// </summary>
            internal static CurlFeatures GetFeatures()
            {
                // LatestAge (11) tells libcurl which struct layout this code understands; only the
                // leading fields declared in VersionInfo are copied.
                VersionInfo versionInfo = Marshal.PtrToStructure<VersionInfo>(curl_version_info(CurlVersionAge.LatestAge));
                return (CurlFeatures)versionInfo.Features;
            }

            /// <summary>
            /// Retrieve the version of libCurl being used. For debugging purposes.
            /// </summary>
            internal static string GetVersionString()
            {
                // Reads the struct afresh on every call; PtrToStringAnsi copies the libcurl-owned
                // text into a managed string.
                return Marshal.PtrToStringAnsi(Marshal.PtrToStructure<VersionInfo>(curl_version_info(CurlVersionAge.LatestAge)).Version);
            }

            /// <summary>
            /// Description of SSL support compiled in.
            /// </summary>
            internal static string GetSslVersionName()
            {
                // Returns null when SslVersion is NULL, which CurlGlobal's static constructor
                // treats the same way as an OpenSSL backend.
                var versionInfo = Marshal.PtrToStructure<VersionInfo>(curl_version_info(CurlVersionAge.LatestAge));
                return Marshal.PtrToStringAnsi(versionInfo.SslVersion);
            }


            /// <summary>
            /// Joins the names of the CurlFeatures values that are set in the given features.
            /// </summary>
            internal static string FormatFeatures(CurlFeatures features)
            {
                // Enum.GetValues lists the members in ascending order, and each member is a single
                // bit, so every set bit with a declared name appears once. Example: features 5
                // gives "IPV6\nSSL"; features 0 gives an empty string; set bits with no member are
                // left out.
                var separator = "\n";
                //HasFlag 用来判断是哪几种Curl特性
                var setFeatures = Enum.GetValues(typeof(CurlFeatures))
                    .Cast<CurlFeatures>().Where(feature => features.HasFlag(feature));
                return string.Join(separator, setFeatures.Select(feature => feature.ToString()));
            }

            /// <summary>
            /// Members without a value continue from the previous one: CURLE_FAILED_INIT is 2,
            /// CURLE_WRITE_ERROR 23, CURLE_OPERATION_TIMEDOUT 28 and CURLE_AGAIN 81. A code that is
            /// not declared still arrives as its number, and ToString prints that number.
            /// </summary>
            internal enum CURLcode
            {
                CURLE_OK = 0,
                CURLE_UNSUPPORTED_PROTOCOL = 1,
                CURLE_FAILED_INIT,
                CURLE_URL_MALFORMAT,
                CURLE_NOT_BUILT_IN,
                CURLE_COULDNT_RESOLVE_PROXY,
                CURLE_COULDNT_RESOLVE_HOST,
                CURLE_COULDNT_CONNECT,
                CURLE_WEIRD_SERVER_REPLY,
                CURLE_REMOTE_ACCESS_DENIED,
                CURLE_HTTP2 = 16,
                CURLE_HTTP_RETURNED_ERROR = 22,
                CURLE_WRITE_ERROR,
                CURLE_READ_ERROR = 26,
                CURLE_OUT_OF_MEMORY,
                CURLE_OPERATION_TIMEDOUT,
                CURLE_RANGE_ERROR = 33,
                CURLE_HTTP_POST_ERROR,
                CURLE_SSL_CONNECT_ERROR,
                CURLE_BAD_DOWNLOAD_RESUME,
                CURLE_ABORTED_BY_CALLBACK = 42,
                CURLE_BAD_FUNCTION_ARGUMENT,
                CURLE_INTERFACE_FAILED = 45,
                CURLE_TOO_MANY_REDIRECTS = 47,
                CURLE_UNKNOWN_OPTION,
                CURLE_SETOPT_OPTION_SYNTAX,
                CURLE_GOT_NOTHING = 52,
                CURLE_SSL_ENGINE_NOTFOUND,
                CURLE_SSL_ENGINE_SETFAILED,
                CURLE_SEND_ERROR,
                CURLE_RECV_ERROR,
                CURLE_SSL_CERTPROBLEM = 58,
                CURLE_SSL_CIPHER,
                CURLE_PEER_FAILED_VERIFICATION,
                CURLE_BAD_CONTENT_ENCODING,
                CURLE_SEND_FAIL_REWIND = 65,
                CURLE_SSL_ENGINE_INITFAILED,
                CURLE_SSL_CACERT_BADFILE = 77,
                CURLE_SSH = 79,
                CURLE_SSL_SHUTDOWN_FAILED,
                CURLE_AGAIN,
                CURLE_SSL_CRL_BADFILE,
                CURLE_SSL_ISSUER_ERROR,
                CURLE_PROXY = 97,
                CURLE_SSL_CLIENTCERT = 98,
                CURLE_TOO_LARGE = 100,
            }

            /// <summary>
            /// Each member is one bit of VersionInfo.Features, from IPV6 = 1 up to THREADSAFE = 1
            /// &lt;&lt; 30.
            /// </summary>
            [Flags]
            internal enum CurlFeatures
            {
                IPV6 = 1,
                KERBEROS4 = 2,
                SSL = 4,
                LIBZ = 8,
                NTLM = 16,
                GSSNEGOTIATE = 32,
                DEBUG = 64,
                ASYNCHDNS = 128,
                SPNEGO = 256,
                LARGEFILE = 512,
                IDN = 1024,
                SSPI = 2048,
                CONV = 4096,
                CURLDEBUG = 8192,
                TLSAUTH_SRP = 16384,
                NTLM_WB = 32768,
                HTTP2 = 65536,
                GSSAPI = 131072,
                KERBEROS5 = 262144,
                UNIX_SOCKETS = 524288,
                PSL = 1048576,
                HTTPS_PROXY = 2097152,
                MULTI_SSL = 4194304,
                BROTLI = 8388608,
                ALTSVC = 16777216,
                HTTP3 = 33554432,
                ZSTD = 67108864,
                UNICODE = 134217728,
                HSTS = 268435456,
                GSASL = 536870912,
                THREADSAFE = 1073741824,
            }
            #endregion

            /// <summary>
            /// The callback setters box this struct and hold it through a GCHandle, which keeps the
            /// delegates reachable. Each setter fills only its own function and user-data pair,
            /// leaving the rest null or zero.
            /// </summary>
            internal struct CallbackState
            {
                public SeekCallback SeekFunc;
                public IntPtr SeekUserData;
                public WriteCallback WriteFunc;
                public IntPtr WriteUserData;
                public WriteCallback ReadFunc;
                public IntPtr ReadUserData;
                public WriteCallback HeaderFunc;
                public IntPtr HeaderUserData;
                public SslCtxCallback SslCtxFunc;
                public IntPtr SslCtxUserData;
                public DebugCallback DebugFunc;
                public IntPtr DebugUserData;
            }

            /// <summary>
            /// origin follows C's SEEK_SET, SEEK_CUR and SEEK_END (0, 1, 2); returning
            /// SeekResult.CantSeek lets libcurl try to get around the seek by other means, while
            /// Fail ends the transfer.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate SeekResult SeekCallback(IntPtr userPointer, long offset, int origin);

            /// <summary>
            /// buffer holds size × nitems bytes. For write and header data, returning any count
            /// other than that product, apart from WriteFuncPause, makes the transfer fail with
            /// CURLE_WRITE_ERROR (23).
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate uint WriteCallback(IntPtr buffer, uint bufferSize, uint nitems, IntPtr userPointer);

            /// <summary>
            /// Return CURLE_OK to continue the connection; any other code makes libcurl abort it
            /// with that error.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate CURLcode SslCtxCallback(IntPtr curl, IntPtr sslCtx, IntPtr userPointer);

            /// <summary>
            /// data is not zero-terminated; read exactly size bytes from it.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void DebugCallback(IntPtr curl, CurlInfoType type, IntPtr data, uint size, IntPtr userPointer);

            /// <summary>
            /// what tells which events to watch on socketfd, with Remove meaning stop watching it;
            /// the callback returns 0 to go on.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int SocketCallback(IntPtr easyHandle, IntPtr socketfd, CurlPollAction what, IntPtr clientPointer, IntPtr socketPointer);

            /// <summary>
            /// A timeoutMs of -1 means delete the timer, and 0 means call curl_multi_socket_action
            /// as soon as possible.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int SocketTimerCallback(IntPtr multiHandle, int timeoutMs, IntPtr userPointer);

            #region Internal & Private Emulations

            /// <summary>
            /// Values match libcurl's auth bits for the HttpAuth option and the HttpAuthAvail info,
            /// and combine with |; for example Basic | Ntlm = 9.
            /// </summary>
            [System.Flags()]
            internal enum AuthFlags
            {
                None = 0,
                Basic = 1,
                Digest = 2,
                Negotiate = 4,
                Ntlm = 8
            }

            /// <summary>
            /// Numbered 1 to 7 in libcurl's order for the kinds of data a share handle can lock.
            /// </summary>
            internal enum CurlLockData
            {
                Share = 0x00001,
                Cookie = 0x00002,
                Dns = 0x00003,
                SslSession = 0x00004,
                Connect = 0x00005,
                Psl = 0x00006,
                Hsts = 0x00007,
            }

            /// <summary>
            /// Not marked [Flags], yet Recv and Send are bits and All is their sum, 5. Cont, Resume
            /// and Unpause all equal 0, so ToString of a zero value gives one of those three names
            /// with no guarantee which.
            /// </summary>
            public enum PauseFlags
            {
                Recv = 1,
                Cont = 0,
                Send = 4,
                Resume = 0,
                All = 5,
                Unpause = 0,
            }

            /// <summary>
            /// Returned to libcurl as an int: 0 done, 1 fail the transfer, 2 seeking not possible.
            /// </summary>
            internal enum SeekResult
            {
                Ok = 0,
                Fail = 1,
                CantSeek = 2,
            }

            /// <summary>
            /// A bit for the value of the SslOptions (216) long option.
            /// </summary>
            internal enum SslCtxOption
            {
                NoRevoke = 2,
            }

            internal enum CallbackKind
            {
                Write = 0,
                Read = 1,
                Header = 2,
            }

            /// <summary>
            /// The number encodes the argument type: below 10000 a long, 10000 to 19999 a pointer
            /// or string, 20000 to 29999 a function pointer, and 30000 and up a 64-bit curl_off_t.
            /// Example: Url = 10002 is 10000 + 2 and WriteFunction = 20011 is 20000 + 11. The
            /// setter used must match that type.
            /// </summary>
            internal enum CurlOption
            {
                InFileSize = 14,
                SslVersion = 32,
                Verbose = 41,
                NoBody = 44,
                Upload = 46,
                Post = 47,
                FollowLocation = 52,
                ProxyPort = 59,
                PostFieldSize = 60,
                SslVerifyPeer = 64,
                MaxRedirs = 68,
                SslVerifyHost = 81,
                HttpVersion = 84,
                DnsCacheTimeout = 92,
                NoSignal = 99,
                ProxyType = 101,
                HttpAuth = 107,
                TcpNoDelay = 121,
                TcpKeepAlive = 213,
                ConnectTimeoutMs = 156,
                AddressScope = 171,
                SslOptions = 216,

                Url = 10002,
                Proxy = 10004,
                ProxyUserPwd = 10006,
                Cookie = 10022,
                HttpHeader = 10023,
                CustomRequest = 10036,
                AcceptEncoding = 10102,
                Private = 10103,
                CopyPostFields = 10165,
                Username = 10173,
                Password = 10174,
                ProtocolsStr = 10318,
                RedirProtocolsStr = 10319,
                CaPath = 10097,
                ProxyCaPath = 10247,
                CaInfo = 10065,
                ProxyCaInfo = 10246,
                Resolve = 10203,

                InFileSizeLarge = 30115,
                PostFieldSizeLarge = 30120,
                SeekFunction = 20167,

                SeekData = 10168,
                WriteData = 10001,
                WriteFunction = 20011,
                ReadFunction = 20012,
                ReadData = 10009,
                HeaderFunction = 20079,
                HeaderData = 10029,
                SslCtxFunction = 20108,
                SslCtxData = 10109,
                DebugFunction = 20094,
                DebugData = 10095,

                // The option the Http request classes set that no member above holds.
                HttpGet = 80,
            }

            /// <summary>
            /// Mirrors the start of libcurl's curl_version_info_data in sequential layout;
            /// PtrToStructure copies raw bytes by position, so field order and sizes must match the
            /// native struct.
            /// </summary>
            public struct VersionInfo
            {
                public CurlVersionAge Age;

                public IntPtr Version;

                public uint VersionNumber;
                public IntPtr Host;
                public int Features;
                public IntPtr SslVersion;
                public long SslVersionNumber;
                public IntPtr LibzVersion;
            }

            /// <summary>
            /// Mirrors CURLMsg: the message kind, the easy handle pointer, then a pointer-sized
            /// union. In a 64-bit process the default layout pads after Msg, so Handle sits at
            /// offset 8, as in C.
            /// </summary>
            public struct MessageInfo
            {
                public MessageKind Msg;
                public IntPtr Handle;

                public MessageData Data;

                /// <summary>
                /// Explicit layout overlaps Pointer and Result at offset 0 to reproduce the C
                /// union; Result reads the first 4 bytes, which on a little-endian machine hold the
                /// CURLcode.
                /// </summary>
                [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
                public struct MessageData
                {
                    [System.Runtime.InteropServices.FieldOffset(0)]
                    public IntPtr Pointer;

                    [System.Runtime.InteropServices.FieldOffset(0)]
                    public CURLcode Result;
                }
            }

            /// <summary>
            /// LatestAgeAlias shares the value 11 with LatestAge, so both names denote the same
            /// number.
            /// </summary>
            public enum CurlVersionAge
            {
                First = 0,
                Second = 1,
                Third = 2,
                Fourth = 3,
                Fifth = 4,
                Sixth = 5,
                Seventh = 6,
                Eighth = 7,
                Ninth = 8,
                Tenth = 9,
                Eleventh = 10,
                LatestAge = 11,
                LatestAgeAlias = LatestAge,
            }

            /// <summary>
            /// Bits for curl_multi_socket_action's events argument; passing 0 lets libcurl check
            /// the socket's state itself.
            /// </summary>
            [System.Flags()]
            internal enum PollEvents
            {
                In = 0x1,
                Out = 0x2,
                Error = 0x4,
            }

            /// <summary>
            /// The high bits give the result type: 0x100000 (1048576) a string, 0x200000 (2097152)
            /// a long. EffectiveUrl = 1048577 is string + 1 and ResponseCode = 2097154 is long + 2.
            /// Private is string-typed and returns the pointer stored with the Private option.
            /// </summary>
            internal enum CurlInfo
            {
                EffectiveUrl = 1048577,
                Private = 1048597,
                HttpAuthAvail = 2097175,
                ResponseCode = 2097154
            }

            #region Multi Interfaces

            /// <summary>
            /// Uses the same type bases as CurlOption: SocketFunction = 20001 takes a function,
            /// SocketData = 10002 a pointer, and Pipelining = 3 a long.
            /// </summary>
            internal enum CurlMultiOption
            {
                Pipelining = 3,
                MaxHostConnections = 7,
                SocketFunction = 20001,
                SocketData = 10002,
                TimerFunction = 20004,
                TimerData = 10005
            }

            /// <summary>
            /// CallMultiPerform (-1) asks the caller to call curl_multi_perform again rather than
            /// reporting an error.
            /// </summary>
            internal enum CURLMcode
            {
                CallMultiPerform = -1,
                Ok = 0,
                BadHandle = 1,
                BadEasyHandle = 2,
                OutOfMemory = 3,
                InternalError = 4,
                BadSocket = 5,
                UnknownOption = 6,
                AddedAlready = 7
            }

            /// <summary>
            /// Values for the SslVersion (32) long option; Default (0) lets libcurl choose.
            /// </summary>
            internal enum CurlSslVersion
            {
                Default = 0,
                TlsV1 = 1,
                SslV2 = 2,
                SslV3 = 3,
                TlsV1_0 = 4,
                TlsV1_1 = 5,
                TlsV1_2 = 6,
                TlsV1_3 = 7
            }

            /// <summary>
            /// Done (1) is the message kind libcurl delivers through curl_multi_info_read for a
            /// finished transfer; ReadMultiInfo sets None when the queue is empty.
            /// </summary>
            internal enum MessageKind
            {
                None = 0,
                Done = 1
            }

            internal enum CurlShareCode
            {
                Ok = 0,
                BadOption = 1,
                InUse = 2,
                Invalid = 3,
                NoMemory = 4,
                NotBuiltIn = 5,
                LockFailed = 30,
                UnlockFailed = 31
            }

            /// <summary>
            /// InOut (3) is In | Out; Remove (4) tells the socket callback to stop watching the
            /// socket.
            /// </summary>
            internal enum CurlPollAction
            {
                None = 0,
                In = 1,
                Out = 2,
                InOut = 3,
                Remove = 4
            }

            /// <summary>
            /// The type argument of DebugCallback: Text is informational text, HeaderIn and
            /// HeaderOut are headers received and sent, DataIn and DataOut are body bytes, and the
            /// SslData kinds are raw TLS bytes.
            /// </summary>
            internal enum CurlInfoType
            {
                Text = 0,
                HeaderIn = 1,
                HeaderOut = 2,
                DataIn = 3,
                DataOut = 4,
                SslDataIn = 5,
                SslDataOut = 6
            }

            [Flags()]
            internal enum WaitFlags
            {
                In = 1,
                Priority = (1 << 1),
                Out = (1 << 2),
                Error = (1 << 3),
                HangUp = (1 << 4),
                Invalid = (1 << 5)
            }

            #endregion
            #endregion
        }

        /// <summary>
        /// Holds the one-time curl_global_init result for the process: initResult stays -1 until
        /// the call is made, and initialized stays true afterwards, so the call runs at most once.
        /// </summary>
        internal static class CurlGlobal
        {
            private static readonly object SyncRoot = new object();

            private static bool initialized = false;

            private static int initResult = -1;

            [DllImport("libcurl", EntryPoint = "curl_global_init",CallingConvention=CallingConvention.Cdecl)]
            private static extern int curl_global_init(int flags);

            /// <summary>
            /// Order matters: OpenSSL is set up before curl_global_init, so curl finds an
            /// initialized library. A throw here surfaces as TypeInitializationException, and every
            /// later use of CurlGlobal, and so of LibCurl, throws the same exception.
            /// </summary>
            static CurlGlobal()
            {
                var curlVer = Native.LibCurl.GetSslVersionName();
                // The search ignores case. A name that starts with OpenSslPrefix contains
                // "OpenSSL" and triggers OpenSSL setup, as does a null or empty name;
                // SecureTransportName or LibreSslName does not.
                if (string.IsNullOrEmpty(curlVer) || curlVer.IndexOf("OpenSSL", StringComparison.OrdinalIgnoreCase) != -1)
                    OpenSslInit.EnsureInitialized();

                if (InitializeGlobal() != 0)
                    throw new InvalidOperationException();
            }

            /// <summary>
            /// Repeated calls do nothing; only the first access to CurlGlobal runs its static
            /// constructor.
            /// </summary>
            internal static void EnsureInitialized()//fake call, see classInit above
            {
            }

            private static int InitializeGlobal()
            {
                // The lock and flag make curl_global_init run only once even if InitializeGlobal
                // is reached twice; libcurl requires that this call not run concurrently with
                // other libcurl calls.
                lock (SyncRoot)
                {
                    if (!initialized)
                    {
                        // GlobalSsl | GlobalWin32 is 1 | 2 = 3, the combination libcurl names
                        // CURL_GLOBAL_ALL.
                        initResult = curl_global_init(LibCurl.GlobalSsl | LibCurl.GlobalWin32);
                        initialized = true;
                    }
                }

                // Returns the cached result, so every later call sees the same code as the first.
                return initResult;
            }
        }
        /// <summary>
        /// Names of the native libraries.
        /// </summary>
        internal static class LibraryNames
        {
            #region API linkage

            /// <summary>
            /// These values match the library names written in this namespace's DllImport
            /// attributes: libcurl, and the libssl-3 and libcrypto-3 pairs.
            /// </summary>
            internal const string LibCurlName = "libcurl";
            //CURL_OPENSSL_3 use "libssl-3.dll" or "libssl-3-x64.dll"
            internal const string LibSslX64Name = "libssl-3-x64";
            internal const string LibSslName = "libssl-3";
            internal const string LibCryptoX64Name = "libcrypto-3-x64";
            internal const string LibCryptoName = "libcrypto-3";

            public static void InitializeNativeLibraries()
            {
                NativeLibLoadUtil.InitDllSearchPath();
            }
            #endregion
        }

        /// <summary>
        /// Win32 anonymous-pipe calls from kernel32; SetLastError = true lets callers read the
        /// error with Marshal.GetLastWin32Error after a false result.
        /// </summary>
        internal static class PipeNative
        {
            internal const uint DefaultOne = 1;
            internal const uint ZeroValue = 0;
            /// <summary>
            /// 258 is WAIT_TIMEOUT, the value WaitForSingleObject returns when the wait ends
            /// without the object being signalled.
            /// </summary>
            internal const uint WaitTimeout = 258;
            /// <summary>
            /// 0xFFFFFFFF is INFINITE, so a wait with this value never times out.
            /// </summary>
            internal const uint InfiniteWait = 0xFFFFFFFF;

            /// <summary>
            /// A size of 0 asks Windows for its default pipe buffer size; the two SafeFileHandles
            /// close their pipe ends when disposed.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "CreatePipe", SetLastError = true)]
            internal static extern bool CreatePipe(out SafeFileHandle readPipe, out SafeFileHandle writePipe, ref PipeAttributes attributes, int size);

            /// <summary>
            /// buffer must point to pinned memory of at least bytesToRead bytes, and overlapped is
            /// IntPtr.Zero for a blocking read; once the write end is closed, a read on the pipe
            /// fails instead of returning data.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
            internal static extern unsafe bool ReadFile(SafeHandle handle, byte* buffer, int bytesToRead, out int bytesRead, IntPtr overlapped);

            [DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
            internal static extern unsafe bool WriteFile(SafeHandle handle, byte* buffer, int bytesToWrite, out int bytesWritten, IntPtr overlapped);

            [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
            internal static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

            /// <summary>
            /// Mirrors Win32 SECURITY_ATTRIBUTES: Length must be set to Marshal.SizeOf of this
            /// struct, and the 4-byte enum occupies the slot of the BOOL inheritance flag.
            /// </summary>
            internal struct PipeAttributes
            {
                internal uint Length;
                internal IntPtr SecurityDescriptor;
                internal PipeInheritance Inheritance;
            }

            internal enum PipeInheritance
            {
                None = 0,
                Inherit = 1,
            }
        }

        /// <summary>
        /// Clears the OpenSSL error queue.
        /// </summary>
        internal static class OpenSslErrors
        {
            /// <summary>
            /// Makes OpenSSL start-up run before the first clear.
            /// </summary>
            static OpenSslErrors()
            {
                OpenSslInit.EnsureInitialized();
            }

            /// <summary>
            /// Both imports name the same function in differently named libraries; a DllImport is
            /// resolved only when first called, so only the library for the process's bitness has
            /// to be present.
            /// </summary>
            [DllImport("libcrypto-3-x64", EntryPoint = "ERR_clear_error", CallingConvention = CallingConvention.Cdecl)]
            private static extern void ClearErrorsX64();
            [DllImport("libcrypto-3", EntryPoint = "ERR_clear_error", CallingConvention = CallingConvention.Cdecl)]
            private static extern void ClearErrorsX86();

            internal static void ClearErrors()
            {
                if (Environment.Is64BitProcess)
                    ClearErrorsX64();
                else
                    ClearErrorsX86();
            }
        }

        /// <summary>Provides bindings for libssl.</summary>
        internal static class OpenSslInit
        {
            /// <summary>
            /// Runs once per process, on the first EnsureInitialized call from CurlGlobal or
            /// OpenSslErrors, whichever comes first.
            /// </summary>
            static OpenSslInit()
            {
                if (InitializeSsl() != 0)
                    throw new InvalidOperationException();
            }

            internal static void EnsureInitialized()//fake call, see classInit above
            {
            }

            /// <summary>
            /// The six flags combine to 0x28004E and are passed with settings IntPtr.Zero, which
            /// gives OpenSSL's default settings; OpenSSL accepts repeated init calls in one
            /// process.
            /// </summary>
            private static int InitializeSsl()
            {
                if (Environment.Is64BitProcess)
                {
                    OPENSSL_init_ssl(
                            SslInitFlags.LoadErrorStrings |
                            SslInitFlags.LoadCryptoStrings |
                            SslInitFlags.NoAtExit |
                            SslInitFlags.LoadConfig |
                            SslInitFlags.AddAllAlgorithms |
                            SslInitFlags.LoadSettings, IntPtr.Zero);
                }
                else
                    OPENSSL_init_ssl2(
                        SslInitFlags.LoadErrorStrings |
                        SslInitFlags.LoadCryptoStrings |
                        SslInitFlags.NoAtExit |
                        SslInitFlags.LoadConfig |
                        SslInitFlags.AddAllAlgorithms |
                        SslInitFlags.LoadSettings, IntPtr.Zero);

                return 0;
            }

            /// <summary>
            /// The two imports are chosen between by Environment.Is64BitProcess, like the libcrypto
            /// pair in OpenSslErrors.
            /// </summary>
            [DllImport("libssl-3-x64", EntryPoint = "OPENSSL_init_ssl", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OPENSSL_init_ssl(SslInitFlags flags, IntPtr settings);
            [DllImport("libssl-3", EntryPoint = "OPENSSL_init_ssl", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OPENSSL_init_ssl2(SslInitFlags flags, IntPtr settings);

            /// <summary>
            /// Declared as ulong so the value is passed as a 64-bit argument, matching
            /// OPENSSL_init_ssl's uint64_t parameter.
            /// </summary>
            [Flags]
            internal enum SslInitFlags : ulong
            {
                LoadErrorStrings = 0x00000002,
                LoadCryptoStrings = 0x00000004,
                NoAtExit = 0x00000008,
                LoadConfig = 0x00000040,
                AddAllAlgorithms = 0x00080000,
                LoadSettings = 0x00200000,
            }
        }
    }
}
