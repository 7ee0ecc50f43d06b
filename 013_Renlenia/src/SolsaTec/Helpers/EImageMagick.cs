/*
 * Lists image format values, with PNG first, so it is the zero default.
 */
namespace SolsaTec.Helpers
{
    public enum EImageMagick
    {
        PNG,
        JPEG,
        GIF,
        UNKOWN
    }
}
