/*
 * Holds whether each of the two badge buttons is enabled. Both start enabled, and a setter
 * notifies bindings only when the value actually changes.
 */
using Prism.Mvvm;

namespace SolsaTec.Badge.UICore.UIMessage
{
    public class MutableBadgeMessage : BindableBase
    {
        private bool _isEnabledButton1 = true;
        private bool _isEnabledButton2 = true;

        public bool IsEnabledButton1
        {
            get => _isEnabledButton1;
            set => SetProperty(ref _isEnabledButton1, value);
        }

        public bool IsEnabledButton2
        {
            get => _isEnabledButton2;
            set => SetProperty(ref _isEnabledButton2, value);
        }
    }
}
