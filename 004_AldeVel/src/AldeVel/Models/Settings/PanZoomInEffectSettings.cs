/*
 * Pan settings whose constructor switches the stored effect to PanZoomIn.
 */
namespace AldeVel.Models.Settings
{
    public class PanZoomInEffectSettings : PanEffectSettings
    {

        public PanZoomInEffectSettings()
        {
            BookingEffect = AldeVel.Models.Settings.BookingEffects.PanZoomIn;
        }


    }
}
