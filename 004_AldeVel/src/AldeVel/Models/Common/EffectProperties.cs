/*
 * Visual effect settings: five effects, each with a string-valued parameter and an on/off flag.
 */
using System;
using System.ServiceModel;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Common
{
    public class EffectProperties : Entity
    {
        // Attributes
        public string CornerRadiusSize { get; set; }
        public string BorderWidth { get; set; }
        public string BorderColor { get; set; }
        public string DropShadowSize { get; set; }
        public string DropShadowColor { get; set; }
        public string BlurSize { get; set; }
        public string OpacityValue { get; set; }
        // Enablers
        public Boolean RoundedCornerEnable { get; set; }
        public Boolean BorderEnable { get; set; }
        public Boolean DropShadowEnable { get; set; }
        public Boolean BlurEnable { get; set; }
        public Boolean OpacityEnable { get; set; }

        /// <summary>
        /// Gives every effect a preset value but leaves all five switched off. Sizes are strings
        /// such as "10" or "50", colours are six hex digits like "000000" with no leading #, and
        /// opacity is "1".
        /// </summary>
        public EffectProperties()
        {
            this.CornerRadiusSize = "50";
            this.BorderWidth = "10";
            this.BorderColor = "000000";
            this.DropShadowSize = "10";
            this.DropShadowColor = "000000";
            this.BlurSize = "10";
            this.OpacityValue = "1";
            this.RoundedCornerEnable = false;
            this.BorderEnable = false;
            this.DropShadowEnable = false;
            this.BlurEnable = false;
            this.OpacityEnable = false;
        }
        /// <summary>
        /// Copies each argument as given, with no parsing or checks, so null strings stay null; Id
        /// is left at 0.
        /// </summary>
        public EffectProperties(string cornerRadiusSize, string borderWidth, string borderColor, string dropShadowSize, string dropShadowColor, string blurSize, string opacityValue, Boolean roundedCornerEnable, Boolean borderEnable, Boolean dropShadowEnable, Boolean blurEnable, Boolean opacityEnable)
        {
            CornerRadiusSize = cornerRadiusSize;
            BorderWidth = borderWidth;
            BorderColor = borderColor;
            DropShadowSize = dropShadowSize;
            DropShadowColor = dropShadowColor;
            BlurSize = blurSize;
            OpacityValue = opacityValue;
            RoundedCornerEnable = roundedCornerEnable;
            BorderEnable = borderEnable;
            DropShadowEnable = dropShadowEnable;
            BlurEnable = blurEnable;
            OpacityEnable = opacityEnable;
        }
    }
}
