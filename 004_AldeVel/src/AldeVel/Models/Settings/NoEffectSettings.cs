/*
 * Booking-effect settings whose constructor sets the stored effect to None.
 */
namespace AldeVel.Models.Settings
{
    public class NoEffectSettings : BookingEffectSettings
    {

        public NoEffectSettings()
        {
            BookingEffect = AldeVel.Models.Settings.BookingEffects.None;
        }

    }
}
