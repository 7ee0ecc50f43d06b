using SolsaTec.Badge.Common;
using SolsaTec.Badge.UICore.UIMessage;
using Xunit;

namespace Wpf.Tests
{
    /// <summary>
    /// 006: which badge message applies is decided by matching its trigger conditions against the
    /// document's features (job B6).
    /// </summary>
    public class BadgeMessageRuleTests
    {
        [Fact]
        public void ConditionsMatchOnlyTheFeaturesTheyName()
        {
            var features = new Features { LockedStatus = LockedStatus.LockedByPc, IsEditor = false, DocumentCategory = DocumentCategory.Office };

            Assert.True(new TriggerConditions().Match(features));
            Assert.True(new TriggerConditions { LockedStatus = LockedStatus.LockedByPc, IsEditor = false }.Match(features));
            Assert.False(new TriggerConditions { LockedStatus = LockedStatus.LockedByPc, IsEditor = true }.Match(features));
            Assert.False(new TriggerConditions { DocumentCategory = DocumentCategory.Design }.Match(features));
        }
    }
}
