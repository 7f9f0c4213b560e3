/*
 * Describes how a piece of content should be rendered for a display (size, rotation, scaling, fit
 * mode, size limit and processing flags) and turns that description into a compact key string.
 * ToString builds the key from the geometry and appends optional suffixes. With user data, it
 * folds the UrlReplace values for {UserData1} to {UserData3} into an MD5 hex digest so the key
 * stays short.
 */
using AldeVel.Models.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Valvavel.Contracts.Server.Definitions
{
    public class ContentProperties
    {
        public int Width { get; set; }
        public int Height { get; set;}
        public int Rotation { get; set;}
        public int MaxSize { get; set; }

        public FitModes FitMode { get; set; }

        public TimeSpan RefreshInterval { get; set; }

        public bool ConvertToImage { get; set; }

        public bool UnpackOnServer { get; set; }

        public bool AllowRepeat { get; set; }

        public bool IsThubmnail { get; set; }

        public float Scale { get; set; }

        private int _maxNumRepeats = 9999;
        public int MaxNumRepeats
        {
            get
            {
                return _maxNumRepeats;
            }
            set
            {
                _maxNumRepeats = value;
            }
        }

        public String ImageExtension = ".png";

        public bool UnsubscribeAfterDownload { get; set; }

        public Dictionary<string, string> UrlReplace { get; set; }

        public ContentProperties() {
            AllowRepeat = true;
        }

        /// <summary>
        /// Passes int.MaxValue as maxSize, which ToString treats as no limit, along with a one
        /// minute refresh interval.
        /// </summary>
        public ContentProperties(int width, int height, int rotation, Dictionary<string, string> UrlReplace, FitModes fitMode, float scale) : this(width, height, rotation, int.MaxValue, new TimeSpan(0, 1, 0), fitMode, scale)
        {
            this.UrlReplace = UrlReplace;
        }

        public ContentProperties(int width, int height, int rotation, int maxSize, TimeSpan refreshInterval, FitModes fitMode, float scale)
        {
            this.Width = width;
            this.Height = height;
            this.Rotation = rotation;
            this.MaxSize = maxSize;
            this.RefreshInterval = refreshInterval;
            this.FitMode = fitMode;
            this.Scale = scale;
            this.AllowRepeat = true;
            

        }

        public override String ToString()
        {
            return ToString(false);
        }

        private static byte[] GetHash(string inputString)
        {
            return MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(inputString));


        }

        public static string GetHashString(string inputString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
            {
                // X2 writes each byte as two uppercase hex digits, so the 16 byte MD5 result
                // always becomes 32 characters.
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public String ToString(bool includeUserData)
        {
            String hashString = "";
            
            // A null UrlReplace or a missing {UserDataN} key counts as an empty value.
            try
            {
                if (includeUserData)
                {
                    // Joins the values as _value1_value2_value3, skipping empty ones and the
                    // literal unknown, then hashes the whole string; when none qualify, a 32
                    // character digest is still appended.
                    for (int i = 0; i < 3; i++)
                    {
                        String part;
                        if (this.UrlReplace != null && this.UrlReplace.TryGetValue("{UserData" + (i + 1) + "}", out part)
                            && part != "unknown" && !String.IsNullOrEmpty(part)) //if user data is set, but empty, no need to include
                            hashString += "_" + part;
                    }
                    hashString = GetHashString(hashString);
                }
                if (this.IsThubmnail)
                {
                    hashString += "_thumb";
                }
                if (this.UnpackOnServer)
                {
                    hashString += "_unpack";
                }
                if (this.ConvertToImage)
                    hashString += "_toimg";
            }
            catch { }
            String result = Width.ToString() + "x" + Height.ToString();

            // A positive Scale replaces the raw size with the rounded scaled size; Math.Round
            // rounds halves to even, so Width 1001 at Scale 0.5 gives 500, and 1920x1080 at 0.5
            // gives 960x540.
            if (Scale > 0.0)
            {
                result = ((int)Math.Round(Width * Scale)).ToString() + "x" + ((int)Math.Round(Height * Scale)).ToString();
            }
            
            if (Rotation > 0)
                result += "r" + Rotation;
            // int.MaxValue and non-positive values mean no limit and add no s part.
            if (MaxSize > 0 && MaxSize < int.MaxValue)
                result += "s" + MaxSize;
            // Fill, the default stretch mode, adds nothing; any other mode appends m plus its enum name.
            if (FitMode != FitModes.Fill)
                result += "m" + FitMode.ToString();

            // Example: 1920x1080, Scale 0, Rotation 0, MaxSize 500000, FitMode Fill, IsThubmnail
            // true and no user data give 1920x1080s500000_thumb.
            return result += hashString;
        }
   
    }
}
