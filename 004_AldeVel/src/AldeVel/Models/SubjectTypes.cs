/*
 * Two subject kinds; Global is zero and so the default.
 */
namespace AldeVel.Models {
    public enum SubjectTypes {
        Global = 0,
        Ppid = 1
    }
}
