/*
 * Holds layout values for a rendered item: position, size, background, opacity, stacking order,
 * rotation, fit mode, ratio and CSS class. Position and size are strings, so they can carry units,
 * as the default "100%" shows. The constructors chain from fewest arguments to most, and a copy
 * constructor duplicates another instance value by value.
 */
using AldeVel.Models.Base;
using System;

namespace AldeVel.Models.Common
{
    public class RenderProperties : Entity
    {
        /// <summary>
        /// Sets position "0","0", size "100%","100%", background "FFFFFF", Opacity 100, and ZIndex
        /// and Rotation 0, with an empty CssClass. Fit keeps the enum's default value and Ratio
        /// keeps 0, since neither is assigned here.
        /// </summary>
        public RenderProperties()
        {
            PositionX = "0";
            PositionY = "0";
            Width = "100%";
            Height = "100%";
            Background = "FFFFFF";
            Opacity = 100;
            ZIndex = 0;
            Rotation = 0;
            CssClass = "";
        }

        /// <summary>
        /// Forwards with rotation 0, and that overload then adds Meet fit and an empty class. For
        /// example, ("0","0","50%","50%","000000",100,1,1.5f) ends with Rotation 0, Fit Meet and
        /// CssClass "".
        /// </summary>
        public RenderProperties(string positionX, string positionY, string width, string height, string background, int opacity, int zindex, float ratio)
            :
            this(positionX, positionY, width, height, background, opacity, zindex, ratio, 0)
        {
        }

        public RenderProperties(string positionX, string positionY, string width, string height, string background, int opacity, int zindex, float ratio, int rotation)
            :
            this(positionX, positionY, width, height, background, opacity, zindex, ratio, rotation, FitModes.Meet, "")
        {
        }

        public RenderProperties(string positionX, string positionY, string width, string height, string background, int opacity, int zindex, float ratio, int rotation, FitModes fit, string cssClass)
        {
            PositionX = positionX;
            PositionY = positionY;
            Width = width;
            Height = height;
            Background = background;
            Opacity = opacity;
            ZIndex = zindex;
            Rotation = rotation;
            Fit = fit;
            Ratio = ratio;
            CssClass = cssClass;
        }

        /// <summary>
        /// Copies every layout value but not Id, so the copy keeps Id 0. A null argument throws
        /// NullReferenceException on the first read.
        /// </summary>
        public RenderProperties(RenderProperties renderProperties)
        {
            PositionX = renderProperties.PositionX;
            PositionY = renderProperties.PositionY;
            Width = renderProperties.Width;
            Height = renderProperties.Height;
            Background = renderProperties.Background;
            Opacity = renderProperties.Opacity;
            ZIndex = renderProperties.ZIndex;
            Rotation = renderProperties.Rotation;
            Fit = renderProperties.Fit;
            Ratio = renderProperties.Ratio;
            CssClass = renderProperties.CssClass;
        }

        public string PositionX { get; set; }
        public string PositionY { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }

        public string Background { get; set; }
        public int Opacity { get; set; }
        public int ZIndex { get; set; }
        public int Rotation { get; set; }

        public FitModes Fit { get; set; }

        public float Ratio { get; set; }

        public string CssClass { get; set; }

        /// <summary>
        /// Builds one line per value after a heading line; Ratio is not included in the text.
        /// </summary>
        public override string ToString()
        {
            var result = "RenderProperties " + Environment.NewLine;
            result += "- PositionX: " + PositionX + Environment.NewLine;
            result += "- PositionY: " + PositionY + Environment.NewLine;
            result += "- Width: " + Width + Environment.NewLine;
            result += "- Height: " + Height + Environment.NewLine;
            result += "- Background: " + Background + Environment.NewLine;
            result += "- Opacity: " + Opacity + Environment.NewLine;
            result += "- ZIndex: " + ZIndex + Environment.NewLine;
            result += "- Rotation: " + Rotation + Environment.NewLine;
            result += "- Fit: " + Fit + Environment.NewLine;
            result += "- CssClass: " + CssClass + Environment.NewLine;
            return result;
        }
    }
}
