/*
 * Pan settings whose constructor switches the stored effect to PanZoomOut, overriding Pan.
 */
namespace AldeVel.Models.Settings
{
    public class PanZoomOutEffectSettings : PanEffectSettings
    {

        public PanZoomOutEffectSettings()
        {
            BookingEffect = AldeVel.Models.Settings.BookingEffects.PanZoomOut;
        }


    }
}
