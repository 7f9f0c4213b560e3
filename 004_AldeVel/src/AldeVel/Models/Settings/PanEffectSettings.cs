/*
 * Fade settings whose constructor switches the stored effect to Pan.
 */
namespace AldeVel.Models.Settings
{
    public class PanEffectSettings : FadeEffectSettings
    {

        public PanEffectSettings()
        {
            BookingEffect = AldeVel.Models.Settings.BookingEffects.Pan;
        }


    }
}
