/*
 * Converts an image file to a chosen format and size, optionally rotating and cropping it, and
 * writes the result to a target file. ConvertImage opens the source and applies its EXIF
 * orientation and then the requested rotation. It works out the target size from the fit mode. It
 * then re-saves the image as loaded, re-encodes it at its own size, or redraws it onto a new
 * bitmap. JPEG output goes through a cached JPEG encoder so that the quality value applies.
 * Failures inside the conversion are logged and give a null result.
 */
using log4net;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using AldeVel.Models.Common;

namespace Valvavel.Utils.Conversion
{
    public class ImageConversion
    {
        #region log4net
        /// <summary>
        /// One static logger, named after this class, is shared by all calls.
        /// </summary>
        private static ILog log = LogManager.GetLogger
        (System.Reflection.MethodBase.
        GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Converts an image to the preferred Image type for ValvaVel
        /// </summary>
        /// <param name="orgFile">Source FileInfo</param>
        /// <param name="outFile">Destination FileInfo</param>
        /// <param name="newFormat">Image Format of Destination Image</param>
        /// <param name="maxWidth">Maximum width of the Destination Image</param>
        /// <param name="maxHeight">Maximum height of the Destination Image</param>
        /// <param name="quality">Image Quality of the Destination Image</param>
        /// <param name="rotation">Enhance rotation of the Destination Image</param>
        /// <returns>FileInfo of converted image. If conversion failed the return value is null</returns>
        /// <exception cref = "ArgumentNullException" > orgFile is null.</ exception >
        /// <exception cref = "ArgumentException" > orgFile does not exist.</ exception >
        /// <exception cref = "ArgumentNullException" > outFile is null.</ exception >
        public static FileInfo ConvertImage(
            FileInfo orgFile, FileInfo outFile,
            ImageFormat newFormat, int maxWidth,
            int maxHeight, int quality,
            int rotation, FitModes fit_option)
        {
            // orgFile.Name is read before the try block, so a null orgFile throws here; it is not
            // turned into a null result.
            log.Debug("Convert file " + orgFile.Name +
                " width=" + maxWidth +
                " height=" + maxHeight +
                " rotation=" + rotation);

            // fn appears only in the failure log message.
            string fn = System.IO.Path.GetFileNameWithoutExtension(orgFile.Name);
            try
            {
                // The stream stays open for as long as the image is in use, because a GDI+ Image
                // loaded from a stream still reads from that stream.
                using (System.IO.FileStream fs =
                    new FileStream(orgFile.FullName,
                    FileMode.Open, FileAccess.Read))
                {
                    // The arguments turn on embedded color management and skip validation of the
                    // image data.
                    using (Image image = Image.FromStream(fs, true, false))
                    {

                        // A failure here only logs a warning, and the conversion goes on with the
                        // image as loaded.
                        try
                        {
                            //get Orientation
                            if (Array.IndexOf(image.PropertyIdList, 274) > -1)
                            {
                                // Only the first byte of the tag's value is read as the
                                // orientation code.
                                int orientation =
                                    (int)image.GetPropertyItem(274).Value[0];
                                // Codes 2 to 8 are turned or mirrored back to upright. Code 1 and
                                // any unknown code leave the pixels alone, but the tag is still
                                // removed.
                                switch (orientation)
                                {
                                    case 1:
                                        // No rotation required.
                                        break;
                                    case 2:
                                        image.RotateFlip(RotateFlipType.RotateNoneFlipX);
                                        break;
                                    case 3:
                                        image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;
                                    case 4:
                                        image.RotateFlip(RotateFlipType.Rotate180FlipX);
                                        break;
                                    case 5:
                                        image.RotateFlip(RotateFlipType.Rotate90FlipX);
                                        break;
                                    case 6:
                                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        break;
                                    case 7:
                                        image.RotateFlip(RotateFlipType.Rotate270FlipX);
                                        break;
                                    case 8:
                                        image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        break;
                                }
                                // This EXIF data is now invalid and should be removed.
                                image.RemovePropertyItem(274);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Failed to get orientation of Image \"" + orgFile + "\"", ex);
                        }

                        //get rotation
                        if (rotation == 90)
                            image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        else if (rotation == 180)
                            image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        else if (rotation == 270)
                            image.RotateFlip(RotateFlipType.Rotate90FlipNone);


                        // Width and height are read after both rotations, so a 90 or 270 turn
                        // swaps them; a 4000x3000 photo turned by 90 measures 3000x4000 here. A
                        // requested rotation of 90 uses Rotate270FlipNone, which turns the image
                        // counterclockwise, and 270 turns it clockwise. Any other value, including
                        // 0, leaves the image unturned.
                        int current_width = image.Width;
                        int current_height = image.Height;

                        // A maximum of 0 means that side takes the current size. With both
                        // maximums at 0 in Fill mode, the output keeps its size.
                        if (maxWidth == 0)
                            maxWidth = current_width;
                        if (maxHeight == 0)
                            maxHeight = current_height;

                        //calculate new dimension
                        int new_width = maxWidth;
                        // Fill and Crop keep these at the maximum values; only Meet changes them.
                        int new_height = maxHeight;

                        //calculate Crop variables
                        int x = 0;
                        int y = 0;
                        // cutRect stays Rectangle.Empty unless Crop has to trim. That later
                        // decides whether a source region is cloned before scaling.
                        Rectangle cutRect = new Rectangle();

                        // Get Image Fit option
                        switch (fit_option)
                        {
                            case FitModes.Meet:
                                // Meet = keeps aspect ratio and fits the image into maxHeight
                                log.Debug("Use fit options MEET for image transformation");
                                double ccw = current_width;
                                double cch = current_height;
                                // For example, a 4000x3000 image into 800x800 gives a ratio of
                                // 1.333, nw = 800 and nh = 600, which fits. A 3000x4000 image
                                // gives nh = 1066.7, which is too tall, so nh = 800 and nw = 600.
                                double ccr = ccw / cch;

                                double nw = (double)maxWidth;
                                double nh = nw / ccr;
                                if (nh > maxHeight)
                                {
                                    nh = (double)maxHeight;
                                    nw = nh * ccr;
                                }
                                // Math.Round defaults to round-half-to-even, so 600.5 becomes 600
                                // and 601.5 becomes 602.
                                new_width = int.Parse(Math.Round(nw, 0).ToString());
                                new_height = int.Parse(Math.Round(nh, 0).ToString());

                                break;
                            case FitModes.Crop:
                                // Crop = fits the image into maxHeight, but keeps aspect ratio.
                                // Cuts the image to fit the dimentions
                                log.Debug("Use fit options CROP for image transformation");

                                // The target ratio decides which sides are trimmed. For example,
                                // 800x600 gives 1.333. A 4000x2000 source (r = 2) keeps a width of
                                // 2666.7 and x = round(666.7) = 667, so the cut is (667, 0, 2667,
                                // 2000).
                                double current_wh_ratio = (double)maxWidth / (double)maxHeight;
                                double nww = current_width;
                                double nhh = current_height;
                                double r = nww / nhh;
                                // The source is wider than the target, so equal strips are cut
                                // from left and right.
                                if (r > current_wh_ratio)
                                {
                                    nww = nhh * current_wh_ratio;
                                    x = (int)Math.Round((double)((double)(current_width - nww)) / 2, 0);
                                    cutRect = new Rectangle(x, y,
                                        (int)Math.Round(nww, 0), current_height);
                                }
                                else if (r < current_wh_ratio)
                                {
                                    // The source is taller than the target, so equal strips are
                                    // cut from top and bottom. A 3000x4000 source into 800x600
                                    // keeps a height of 2250 at y = 875.
                                    nhh = (double)nww / current_wh_ratio;
                                    y = (int)Math.Round((double)((double)(current_height - nhh)) / 2, 0);
                                    cutRect = new Rectangle(x, y,
                                        current_width, (int)Math.Round(nhh, 0));
                                }
                                // When r equals the target ratio exactly, no cut is made and the
                                // whole image is scaled.
                                break;
                            // Fill, and any unlisted mode, stretch to maxWidth x maxHeight, so the
                            // aspect ratio can change.
                            case FitModes.Fill: // Default
                            default:
                                // Fill = Fits the image into maxHeight and maxWidth regardless of aspect ratio.
                                log.Debug("Use fit options FILL for image transformation");
                                break;
                        }
                        //check if the convert is really needed                        
                        if ((image.RawFormat.Equals(newFormat)) &&
                            (new_width == current_width) &&
                            (new_height == current_height) &&
                            (quality == 100) &&
                            (rotation == 0))
                        {
                            //No Conversion needed - copy file:
                            image.Save(outFile.FullName);
                            // In this path the image is saved as loaded, with no encoder
                            // parameters. Refresh lets outFile see the file just written before
                            // its creation time is set on disk.
                            outFile.Refresh();
                            outFile.CreationTime = orgFile.CreationTime;
                            // The output gets the later of the source's creation and last-write
                            // times. A source written after it was created passes on its write
                            // time.
                            if (orgFile.LastWriteTime > orgFile.CreationTime)
                                outFile.CreationTime = orgFile.LastWriteTime;
                        }
                        else
                        {
                            //Conversion needed:
                            if ((new_width == current_width) &&
                                (new_height == current_height))
                            {
                                //No new init of Bitmap needed, we use the pixel if current image:
                                if (newFormat == ImageFormat.Jpeg)
                                {
                                    // At an unchanged size the loaded pixels are saved directly.
                                    // Only JPEG gets the quality parameter; other formats use
                                    // their encoder's defaults.
                                    using (EncoderParameters myEncoderParameters =
                                        new EncoderParameters())
                                    {
                                        // The parameterless EncoderParameters holds exactly one
                                        // slot, which the quality value fills.
                                        myEncoderParameters.Param[0] = new EncoderParameter(
                                            Encoder.Quality, quality);
                                        image.Save(outFile.FullName, JpegEncoder,
                                            myEncoderParameters);

                                    }
                                }
                                else
                                    image.Save(outFile.FullName, newFormat);
                            }
                            else
                            {
                                //new init of Bitmap needed
                                using (Bitmap new_bitmap =
                                    new Bitmap(new_width, new_height))
                                {
                                    // With a cut, only that region is scaled into the new bitmap;
                                    // without one, the whole image is scaled.
                                    if (cutRect != Rectangle.Empty)
                                    {
                                        // The cut rectangle lies inside the image by construction:
                                        // x plus the kept width never exceeds current_width, and
                                        // the same holds for y and the height.
                                        using (Bitmap srcBmp =
                                            ((Bitmap)image).Clone(cutRect,
                                                image.PixelFormat))
                                        {
                                            using (Graphics gBmp =
                                                Graphics.FromImage(new_bitmap))
                                            {
                                                using (ImageAttributes attr =
                                                    new ImageAttributes())
                                                {
                                                    // TileFlipXY mirrors edge pixels for bicubic
                                                    // sampling, so the borders don't blend with empty
                                                    // space and show a faint frame.
                                                    attr.SetWrapMode(WrapMode.TileFlipXY);
                                                    gBmp.InterpolationMode =
                                                        InterpolationMode.HighQualityBicubic;
                                                    // The whole cropped region is stretched into the
                                                    // full target rectangle.
                                                    gBmp.DrawImage(srcBmp, new Rectangle(0, 0,
                                                       new_width, new_height), 0, 0,
                                                       srcBmp.Width, srcBmp.Height,
                                                        GraphicsUnit.Pixel, attr);
                                                }
                                            }
                                        }

                                    }
                                    else
                                    {
                                        using (Graphics gBmp =
                                            Graphics.FromImage(new_bitmap))
                                        {
                                            using (ImageAttributes attr =
                                                new ImageAttributes())
                                            {
                                                attr.SetWrapMode(WrapMode.TileFlipXY);
                                                gBmp.InterpolationMode =
                                                    InterpolationMode.HighQualityBicubic;
                                                // The whole source is drawn into the target
                                                // rectangle; in Fill mode this is where the aspect
                                                // ratio can change.
                                                gBmp.DrawImage(image, new Rectangle(0, 0,
                                                    new_width, new_height), 0, 0,
                                                    image.Width, image.Height,
                                                    GraphicsUnit.Pixel, attr);
                                            }
                                        }
                                    }
                                    // This is the same quality rule as at an unchanged size: JPEG
                                    // gets the quality value, and other formats save with
                                    // defaults.
                                    if (newFormat == ImageFormat.Jpeg)
                                    {
                                        using (EncoderParameters myEncoderParameters =
                                            new EncoderParameters())
                                        {
                                            myEncoderParameters.Param[0] = new EncoderParameter(
                                            Encoder.Quality, quality);
                                            new_bitmap.Save(outFile.FullName, JpegEncoder,
                                                myEncoderParameters);
                                        }
                                    }
                                    else
                                        new_bitmap.Save(outFile.FullName, newFormat);
                                }
                            }
                            // The creation time follows the same rule as in the unchanged path.
                            outFile.Refresh();
                            outFile.CreationTime = orgFile.CreationTime;
                            if (orgFile.LastWriteTime > orgFile.CreationTime)
                                outFile.CreationTime = orgFile.LastWriteTime;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try block, such as an unreadable source, an unsupported
                // format or a failed save, ends in a null return. Callers must check for null.
                outFile = null;
                log.Warn("Failed to convert file \"" + orgFile + "\" to \"" + fn + "\"", ex);
            }

            // "Return" is logged only when the file exists; the FileInfo is returned either way.
            if (outFile != null && outFile.Exists)
                log.Debug("Return " + outFile.Name);

            return outFile;
        }

        /// <summary>
        /// The encoder is looked up once and cached. If no JPEG encoder is installed, the cache
        /// stays null and every access repeats the search.
        /// </summary>
        private static ImageCodecInfo JpegEncoder
        {
            get
            {
                if (_jpegEncoder == null)
                {
                    _jpegEncoder = GetEncoderInfo("image/jpeg");
                }
                return _jpegEncoder;
            }
        }

        private static ImageCodecInfo _jpegEncoder = null;

        ///<summary>
        ///Returns the image codec with the given mime type
        ///</summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            // Get image codecs for all image formats
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            // Find the correct image codec
            for (int i = 0; i < codecs.Length; i++)
                if (codecs[i].MimeType == mimeType)
                    return codecs[i];
            // null means no installed encoder has that MIME type.
            return null;
        }
    }
}
