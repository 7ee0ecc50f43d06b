/*
 * Adds TotalSize, the byte sum of all attachments, which the upload worker divides by to compute
 * progress.
 */
using Renlenia.Common.Helpers;
using Renlenia.Common.Models.Outlook;
using SolsaTec.Helpers;
using Newtonsoft.Json;
using SyvoNor.Utils;
using Pri.LongPath;

namespace SolsaTec.OutlookAddIn
{
    [JsonObject(MemberSerialization.OptIn)]
    class MailItemInfo : MailItemInfoBase
    {
        public MailItemInfo()
        {
        }
        [JsonIgnore]
        public long TotalSize
        {
            get
            {
                long total = 0;
                foreach (var attachment in Attachments)
                {
                    total += attachment.Size;
                }
                return total;
            }
        }
    }
}
