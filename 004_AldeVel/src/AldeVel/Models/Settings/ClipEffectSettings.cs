/*
 * Booking-effect settings whose constructor sets the stored effect to Clip.
 */
namespace AldeVel.Models.Settings
{
    public class ClipEffectSettings : BookingEffectSettings
    {

        public ClipEffectSettings()
        {
            BookingEffect = AldeVel.Models.Settings.BookingEffects.Clip;
        }



    }
}
