/*
 * Media kinds with explicit numbers starting at one; zero matches no member, and Unknown is
 * thirteen rather than zero.
 */
namespace AldeVel.Models
{
    public enum MediaTypes
    {
        Image = 1,
        Video = 2,
        Url = 3,
        Rss = 4,
        PowerPoint = 5,
        Pdf = 6,
        Excel = 7,
        Flash = 8,
        Definition = 9,
        Sound = 10,
        Word = 11,
        ContentPackage = 12,
        Unknown = 13,
        VideoStream = 14,
        Msi = 15,
        Pkg = 16,
        Folder = 17,
        Channel = 18,
        HtmlWidget = 19,
        PowerPointTemplate = 20,
        Apk = 21,
        Msd = 22,
        Epk = 23,
        Bem = 24,
        Font = 25,
        WgtxTemplate = 26,
        /// <summary>
        /// ImportZip and Internal use 99 and 100, apart from the run 1 to 26, so a new kind can
        /// take 27 without clashing.
        /// </summary>
        ImportZip = 99,
        Internal = 100
    }
}
