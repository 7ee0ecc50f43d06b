/*
 * Holds one notification's settings as plain mutable fields behind get/set properties: text, icon,
 * flags, a tag and two text-and-callback pairs. No setter validates its value or depends on
 * another, so they can run in any order.
 */
using System;
namespace SolsaTec.Notification
{
    public class NotificationData
    {
        private string m_Title;
        private string m_Message;
        private NotificationIcon m_Icon;
        private bool m_LongDuration;
        private string m_PrimaryActionText;
        private Action m_PrimaryAction;
        private string m_SecondaryActionText;
        private Action m_SecondaryAction;
        /// <summary>
        /// Starts true, so a new instance is silent unless Silent is set to false.
        /// </summary>
        private bool m_Silent = true;
        /// <summary>
        /// The default tag is read from the string pool as each instance is constructed; setting
        /// Tag replaces it.
        /// </summary>
        private string m_Tag = Downstream.StringPool.GetString(48501);

        public string Title
        {
            get => m_Title;
            set => m_Title = value;
        }

        public string Message
        {
            get => m_Message;
            set => m_Message = value;
        }

        public bool Silent
        {
            get => m_Silent;
            set => m_Silent = value;
        }

        public NotificationIcon Icon
        {
            get => m_Icon;
            set => m_Icon = value;
        }

        public bool LongDuration
        {
            get => m_LongDuration;
            set => m_LongDuration = value;
        }

        public string Tag
        {
            get => m_Tag;
            set => m_Tag = value;
        }

        public string PrimaryActionText
        {
            get => m_PrimaryActionText;
            set => m_PrimaryActionText = value;
        }

        /// <summary>
        /// Stored as given, null included; nothing ties it to PrimaryActionText, so either can be
        /// set without the other.
        /// </summary>
        public Action PrimaryAction
        {
            get => m_PrimaryAction;
            set => m_PrimaryAction = value;
        }

        public string SecondaryActionText
        {
            get => m_SecondaryActionText;
            set => m_SecondaryActionText = value;
        }

        public Action SecondaryAction
        {
            get => m_SecondaryAction;
            set => m_SecondaryAction = value;
        }
    }
}
