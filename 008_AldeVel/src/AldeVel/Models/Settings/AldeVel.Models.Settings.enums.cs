/*
 * Small enums for settings such as DurationType, AnimationModes, MergeType and BookingEffects.
 * Each unset field reads as its 0 member, which for MergeType is Shuffle rather than Standard.
 */
namespace AldeVel.Models.Settings
{
    public enum DurationType
    {
        Standard = 0,
        Auto = 1,
    }

    public enum AnimationModes
    {
        Scrolling = 0,
        Sequence = 1,
    }

    public enum MergeType
    {
        Shuffle = 0,
        Standard = 1
    }


    public enum BookingEffects
    {
        None = 0,
        Clip = 1,
        Fade = 2,
        Pan = 3,
        PanZoomIn = 4,
        PanZoomOut = 5
    }


}
