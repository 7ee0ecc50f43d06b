// Stand-in for the hidden-string accessor Annotations.StringResources.GetString(n) called by
// SyvoNor (PropVariant.ToString): the table it reads is not in the source, so it returns the
// placeholder "S" + n and decodes nothing.
namespace SyvoNor.Annotations
{
    internal static class StringResources
    {
        public static string GetString(int n)
        {
            return "S" + n;
        }
    }
}
