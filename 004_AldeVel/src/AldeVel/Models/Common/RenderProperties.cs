/*
 * Position, size and appearance of an element to render. Position and size are strings, which lets
 * them hold values such as "100%"; the other values are numbers or a FitModes choice. The shorter
 * constructors fill in the missing arguments and chain down to the full one. A copy constructor
 * duplicates another instance, and ToString prints a readable list.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;

namespace AldeVel.Models.Common
{
    public class RenderProperties : Entity
    {
        // RenderProperties
        public string PositionX { get; set; }
        public string PositionY { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Background { get; set; }
        /// <summary>
        /// Opacity is an integer, 100 by default, unlike the string OpacityValue in
        /// EffectProperties.
        /// </summary>
        public int Opacity { get; set; }
        public int ZIndex { get; set; }
        public int Rotation { get; set; }
        public FitModes Fit { get; set; }
        public float Ratio { get; set; }
        public string CssClass { get; set; }
        public float Scale { get; set; }

        /// <summary>
        /// Fills a full-frame default: origin "0","0", "100%" by "100%", white "FFFFFF" background,
        /// opacity 100, z-index 0, no rotation, empty CssClass and scale 1. Fit and Ratio are not
        /// set here, so they keep the enum's zero value and 0.
        /// </summary>
        public RenderProperties()
        {
            this.PositionX = "0";
            this.PositionY = "0";
            this.Width = "100%";
            this.Height = "100%";
            this.Background = "FFFFFF";
            this.Opacity = 100;
            this.ZIndex = 0;
            this.Rotation = 0;
            this.CssClass = "";
            this.Scale = 1.0f;
        }

        /// <summary>
        /// Chains with rotation 0 to the nine-argument form, which adds Fit Meet, an empty CssClass
        /// and scale 1. For example, passing ratio 1.5f ends with Ratio 1.5, Rotation 0, Fit Meet
        /// and Scale 1.
        /// </summary>
        public RenderProperties(string positionX, string positionY, string width, string height, string background, int opacity, int zindex, float ratio)
            : this(positionX, positionY, width, height, background, opacity, zindex, ratio, 0) { }
        public RenderProperties(string positionX, string positionY, string width, string height, string background, int opacity, int zindex, float ratio, int rotation)
            : this(positionX, positionY, width, height, background, opacity, zindex, ratio, rotation, FitModes.Meet, "", 1.0f) { }
        public RenderProperties(string positionX, string positionY, string width, string height, string background, int opacity, int zindex, float ratio, int rotation, FitModes fit, string cssClass, float scale)
        {
            this.PositionX = positionX;
            this.PositionY = positionY;
            this.Width = width;
            this.Height = height;
            this.Background = background;
            this.Opacity = opacity;
            this.ZIndex = zindex;
            this.Rotation = rotation;
            this.Fit = fit;
            this.Ratio = ratio;
            this.CssClass = cssClass;
            this.Scale = scale;
        }

        /// <summary>
        /// Copies all twelve render values but not Id, so the copy keeps Id 0. A null argument
        /// throws NullReferenceException.
        /// </summary>
        public RenderProperties(RenderProperties renderProperties)
        {
            this.PositionX = renderProperties.PositionX;
            this.PositionY = renderProperties.PositionY;
            this.Width = renderProperties.Width;
            this.Height = renderProperties.Height;
            this.Background = renderProperties.Background;
            this.Opacity = renderProperties.Opacity;
            this.ZIndex = renderProperties.ZIndex;
            this.Rotation = renderProperties.Rotation;
            this.Fit = renderProperties.Fit;
            this.Ratio = renderProperties.Ratio;
            this.CssClass = renderProperties.CssClass;
            this.Scale = renderProperties.Scale;
        }
        /// <summary>
        /// Writes a header, then one "- Name: value" line per property, each ending in
        /// Environment.NewLine; Ratio and Id are not printed. With the defaults, the width line
        /// reads "- Width: 100%".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("RenderProperties " + Environment.NewLine);
            sb.Append("- PositionX: " + PositionX + Environment.NewLine);
            sb.Append("- PositionY: " + PositionY + Environment.NewLine);
            sb.Append("- Width: " + Width + Environment.NewLine);
            sb.Append("- Height: " + Height + Environment.NewLine);
            sb.Append("- Background: " + Background + Environment.NewLine);
            sb.Append("- Opacity: " + Opacity + Environment.NewLine);
            sb.Append("- ZIndex: " + ZIndex + Environment.NewLine);
            sb.Append("- Rotation: " + Rotation + Environment.NewLine);
            sb.Append("- Fit: " + Fit.ToString() + Environment.NewLine);
            sb.Append("- CssClass: " + CssClass + Environment.NewLine);
            sb.Append("- Scale: " + Scale + Environment.NewLine);

            return sb.ToString();
        }
    }
}
