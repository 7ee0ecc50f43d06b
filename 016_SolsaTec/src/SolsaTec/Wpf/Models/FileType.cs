/*
 * Names file kinds, plus Folder; Unknown comes first, so it is value zero and the default.
 */
namespace SolsaTec.Wpf.Models {
    public enum FileType {
        Unknown,
        Folder,
        Ai,
        Apk,
        Audio,
        Code,
        Dwg,
        Eps,
        Excel,
        Gif,
        Image,
        Iso,
        Md,
        Pdf,
        Ppt,
        Program,
        Ps,
        Svg,
        Tiff,
        Txt,
        Video,
        Word,
        Zip,
    }
}
