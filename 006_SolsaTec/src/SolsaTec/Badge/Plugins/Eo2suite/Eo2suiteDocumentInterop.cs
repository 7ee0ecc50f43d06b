/*
 * Wraps a document file for the Eo2suite plugin. A validity check looks only at whether the file
 * exists on disk. Save, close and open are forwarded by file path to one shared command pipe
 * client instance. Because these are async void, each returns to its caller before the pipe call
 * finishes, and any failure is only logged.
 */
using System;
using SolsaTec.Badge.Common.DocumentInterop;
using SolsaTec.Badge.NamedPipe;

namespace SolsaTec.Badge.Plugins.Eo2suite
{
    /// <summary>
    /// Eo2suite文档接口实现（通过命名管道与Eo2suite通信）
    /// </summary>
    public class Eo2suiteDocumentInterop : DocumentInteropBase<object, object>
    {
        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(typeof(Eo2suiteDocumentInterop));

        /// <summary>
        /// Gives the base two new plain objects for its generic-typed values, along with the path
        /// and window handle.
        /// </summary>
        public Eo2suiteDocumentInterop(string filePath, IntPtr windowHandle)
            : base(new object(), new object(), filePath, windowHandle)
        {
        }

        public override bool IsValid()
        {
            // Any exception raised during the check becomes false instead of propagating.
            try
            {
                // 对于Eo2suite，简单检查文件是否存在
                return !string.IsNullOrEmpty(FilePath) && System.IO.File.Exists(FilePath);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Frees nothing of its own; the override only writes a debug log line.
        /// </summary>
        public override void Release()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"Eo2suiteDocumentInterop：释放资源");
            }
        }

        /// <summary>
        /// As async void, this cannot be awaited and returns at the first pending await, so a
        /// caller cannot tell when or whether the save completed.
        /// </summary>
        public override async void Save()
        {
            try
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Eo2suiteDocumentInterop：保存文档 {FilePath}");
                }

                await Eo2suiteCommandPipeClient.Instance.SaveFile(FilePath);
            }
            catch (Exception ex)
            {
                logger.Error($"《{FilePath}》保存失败", ex);
            }
        }

        /// <summary>
        /// Same fire-and-forget pattern as Save: a failed close is logged here and never reaches
        /// the caller.
        /// </summary>
        public override async void Close()
        {
            try
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Eo2suiteDocumentInterop：关闭文档 {FilePath}");
                }

                await Eo2suiteCommandPipeClient.Instance.CloseFile(FilePath);
            }
            catch (Exception ex)
            {
                logger.Error($"关闭《{FilePath}》时出现异常", ex);
            }
        }

        public override async void OpenByApplication()
        {
            try
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Eo2suiteDocumentInterop：通过Eo2suite打开文档 {FilePath}");
                }

                // The open request goes by path through the same pipe client instance that Save
                // and Close use.
                await Eo2suiteCommandPipeClient.Instance.OpenFile(FilePath);
            }
            catch (Exception ex)
            {
                logger.Error($"打开《{FilePath}》失败", ex);
            }
        }
    }
}
