/*
 * Example for ValvavelUtils.dll: ImageConversion converts an image to another format and size, and
 * NetworkInfo tells which of this machine's network interfaces is on the subnet of each address.
 * Usage: ValvavelUtilsExample.exe <image> <format: Png, Jpeg, Bmp, Gif...> <width> <height> <address>...
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using AldeVel.Models.Common;
using Valvavel.Utils.Conversion;
using Valvavel.Utils.Tools.NetWork;

namespace Valvavel.Examples
{
    public class ValvavelUtilsExample
    {
        public static void Main(string[] args)
        {
            FileInfo source = new FileInfo(args[0]);
            ImageFormat format = (ImageFormat)typeof(ImageFormat).GetProperty(args[1], BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null);
            int width = int.Parse(args[2]);
            int height = int.Parse(args[3]);
            FileInfo target = new FileInfo(Path.Combine(source.DirectoryName, Path.GetFileNameWithoutExtension(source.Name) + "-" + width + "x" + height + "." + format.ToString().ToLower()));

            FileInfo result = ImageConversion.ConvertImage(source, target, format, width, height, 90, 0, FitModes.Meet);
            if (result == null)
            {
                Console.WriteLine("Could not convert " + source.FullName);
            }
            else
            {
                using (Image image = Image.FromFile(result.FullName))
                {
                    string read = typeof(ImageFormat).GetProperties(BindingFlags.Public | BindingFlags.Static).First(p => ((ImageFormat)p.GetValue(null)).Guid == image.RawFormat.Guid).Name;
                    Console.WriteLine("Converted to " + result.FullName + ": " + read + ", " + image.Width + "x" + image.Height + ", " + result.Length + " bytes");
                }
            }

            for (int i = 4; i < args.Length; i++)
            {
                Console.WriteLine(args[i] + " is reached through " + (NetworkInfo.Instance.GetNetworkInterfase(args[i]) ?? "no interface on its subnet"));
            }
        }
    }
}
