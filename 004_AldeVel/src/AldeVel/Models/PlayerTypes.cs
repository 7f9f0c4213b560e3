/*
 * Player platform kinds with explicit numbers; Unknown is zero, the default, and LG is twelve, the
 * highest.
 */
namespace AldeVel.Models {
    public enum PlayerTypes {
        Unknown = 0,
        WinPlayer = 1,
        Smil = 2,
        Samsung = 3,
        NetX = 4,
        Rss = 5,
        Android = 6,
        Sony = 7,
        Philips = 8,
        GenericHtml5 = 9,
        Valvavel3DPlayer = 10,
        WebPlayer = 11,
        LG = 12,
    }
}
