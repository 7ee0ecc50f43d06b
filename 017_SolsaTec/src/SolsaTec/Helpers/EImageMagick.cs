/*
 * Image format kinds PNG, JPEG and GIF, plus UNKOWN.
 */
namespace SolsaTec.Helpers
{
    public enum EImageMagick
    {
        PNG,
        JPEG,
        GIF,
        UNKOWN
    };
}
