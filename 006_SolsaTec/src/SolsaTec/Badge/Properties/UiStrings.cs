/*
 * Defines one ComponentResourceKey for each piece of UI text, so XAML views can reach the text in
 * a resource dictionary through a typed static field rather than a bare string. Each key pairs
 * typeof(Resource) with the field's own name. A dictionary entry resolves to a key only when both
 * parts match. Because the fields are static readonly, each key is built once before the class is
 * first used, and every reference after that shares the same instance.
 */
using System.Windows;

namespace SolsaTec.Badge.Properties
{
    /// <summary>
    /// 存放控件中需要用到的动态字符串
    /// DynamicResource 方式引用资源中的字符串
    /// 定义方式在/WpfResources/Resource.xaml 中
    /// 使用方式：
    /// <TextBlock Text = "{DynamicResource {x:Static properties:UiStrings.BadgeWelcomeView_TitlePage2}}" />;
    /// </summary>
    public static class UiStrings
    {
        /// <summary>
        /// nameof makes the resource id equal to the field name, so this key's id is
        /// "BadgeWelcomeView_Complete". Renaming a field changes its key, and the matching x:Key
        /// entry in the XAML dictionary must be renamed to match.
        /// </summary>
        public static readonly ComponentResourceKey BadgeWelcomeView_Complete = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_Complete));

        public static readonly ComponentResourceKey BadgeWelcomeView_Continue = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_Continue));

        public static readonly ComponentResourceKey BadgeWelcomeView_Description1 = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_Description1));

        public static readonly ComponentResourceKey BadgeWelcomeView_Description2 = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_Description2));

        public static readonly ComponentResourceKey BadgeWelcomeView_Description3 = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_Description3));

        public static readonly ComponentResourceKey BadgeWelcomeView_HideBadgeOption = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_HideBadgeOption));

        public static readonly ComponentResourceKey BadgeWelcomeView_MoreLink = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_MoreLink));

        public static readonly ComponentResourceKey BadgeWelcomeView_AlwaysShowBadgeOption = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_AlwaysShowBadgeOption));

        public static readonly ComponentResourceKey BadgeWelcomeView_ShowBadgeOption = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_ShowBadgeOption));

        public static readonly ComponentResourceKey BadgeWelcomeView_SubtitlePage2 = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_SubtitlePage2));

        public static readonly ComponentResourceKey BadgeWelcomeView_TitlePage1 = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_TitlePage1));

        public static readonly ComponentResourceKey BadgeWelcomeView_TitlePage2 = new ComponentResourceKey(typeof(Resource), nameof(BadgeWelcomeView_TitlePage2));
        
        /// <summary>
        /// With DynamicResource, a key that has no dictionary entry does not throw. It leaves the
        /// bound property at its default value, so a mismatched name shows up as missing text.
        /// </summary>
        public static readonly ComponentResourceKey NavigationView_DiscussTitle = new ComponentResourceKey(typeof(Resource), nameof(NavigationView_DiscussTitle));

        public static readonly ComponentResourceKey NavigationView_DiscussDetail = new ComponentResourceKey(typeof(Resource), nameof(NavigationView_DiscussDetail));

        public static readonly ComponentResourceKey NavigationView_GetLinkTitle = new ComponentResourceKey(typeof(Resource), nameof(NavigationView_GetLinkTitle));

        public static readonly ComponentResourceKey NavigationView_GetLinkDetail = new ComponentResourceKey(typeof(Resource), nameof(NavigationView_GetLinkDetail));

        public static readonly ComponentResourceKey NavigationView_ViewHistoryTitle = new ComponentResourceKey(typeof(Resource), nameof(NavigationView_ViewHistoryTitle));

        public static readonly ComponentResourceKey NavigationView_ViewHistoryDetail = new ComponentResourceKey(typeof(Resource), nameof(NavigationView_ViewHistoryDetail));



        /// <summary>
        /// The id keeps the field name letter for letter, so the dictionary entry must be spelled
        /// exactly as ErrorMesage_TooLargeForOnlineEditing.
        /// </summary>
        public static readonly ComponentResourceKey ErrorMesage_TooLargeForOnlineEditing = new ComponentResourceKey(typeof(Resource), nameof(ErrorMesage_TooLargeForOnlineEditing));

        public static readonly ComponentResourceKey ErrorMesage_FailToOnlineEdit = new ComponentResourceKey(typeof(Resource), nameof(ErrorMesage_FailToOnlineEdit));


        /// <summary>
        /// ComponentResourceKey compares by type and id, so a separate key built elsewhere from
        /// typeof(Resource) and "Button_Cancel" finds the same entry as this field.
        /// </summary>
        public static readonly ComponentResourceKey Button_Cancel = new ComponentResourceKey(typeof(Resource), nameof(Button_Cancel));

        public static readonly ComponentResourceKey Button_Confirm = new ComponentResourceKey(typeof(Resource), nameof(Button_Confirm));

        /// <summary>
        /// 为标题栏上的下拉菜单使用的显示方式选项
        /// </summary>
        public static readonly ComponentResourceKey BadgeShowMode_AlwaysShow = new ComponentResourceKey(typeof(Resource), nameof(BadgeShowMode_AlwaysShow));
        /// <summary>
        /// The order of these show-mode keys has no effect on lookup, because each one resolves on
        /// its own by its type and id.
        /// </summary>
        public static readonly ComponentResourceKey BadgeShowMode_OnlyMessage = new ComponentResourceKey(typeof(Resource), nameof(BadgeShowMode_OnlyMessage));
        public static readonly ComponentResourceKey BadgeShowMode_NeverShow = new ComponentResourceKey(typeof(Resource), nameof(BadgeShowMode_NeverShow));
    }
}
