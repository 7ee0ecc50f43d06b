using SolsaTec.FileSeperator.Fingerprint;

namespace SolsaTec.FileSeperator
{
    /// <summary>
    /// Rabin Fingerprint发现器
    /// </summary>
    class RabinFingerprintDetector : ISeparatorDetector
    {
        /// <summary>
        /// Detects content-defined cut points by testing a rolling fingerprint against a bit mask.
        /// </summary>
        readonly IFingerprint fingerprint;
        /// <summary>
        /// 滑动窗口大小
        /// 只有当buffer中的字节数超过滑动窗口才开始调用GetFingerprint
        /// </summary>
        readonly int windowSize;
        /// <summary>
        /// 记录输入的字节数
        /// </summary>
        int bytesInput;

        ulong bitMask;

        /// <summary>
        /// 构造Rabin Fingerprint发现器
        /// </summary>
        /// <param name="fingerprint">指纹计算器</param>
        /// <param name="bitMask">指纹与此掩码相与为0时表示发现分割点</param>
        /// <param name="windowSize">滑动窗口大小</param>
        public RabinFingerprintDetector(IFingerprint fingerprint, ulong bitMask, int windowSize)
        {
            this.fingerprint = fingerprint;
            this.bitMask = bitMask;
            this.windowSize = windowSize;
        }


        /// <summary>
        /// 输入下一个字节
        /// </summary>
        /// <param name="nextByte"></param>
        /// <returns>Ture 表示发现分割点；否则false</returns>
        public bool AddNextByte(byte nextByte)
        {
            bool detected = false;
            fingerprint.PushByte(nextByte);
            bytesInput++;
            // No cut is reported until windowSize bytes have been pushed since the last reset, so
            // the fingerprint covers a full window. This also sets a minimum distance between
            // cuts.
            if (bytesInput >= windowSize)
            {
                ulong fp = this.fingerprint.GetFingerprint();
                // A mask with k low bits set gives a cut on average about every 2^k bytes. For
                // example, 0x1FFF gives roughly every 8192 bytes.
                detected = ((fp & bitMask) == 0);
            }
            return detected;
        }

        /// <summary>
        /// 重置
        /// </summary>
        /// <param name="bitMask"></param>
        public void Reset(ulong bitMask)
        {
            // Both the fingerprint and the byte count are cleared, so the next block needs a full
            // window before it can be cut again.
            fingerprint.Reset();
            bytesInput = 0;
            this.bitMask = bitMask;
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            Reset(this.bitMask);
        }
    }
}
