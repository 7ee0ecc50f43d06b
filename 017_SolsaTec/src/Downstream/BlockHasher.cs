/*
 * Splits a file into fixed-size blocks and records a SHA-256 digest and byte length for each block
 * in the inherited block list. Append2 chooses the path: SplitNative passes the whole file to a
 * native library, and SplitManually streams the file through the managed sha256 instance. A static
 * constructor decides once per process whether the native path can be used. Both paths clear the
 * block list first, then set the finished flag and call Finish. A failed native call falls back to
 * the manual path.
 */
using Pri.LongPath;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Downstream
{
    /// <summary>
    /// Block splitter implemented with dynamic library.
    /// </summary>
    internal class BlockHasher : DigestBuilder
    {
        #region Dll import

        /// <summary>
        /// Holds 32 bytes inline, which is the size of a SHA-256 digest, so the native array can be
        /// marshalled as consecutive fixed-size elements.
        /// </summary>
        private struct DigestBuffer
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] Digest;
        }

        // path      - [Input]  the file to split.
        // blockSize - [Input]  the represented block size.
        // buffer    - [Output] the output array of blocks.
        // count     - [Output] the length of the output array.
        // return    -          0 means success, non-zero means failed.
        [DllImport("isal-crypto-win.dll", EntryPoint = "CalculateBlockList",
                    CallingConvention = CallingConvention.StdCall,
                    CharSet = CharSet.Unicode, SetLastError = true)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        static extern int CalculateBlockList(
            string path, /*_In_ WCHAR* path*/
            int blockSize,  /*_In_ uint32_t blockSize */
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 3)] out DigestBuffer[] buffer,
            out int count);  /*_Out_ uint32_t* count*/

        /// <summary>
        /// Returns an ANSI vendor string, which the static constructor compares against two
        /// accepted values.
        /// </summary>
        [DllImport("isal-crypto-win.dll", EntryPoint = "GetCpuVendor",
                    CallingConvention = CallingConvention.StdCall,
                    CharSet = CharSet.Ansi)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.LPStr)]
        private static extern string GetCpuVendor();

        #endregion Dll import

        private static readonly log4net.ILog Logger;

        /// <summary>
        /// Set once by the static constructor and shared by all instances; it is true only on x64
        /// when the reported vendor matches one of the two accepted strings.
        /// </summary>
        private static readonly bool NativeAvailable;

        /// <summary>
        /// Every block except the last has exactly this length.
        /// </summary>
        private readonly int blockSize;

        /// <summary>
        /// Logger is assigned first because the closing log line uses it.
        /// </summary>
        static BlockHasher()
        {
            Logger = log4net.LogManager.GetLogger(typeof(BlockHasher));
            if (SyvoNor.Utils.WinPlatformUtils.GetPlatform() == SyvoNor.Utils.WinPlatformUtils.Platform.X64)
            {
                string vendor = null;
                try
                {
                    // If the library is missing, vendor stays null, and the IsNullOrWhiteSpace
                    // test then turns NativeAvailable false.
                    vendor = GetCpuVendor();
                }
                catch (DllNotFoundException)
                {
                    // The native library ships with the Windows installer; without it the managed
                    // hasher is used.
                }
                NativeAvailable = !string.IsNullOrWhiteSpace(vendor) &&
                    (vendor.Equals(
                        StringPool.GetString(160723), StringComparison.Ordinal) ||
                     vendor.Equals(
                         StringPool.GetString(160748), StringComparison.Ordinal));
            }
            else
            {
                NativeAvailable = false;
            }

            Logger.Info(
                StringPool.GetString(160773) +
                NativeAvailable);
        }

        public BlockHasher(string path,
                           int blockSize)
            : base(path)
        {
            // A zero size would make the manual loop ask for 0 bytes and stop at once, and would
            // make the native remainder a modulo by zero, so both are rejected here.
            if (blockSize <= 0)
            {
                throw new ArgumentException(blockSize +
                                            StringPool.GetString(
                                                160818));
            }

            this.blockSize = blockSize;
        }

        public override void Append2()
        {
            if (IsFinished)
            {
                throw new InvalidOperationException(
                    StringPool.GetString(160563));
            }

            var fileLength = new FileInfo(sourceName).Length;
            // The native path is taken only when the file holds at least one full block; shorter
            // files, including empty ones, are hashed manually.
            if (NativeAvailable &&
                fileLength >= blockSize)
            {
                SplitNative(fileLength);
            }
            else
            {
                SplitManually();
            }
        }

        /// <summary>
        /// Split the file manually
        /// </summary>
        private void SplitManually()
        {
            if (IsFinished)
            {
                throw new InvalidOperationException(
                    StringPool.GetString(160563));
            }

            blocks.Clear();

            // Initialize the buffer and sha256 block splitter.
            sha256.Initialize();
            var mBuffer = new byte[BufferSize];
            int blockRead = 0, read;
            using (var stream = File.OpenRead(sourceName))
            {
                // Each read asks for no more than the bytes left in the current block, so
                // blockRead never passes blockSize and the else branch runs exactly when a block
                // fills.
                while ((read =
                        stream.Read(mBuffer, 0,
                                    Math.Min(mBuffer.Length, blockSize - blockRead))) >
                       0)
                {
                    blockRead += read;
                    if (blockRead < blockSize)
                    {
                        //没用完这一块区域的内容
                        var processed = sha256.TransformBlock(mBuffer, 0, read, null, 0);
                    }
                    else
                    {
                        // The read that fills the block is fed as final input, the digest is
                        // recorded with the full blockSize, and the hasher is reset for the next
                        // block.
                        var finalBlock = sha256.TransformFinalBlock(mBuffer, 0, read);
                        BlockRecord
                            fullBlock = new BlockRecord(
                            sha256.Hash, blockSize);
                        blocks.Add(fullBlock);
                        sha256.Initialize();
                        blockRead = 0;
                    }
                }

                // This handles the partial last block: its bytes are already in the hasher, so it
                // is finalized with no extra input. For example, 10 bytes with blockSize 4 gives
                // blocks of 4, 4 and 2, and an empty file gives no blocks.
                if (blockRead > 0)
                {
                    var tail = sha256.TransformFinalBlock(mBuffer, 0, 0);
                    BlockRecord lastBlock =
                        new BlockRecord(sha256.Hash,
                                        blockRead);
                    blocks.Add(lastBlock);
                }

                finished = true;
                Finish();
            }
        }

        private void SplitNative(long fileLength)
        {
            if (IsFinished)
            {
                throw new InvalidOperationException(StringPool.GetString(160563));
            }

            blocks.Clear();

            // The returned count is discarded; the marshaller sizes buffer from it through
            // SizeParamIndex.
            var result = CalculateBlockList(sourceName, blockSize, out var buffer, out _);

            if (result == 0)
            {
                var digests = buffer.Select(item => item.Digest)
                    .ToArray();
                // This is the index of the last digest. For example, a 10-byte file with blockSize
                // 4 returns three digests: indexes 0 and 1 get length 4, and index 2 gets 10 % 4 =
                // 2. An 8-byte file gives remainder 0, which is replaced by 4.
                var mTotalBlockNum = digests.Length - 1;

                for (var i = 0; i < mTotalBlockNum; i++)
                {
                    blocks.Add(new BlockRecord(digests[i], blockSize));
                }

                // An empty digest array gives -1 here, and no block is added.
                if (mTotalBlockNum >= 0)
                {
                    var mRemainder = fileLength % blockSize;
                    if (mRemainder == 0)
                    {
                        mRemainder = blockSize;
                    }
                    blocks.Add(new BlockRecord(digests[mTotalBlockNum], mRemainder));
                }

                finished = true;
                Finish();
            }
            else
            {
                // Any non-zero result is logged and the file is re-split manually; SplitManually
                // clears the block list again.
                Logger.Info(StringPool.GetString(160618) + result);
                SplitManually();
            }
        }
    }
}
