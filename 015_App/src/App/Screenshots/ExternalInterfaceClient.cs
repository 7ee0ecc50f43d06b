namespace App.Screenshots {
    using System;
    
    
    /// <summary>
    ///     Named pipe client.
    ///     Sends requests to the running desktop client instance via a named pipe.
    /// </summary>
    internal sealed class ExternalInterfaceClient : global::SyvoNor.NamedPipe.AbstractNamedPipeClient {
        
        private static readonly global::log4net.ILog Log = global::log4net.LogManager.GetLogger(typeof(ExternalInterfaceClient));
        
        /// <summary>
        /// Must match the pipe the desktop client listens on, or every request fails.
        /// </summary>
        private const string PipeName = "\\\\.\\pipe\\NSExternalInterfacePipe";
        
        /// <summary>
        /// Command bytes for the pipe protocol.
        /// </summary>
        private const byte StartCaptureCommand = 39;
        
        private const byte EndCaptureCommand = 40;
        
        private const byte CheckAvailableCommand = 41;
        
        private const byte CancelCaptureCommand = 42;
        
        private const byte QueryStateCommand = 43;
        
        /// <summary>
        /// A single shared client, built on first access to Instance.
        /// </summary>
        private static readonly global::System.Lazy<ExternalInterfaceClient> LazyInstance = new global::System.Lazy<ExternalInterfaceClient>(() => new ExternalInterfaceClient());
        
        private ExternalInterfaceClient() : 
                base(EmbeddedStringReader.ReadString(2163)) {
        }
        
        public static ExternalInterfaceClient Instance {
            get {
                return LazyInstance.Value;
            }
        }
        
        /// <summary>
        /// Fire-and-forget. Failures are logged, never thrown, so callers get no signal that the
        /// client missed the request.
        /// </summary>
        public void StartCapture() {
            try  {
                this.SendRequestNoResponse(StartCaptureCommand, null);
            }
            catch (global::System.Exception e) {
                Log.Warn(EmbeddedStringReader.ReadString(1748), e);
            }
        }
        
        public void EndCapture() {
            try  {
                this.SendRequestNoResponse(EndCaptureCommand, null);
            }
            catch (global::System.Exception e) {
                Log.Warn(EmbeddedStringReader.ReadString(1815), e);
            }
        }
        
        /// <summary>
        ///     Checks whether the desktop client instance answers on the pipe.
        ///     Usually used as a connectivity check.
        /// </summary>
        /// <returns>true if connected</returns>
        public bool CheckAvailable() {
            try  {
                // Both checks send an empty frame and wait for a response. Only a reply code of
                // 225 counts as success.
                global::SyvoNor.NamedPipe.NamedPipeFrame frame = global::SyvoNor.NamedPipe.NamedPipeFrame.NewEmptyFrame(global::SyvoNor.NamedPipe.NamedPipeFrame.REQUEST, CheckAvailableCommand);
                return this.SendRequest(frame, true).Code == global::SyvoNor.NamedPipe.NamedPipeFrame.RESPONSE_SUCCESS;
            }
            catch (global::System.Exception e) {
                Log.Warn(EmbeddedStringReader.ReadString(1884), e);
            }
            return false;
        }
        
        public void CancelCapture() {
            try  {
                this.SendRequestNoResponse(CancelCaptureCommand, null);
            }
            catch (global::System.Exception e) {
                Log.Warn(EmbeddedStringReader.ReadString(1977), e);
            }
        }
        
        /// <summary>
        /// True only when the client answers with code 225. Any other code or an error gives false.
        /// </summary>
        public bool QueryState() {
            try  {
                global::SyvoNor.NamedPipe.NamedPipeFrame frame = global::SyvoNor.NamedPipe.NamedPipeFrame.NewEmptyFrame(global::SyvoNor.NamedPipe.NamedPipeFrame.REQUEST, QueryStateCommand);
                return this.SendRequest(frame, true).Code == global::SyvoNor.NamedPipe.NamedPipeFrame.RESPONSE_SUCCESS;
            }
            catch (global::System.Exception e) {
                Log.Warn(EmbeddedStringReader.ReadString(2058), e);
            }
            return false;
        }
    }
}
