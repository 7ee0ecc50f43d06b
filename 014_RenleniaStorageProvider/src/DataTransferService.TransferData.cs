using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using SyvoNor.Utils;

namespace Renlenia.StorageProvider
{
    using static CfApi;

    public partial class DataTransferService
    {
        /// <summary>
        /// Hands data of a hydration request to the platform (CfExecute TRANSFER_DATA) at the given
        /// offset; a non-zero completion status fails the request instead (data may then be empty).
        /// A cancelled operation throws OperationCanceledException, other failures Win32Exception or
        /// ExternalException, as in RetrieveData.
        /// </summary>
        public static unsafe void TransferData(long connectionKey,
                                               long transferKey,
                                               Span<byte> data,
                                               long offset,
                                               long length,
                                               int completionStatus,
                                               CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            fixed (byte* buffer = data)
            {
                var opInfo = new CF_OPERATION_INFO()
                {
                    ConnectionKey = connectionKey,
                    TransferKey = transferKey,
                    Type = CF_OPERATION_TYPE.TransferData
                };
                opInfo.StructSize = (uint)Marshal.SizeOf(opInfo);

                var opParams = new CF_OPERATION_PARAMETERS()
                {
                    Union = new OPERATION_PARAMETERS_UNION()
                    {
                        TransferData = new TransferData()
                        {
                            Buffer = (IntPtr)buffer,
                            Flags = CF_OPERATION_TRANSFER_DATA_FLAGS.None,
                            Offset = offset,
                            Length = length,
                            CompletionStatus = completionStatus
                        }
                    }
                };
                opParams.ParamSize = (uint)Marshal.SizeOf(opParams);

                var hr = CfExecute(ref opInfo, ref opParams);
                if (hr == S_OK)
                {
                    return;
                }

                Log.Warn(HResultUtils.GetErrorMessageFromHResult(hr));
                if (HResultUtils.TryConvertToWin32ErrorCode(hr, out var error))
                {
                    if (error == CanceledErrorCode)
                    {
                        throw new OperationCanceledException();
                    }

                    throw new Win32Exception(error);
                }

                throw new ExternalException($"操作失败，HResult={hr:x8}", hr);
            }
        }
    }
}
