/*
 * Blends a watermark picture onto a source picture at a chosen opacity and position and saves the
 * result, and separately scales a picture to fit a fixed-size canvas and saves it as JPEG. The
 * properties set by either constructor (Padding, TargetPicName, TargetPicPath, PicFormat) feed
 * DrawImage: they decide where the watermark sits and where and in what format the output goes.
 * DrawImage also rewrites TargetPicPath to end in a backslash, so that state persists across
 * calls. GetResourceString supplies the text pieces the methods add to file names and messages,
 * looked up by numeric id.
 */
namespace WCClient.Code.Common
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;

    /// <summary>
    /// Instances are not stateless: each DrawImage call reads and may normalize the shared target
    /// properties.
    /// </summary>
    public class WaterMarkManager
    {
        private int defaultPadding = 0;
        private string defaultPicName = @"c:\Windows\winsxs\x86_microsoft-windows-gdiplus_31bf3856ad364e35_5.1.2600.6437_x-ww_b1af4920\GdiPlus.dll";
        private string defaultPicPath = "";
        private ImageFormat defaultPicFormat = ImageFormat.Png;

        /// <summary>
        /// Distance in pixels kept from the source edges when placing the watermark. On the centred
        /// axis of the Center, TopMiddle and BottomMiddle positions it is ignored.
        /// </summary>
        public int Padding { get; set; }

        public string TargetPicName { get; set; }

        public string TargetPicPath { get; set; }

        public ImageFormat PicFormat { get; set; }

        public WaterMarkManager()
        {
            this.Padding = this.defaultPadding;
            this.TargetPicName = this.defaultPicName;
            this.TargetPicPath = this.defaultPicPath;
            this.PicFormat = this.defaultPicFormat;
        }

        public WaterMarkManager(string targetPicName, string targetPicPath, int padding, ImageFormat picFormat)
        {
            this.Padding = padding;
            this.TargetPicName = targetPicName;
            // Only this constructor appends a trailing backslash. A null targetPicPath throws
            // here.
            this.TargetPicPath = targetPicPath.EndsWith(@"\") ? targetPicPath : (targetPicPath + @"\");
            this.PicFormat = picFormat;
        }

        /// <summary>
        /// Returns the lookup result cast to string, so a non-string entry for an id throws
        /// InvalidCastException.
        /// </summary>
        private static string GetResourceString(int id)
        {
            return (string)ResourceHost.ResourceTable.GDW0hjWIw4Y(id);
        }

        /// <summary>
        /// Returns the written file path, or a derived source path with no file written when the
        /// inputs are empty, alpha is zero or an extension is not accepted. Throws
        /// FileNotFoundException when either input file is missing. Alpha scales every watermark
        /// pixel's opacity.
        /// </summary>
        public string DrawImage(string sourcePictureName, string sourcePicturePath, string waterPictureName, string waterPicturePath, float alpha, ImagePosition position)
        {
            if (sourcePictureName == "" || waterPictureName == "" || alpha == 0.0 || sourcePicturePath == "" || waterPicturePath == "")
            {
                // No drawing happens on this branch. The returned name joins the source path,
                // name, a resource string and the lowercased format name, such as "png" for
                // ImageFormat.Png.
                return sourcePicturePath + sourcePictureName + GetResourceString(18736) + this.PicFormat.ToString().ToLower();
            }
            if (!sourcePicturePath.EndsWith(@"\"))
            {
                sourcePicturePath = sourcePicturePath + @"\";
            }
            if (!waterPicturePath.EndsWith(@"\"))
            {
                waterPicturePath = waterPicturePath + @"\";
            }
            string sourcePath = sourcePicturePath + sourcePictureName;
            string waterPath = waterPicturePath + waterPictureName;
            if (!File.Exists(sourcePath))
            {
                throw new FileNotFoundException(sourcePath + GetResourceString(405440));
            }
            if (!File.Exists(waterPath))
            {
                throw new FileNotFoundException(waterPath + GetResourceString(405440));
            }
            // The extension checks are case-insensitive because of ToLower, so ".JPG" is accepted
            // like ".jpg".
            string sourceExtension = Path.GetExtension(sourcePath).ToLower();
            string waterExtension = Path.GetExtension(waterPath).ToLower();
            if (!File.Exists(sourcePath) || !File.Exists(waterPath)
                || (sourceExtension != ".gif" && sourceExtension != ".jpg" && sourceExtension != GetResourceString(90694) && sourceExtension != ".png")
                || (waterExtension != ".gif" && waterExtension != ".jpg" && waterExtension != GetResourceString(90694) && waterExtension != ".png"))
            {
                return sourcePicturePath + sourcePictureName + GetResourceString(18736) + this.PicFormat.ToString().ToLower();
            }

            // A target path set via a property may lack the backslash. Appending it here keeps the
            // joins below correct, while an empty path stays empty.
            this.TargetPicPath = (this.TargetPicPath == string.Empty || this.TargetPicPath.EndsWith(@"\")) ? this.TargetPicPath : (this.TargetPicPath + @"\");
            string targetFile;
            // With no target folder, the output goes beside the source: the source path minus its
            // extension, then TargetPicName and the format suffix.
            if (this.TargetPicPath == string.Empty)
            {
                targetFile = sourcePath.Replace(Path.GetExtension(sourcePath), "") + this.TargetPicName + GetResourceString(18736) + this.PicFormat.ToString().ToLower();
            }
            else
            {
                targetFile = this.TargetPicPath + this.TargetPicName + GetResourceString(18736) + this.PicFormat.ToString().ToLower();
            }

            Image sourceImage = Image.FromFile(sourcePath);
            int sourceWidth = sourceImage.Width;
            int sourceHeight = sourceImage.Height;
            // Graphics.FromImage cannot draw on indexed pixel formats, such as many GIFs, so those
            // sources get a 32-bit ARGB canvas instead.
            Bitmap bitmap = new Bitmap(sourceWidth, sourceHeight, (sourceImage.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : sourceImage.PixelFormat);
            bitmap.SetResolution(sourceImage.HorizontalResolution, sourceImage.VerticalResolution);
            Graphics graphics = Graphics.FromImage(bitmap);
            Image waterImage = new Bitmap(waterPath);
            int waterWidth = waterImage.Width;
            int waterHeight = waterImage.Height;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.DrawImage(sourceImage, new Rectangle(0, 0, sourceWidth, sourceHeight), 0, 0, sourceWidth, sourceHeight, GraphicsUnit.Pixel);

            // The watermark is drawn onto a copy of the redrawn source, not onto the loaded image
            // itself.
            Bitmap markedBitmap = new Bitmap(bitmap);
            markedBitmap.SetResolution(sourceImage.HorizontalResolution, sourceImage.VerticalResolution);
            Graphics waterGraphics = Graphics.FromImage(markedBitmap);
            ImageAttributes imageAttributes = new ImageAttributes();
            ColorMap map = new ColorMap();
            // Opaque pure green in the watermark is remapped to fully transparent, so such pixels
            // let the source show through.
            map.OldColor = Color.FromArgb(0xff, 0, 0xff, 0);
            map.NewColor = Color.FromArgb(0, 0, 0, 0);
            ColorMap[] mapArray = new ColorMap[] { map };
            imageAttributes.SetRemapTable(mapArray, ColorAdjustType.Bitmap);
            // The matrix leaves RGB unchanged and multiplies alpha by the given value. For
            // example, alpha 0.5 turns an opaque watermark pixel half transparent.
            float[][] matrixItems = new float[][]
            {
                new float[] { 1f, 0f, 0f, 0f, 0f },
                new float[] { 0f, 1f, 0f, 0f, 0f },
                new float[] { 0f, 0f, 1f, 0f, 0f },
                new float[] { 0f, 0f, 0f, alpha, 0f },
                new float[] { 0f, 0f, 0f, 0f, 1f }
            };
            ColorMatrix colorMatrix = new ColorMatrix(matrixItems);
            imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            int x;
            int y;
            // Example with an 800x600 source, a 200x100 watermark and Padding 10: RightTop gives
            // (590, 10), Center (300, 250) and BottomMiddle (300, 490). A watermark larger than
            // the source yields negative offsets.
            switch (position)
            {
                case ImagePosition.TopMiddle:
                    x = (sourceWidth - waterWidth) / 2;
                    y = this.Padding;
                    break;

                case ImagePosition.RightTop:
                    x = sourceWidth - waterWidth - this.Padding;
                    y = this.Padding;
                    break;

                case ImagePosition.LeftBottom:
                    x = this.Padding;
                    y = sourceHeight - waterHeight - this.Padding;
                    break;

                case ImagePosition.LeftTop:
                    x = this.Padding;
                    y = this.Padding;
                    break;

                case ImagePosition.Center:
                    x = (sourceWidth - waterWidth) / 2;
                    y = (sourceHeight - waterHeight) / 2;
                    break;

                case ImagePosition.RigthBottom:
                    x = sourceWidth - waterWidth - this.Padding;
                    y = sourceHeight - waterHeight - this.Padding;
                    break;

                case ImagePosition.BottomMiddle:
                    x = (sourceWidth - waterWidth) / 2;
                    y = sourceHeight - waterHeight - this.Padding;
                    break;

                // Any other position value is placed like LeftBottom.
                default:
                    x = this.Padding;
                    y = sourceHeight - waterHeight - this.Padding;
                    break;
            }

            // Image.FromFile keeps the source file locked until disposal. Releasing it before the
            // save lets the output overwrite the source path.
            sourceImage.Dispose();
            waterGraphics.DrawImage(waterImage, new Rectangle(x, y, waterWidth, waterHeight), 0, 0, waterWidth, waterHeight, GraphicsUnit.Pixel, imageAttributes);
            // From here on, the variable holds the marked bitmap, so the disposals below release
            // that bitmap.
            sourceImage = markedBitmap;
            graphics.Dispose();
            waterGraphics.Dispose();
            // The folder is created only for an explicit target path, since the empty case writes
            // next to the source, whose folder already exists.
            if (this.TargetPicPath != string.Empty && !Directory.Exists(this.TargetPicPath))
            {
                Directory.CreateDirectory(this.TargetPicPath);
            }
            // A failed save is written to the console and the exception is passed on to the
            // caller.
            try
            {
                sourceImage.Save(targetFile, this.PicFormat);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                sourceImage.Dispose();
                waterImage.Dispose();
                throw;
            }
            sourceImage.Dispose();
            waterImage.Dispose();
            return targetFile;
        }

        /// <summary>
        /// Maps a file name's extension, in any case, to an ImageFormat. Unmatched or missing
        /// extensions fall back to MemoryBmp.
        /// </summary>
        private ImageFormat GetFormat(string endName)
        {
            ImageFormat format = ImageFormat.MemoryBmp;
            string extension = Path.GetExtension(endName).ToLower();
            if (extension.Equals(".png"))
            {
                format = ImageFormat.Png;
            }
            else if (extension.Equals(".jpg") || extension.Equals(GetResourceString(90694)))
            {
                format = ImageFormat.Jpeg;
            }
            else if (extension.Equals(".bmp"))
            {
                format = ImageFormat.Bmp;
            }
            else if (extension.Equals(".gif"))
            {
                format = ImageFormat.Gif;
            }
            else if (extension.Equals(".ico"))
            {
                format = ImageFormat.Icon;
            }
            else if (extension.Equals(".emf"))
            {
                format = ImageFormat.Emf;
            }
            else if (extension.Equals(".exif"))
            {
                format = ImageFormat.Exif;
            }
            else if (extension.Equals(".tif"))
            {
                format = ImageFormat.Tiff;
            }
            else if (extension.Equals(".wmf"))
            {
                format = ImageFormat.Wmf;
            }
            else if (extension.Equals(GetResourceString(405502)))
            {
                format = ImageFormat.MemoryBmp;
            }
            return format;
        }

        /// <summary>
        /// Fits sFile inside a dWidth x dHeight canvas, keeping its aspect ratio, centred on a
        /// WhiteSmoke background. It saves the canvas to dFile with flag as the JPEG quality value.
        /// Returns false only when the save step throws; a failure to load the image throws to the
        /// caller.
        /// </summary>
        public bool GetPicThumbnail(string sFile, string dFile, int dHeight, int dWidth, int flag)
        {
            Image image = Image.FromFile(sFile);
            ImageFormat rawFormat = image.RawFormat;
            int width = 0;
            int height = 0;
            Size size = new Size(image.Width, image.Height);
            // Only pictures larger than the box on some side are scaled down; smaller ones keep
            // their size and are just centred.
            if (size.Height > dHeight || size.Width > dWidth)
            {
                // Cross-multiplying compares aspect ratios without division. Example: 1000x500
                // into 200x200 gives 1000*200 > 500*200, so width 200 and height 200*500/1000 =
                // 100, drawn at (0, 50).
                if (size.Width * dHeight > size.Height * dWidth)
                {
                    width = dWidth;
                    height = dWidth * size.Height / size.Width;
                }
                else
                {
                    height = dHeight;
                    width = size.Width * dHeight / size.Height;
                }
            }
            else
            {
                width = size.Width;
                height = size.Height;
            }

            // The canvas always has the requested size, so unused space around the scaled picture
            // stays as background.
            Bitmap bitmap = new Bitmap(dWidth, dHeight);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.WhiteSmoke);
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(image, new Rectangle((dWidth - width) / 2, (dHeight - height) / 2, width, height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            graphics.Dispose();

            // The parameterless EncoderParameters has a single slot, which holds the quality
            // setting.
            EncoderParameters encoderParams = new EncoderParameters();
            long[] numArray = new long[1];
            numArray[0] = flag;
            EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, numArray);
            encoderParams.Param[0] = parameter;
            try
            {
                ImageCodecInfo[] imageEncoders = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo encoder = null;
                for (int i = 0; i < imageEncoders.Length; i++)
                {
                    if (imageEncoders[i].MimeType.Equals("image/jpeg"))
                    {
                        encoder = imageEncoders[i];
                        break;
                    }
                }
                if (encoder != null)
                {
                    bitmap.Save(dFile, encoder, encoderParams);
                }
                else
                {
                    // Without a JPEG encoder, the canvas is saved in the source's original format,
                    // and the quality setting is not applied.
                    bitmap.Save(dFile, rawFormat);
                }
                return true;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                return false;
            }
            finally
            {
                // Runs on success and on failure alike, releasing the file lock on sFile and the
                // canvas.
                image.Dispose();
                bitmap.Dispose();
            }
        }
    }
}
