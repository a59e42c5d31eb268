/*
 * Static GDI+ helpers that load images from disk or from a fetched stream, crop or scale them into
 * new bitmaps, and re-encode them at a chosen quality. Results come back as a file, a MemoryStream
 * or a byte array. The public entry points load the source, do the work and dispose the source.
 * They share four private pieces: GetMimeType picks a MIME type from the file name, GetEncoderInfo
 * finds the installed encoder for it, SetImageQuality builds the Quality parameter, and
 * GetImageCompressStream encodes into a rewound stream. Where a method has a try block, the
 * exception is written to the console and failure comes back as false, null or an empty size
 * rather than as an exception. Each int-level overload only widens the level to long and calls the
 * long version.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace WCClient.Code.Common
{
    /// <summary>
    /// 制作常用的图片处理类
    /// </summary>
    public partial class CImageLibrary
    {       
        #region 74: 制作缩略图-固定大小-裁切过的

        /// <summary>
        /// 制作缩略图-固定大小-裁切过的
        /// </summary>
        /// <paramname="sourcePath">源图路径（物理路径）</param>
        /// <paramname="targetPath">缩略图路径（物理路径）</param>       
        /// <paramname="toWidth">缩略图宽度</para
        /// <paramname="toHeight">缩略图高度</para
        static public bool Make_ThumbnailImage_FixedWidthHeight_Cut(string sourcePath, string targetPath, int toWidth, int toHeight)
        {
            // Starts as true, so a missing source file or an image with a zero side returns true
            // even though no thumbnail is written; only a caught exception sets it to false.
            bool retVal = true;

            if (File.Exists(sourcePath))
            {
                Image img = null;

                try
                {
                    // Image.FromFile keeps the source file locked until the image is disposed,
                    // which the outer finally below does.
                    img = Image.FromFile(sourcePath);
                }
                catch (Exception ex)
                {
                    retVal = false;
                    Console.WriteLine("制作缩略图,创建资源出错" + ex.Message);
                }

                if (img != null)
                {
                    if (img.Height > 0 && img.Width > 0)
                    {
                        int sW = 0;
                        int sH = 0;

                        //按比例缩放               
                        double toBite = Convert.ToDouble(toWidth) / Convert.ToDouble(toHeight);
                        // toBite and sourceBite are the width/height ratios of the target and the
                        // source; ty is the vertical scale factor from source height to target
                        // height.
                        double sourceBite = Convert.ToDouble(img.Width) / Convert.ToDouble(img.Height);
                        double ty = Convert.ToDouble(toHeight) / Convert.ToDouble(img.Height);

                        // When the target is no wider in proportion than the source, the crop
                        // keeps the full source height and takes a width of toWidth / ty, which is
                        // toWidth * height / toHeight. Example: an 800x600 source and a 200x200
                        // target give toBite 1, sourceBite 1.33 and ty 0.333, so sW = 600 and sH =
                        // 600, and the left 600x600 square is scaled to 200x200.
                        if (toBite <= sourceBite)
                        {
                            sW = Convert.ToInt32(Math.Round(toWidth / ty));
                            sH = img.Height;
                        }
                        else
                        {
                            sW = img.Width;
                            sH = Convert.ToInt32(Math.Round(toHeight / ty));
                        }

                        ImageFormat imageformat = ImageFormat.Jpeg;

                        // ImageFormat.ToString gives the name of a known format, so only JPEG and
                        // BMP sources keep their format; PNG, GIF and every other source are
                        // written as JPEG.
                        switch (img.RawFormat.ToString())
                        {
                            case "Jpeg":
                                imageformat = ImageFormat.Jpeg;
                                break;
                            case "Bmp":
                                imageformat = ImageFormat.Bmp;
                                break;
                            default:
                                imageformat = ImageFormat.Jpeg;
                                break;
                        }

                        // This outer handler catches a failure to create the target bitmap, for
                        // example a zero or negative toWidth or toHeight; its finally disposes the
                        // source image.
                        try
                        {
                            Bitmap newimg = new Bitmap(toWidth, toHeight);

                            // Errors while drawing or saving are caught here, and newimg is
                            // disposed in the finally before control returns to the outer block.
                            try
                            {
                                Graphics g = Graphics.FromImage(newimg);

                                g.CompositingQuality = CompositingQuality.HighQuality;
                                g.SmoothingMode = SmoothingMode.HighQuality;

                                // The crop rectangle is anchored at the top-left corner, so in the
                                // first branch any surplus source width is cut from the right
                                // side.
                                Rectangle cutRect = new Rectangle(0, 0, sW, sH);

                                if (sourceBite == ty)
                                {
                                    g.DrawImage(img, 0, 0, toWidth, toHeight);
                                }
                                else
                                {
                                    // Maps the crop rectangle of source pixels onto the whole
                                    // target bitmap, scaling both axes to fit toWidth x toHeight.
                                    g.DrawImage(img, new Rectangle(0, 0, toWidth, toHeight), new Rectangle(cutRect.X, cutRect.Y, cutRect.Width, cutRect.Height), GraphicsUnit.Pixel);
                                }

                                // The target is written in the format chosen from the source,
                                // whatever extension targetPath carries.
                                newimg.Save(targetPath, imageformat);
                            }
                            catch (Exception ex)
                            {
                                retVal = false;
                                Console.WriteLine("制作缩略图,处理图片出错" + ex.Message);
                            }
                            finally
                            {
                                newimg.Dispose();
                                newimg = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            retVal = false;
                            Console.WriteLine("制作缩略图,存储图片出错" + ex.Message);
                        }
                        finally
                        {
                            // Releases the source image and its file lock whether the bitmap work
                            // succeeded or not.
                            img.Dispose();
                            img = null;
                        }
                    }
                }
            }            

            return retVal;
        }

        /// <summary>
        /// Uses the same crop-and-scale geometry as Make_ThumbnailImage_FixedWidthHeight_Cut, but
        /// encodes the result in the caller's imageformat into a new MemoryStream that the caller
        /// then owns. Returns null when the file is missing, cannot be loaded, has a zero side, or
        /// the bitmap cannot be created.
        /// </summary>
        static public System.IO.MemoryStream GetResizeImageStreamByFixedWidthHeightByCut(String filename, int toWidth, int toHeight, ImageFormat imageformat)
        {
            System.IO.MemoryStream retVal = null;

            if (File.Exists(filename))
            {
                Image img = null;

                try
                {
                    img = Image.FromFile(filename);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("制作缩略图,创建资源出错" + ex.Message);
                }

                // A failed load leaves img null, so the method falls through and returns null.
                if (img != null)
                {
                    if (img.Height > 0 && img.Width > 0)
                    {
                        int sW = 0;
                        int sH = 0;

                        //按比例缩放               
                        double toBite = Convert.ToDouble(toWidth) / Convert.ToDouble(toHeight);
                        double sourceBite = Convert.ToDouble(img.Width) / Convert.ToDouble(img.Height);
                        double ty = Convert.ToDouble(toHeight) / Convert.ToDouble(img.Height);

                        // With the same numbers as above, an 800x600 source and a 200x200 target
                        // crop the left 600x600 square.
                        if (toBite <= sourceBite)
                        {
                            sW = Convert.ToInt32(Math.Round(toWidth / ty));
                            sH = img.Height;
                        }
                        else
                        {
                            sW = img.Width;
                            sH = Convert.ToInt32(Math.Round(toHeight / ty));
                        }

                        try
                        {
                            Bitmap newimg = new Bitmap(toWidth, toHeight);

                            try
                            {
                                Graphics g = Graphics.FromImage(newimg);

                                g.CompositingQuality = CompositingQuality.HighQuality;
                                g.SmoothingMode = SmoothingMode.HighQuality;

                                Rectangle cutRect = new Rectangle(0, 0, sW, sH);

                                if (sourceBite == ty)
                                {
                                    g.DrawImage(img, 0, 0, toWidth, toHeight);
                                }
                                else
                                {
                                    g.DrawImage(img, new Rectangle(0, 0, toWidth, toHeight), new Rectangle(cutRect.X, cutRect.Y, cutRect.Width, cutRect.Height), GraphicsUnit.Pixel);
                                }

                                retVal = new System.IO.MemoryStream();
                                
                                newimg.Save(retVal, imageformat);

                                // Rewinds the stream so the caller can read the encoded image from
                                // its first byte without seeking.
                                retVal.Position = 0;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("制作缩略图,处理图片出错" + ex.Message);
                            }
                            finally
                            {
                                newimg.Dispose();
                                newimg = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("制作缩略图,存储图片出错" + ex.Message);
                        }
                        finally
                        {
                            img.Dispose();
                            img = null;
                        }
                    }
                }
            }

            return retVal;
        }

        #endregion 74: 制作缩略图-固定大小-裁切过的

        #region 76: 获取缩略图-固定大小-裁切过的

        /// <summary>
        /// 获取缩略图-固定大小-裁切过的
        /// </summary>
        /// <param name="sourcePath">源图路径（物理路径）</param>
        /// <param name="targetPath">缩略图路径（物理路径）</param>
        /// <param name="fileThumbnailHeight">缩略图高度</param>
        /// <param name="fileThumbnailWidth">缩略图宽度</param>
        /// <param name="Action">获取方式：0 自动；1 按长；2 按宽；3 指定长宽 </param>
        static public bool Get_ThumbnailImage_FixedWidthHeight_Cut(string sourcePath, string targetPath, int fileThumbnailHeight, int fileThumbnailWidth, int Action)
        {
            // Only a failed fetch or load sets this to false; the resize and save steps below have
            // no handler, so their errors reach the caller.
            bool retVal = true;

            {
                Image img = null;

                try
                {
                    // The source comes from Http_Get_URLData_Stream rather than from disk; when
                    // the fetch yields no stream, Image.FromStream rejects the null argument and
                    // the catch below sets false.
                    img = Image.FromStream(Http_Get_URLData_Stream(sourcePath));
                }
                catch (Exception ex)
                {
                    retVal = false;
                    Console.WriteLine("制作缩略图,创建资源出错" + ex.Message);
                }

                if (img != null)
                {
                    if (img.Height > 0 && img.Width > 0)
                    {
                        int mWidth = 0;
                        int mHeight = 0;

                        // A size of 0 defaults to one fifth of the source side by integer
                        // division; a 1000x500 source gives a width of 200 and a height of 100.
                        if (fileThumbnailWidth == 0)
                        {
                            fileThumbnailWidth = img.Width / 5;
                        }

                        if (fileThumbnailHeight == 0)
                        {
                            fileThumbnailHeight = img.Height / 5;
                        }

                        switch (Action)
                        {
                            // Keeps only the width and derives the height from the source ratio in
                            // long arithmetic: with the 1000x500 source and width 200, the height
                            // is 200 * 500 / 1000 = 100. This case saves and returns at once, so
                            // the drawing code after the switch does not run.
                            case 0:             //从文件流获取缩略图
                                Image pic1;

                                long Width = fileThumbnailWidth;

                                pic1 = img.GetThumbnailImage((int)Width, (int)(Width * img.Size.Height / img.Size.Width), null, System.IntPtr.Zero);

                                pic1.Save(targetPath);

                                return retVal;
                            case 1:             //按长获取缩略图
                                // After the defaults above, a side can still be 0 only when the
                                // source side is under 5 pixels; the fallback then rounds side /
                                // 5.0, so a 4-pixel side becomes 1.
                                if (fileThumbnailWidth == 0 || fileThumbnailHeight == 0)
                                {
                                    fileThumbnailHeight = Convert.ToInt32(img.Height / 5.0);
                                    fileThumbnailWidth = Convert.ToInt32(img.Width / 5.0);
                                    mWidth = fileThumbnailWidth;
                                    mHeight = fileThumbnailHeight;
                                }
                                else
                                {
                                    // Fixes the height and scales the width by the same factor: an
                                    // 800x600 source at height 150 gives 800 * 0.25 = 200.
                                    mHeight = fileThumbnailHeight;
                                    mWidth = Convert.ToInt32((img.Width * (fileThumbnailHeight * 1.0 / img.Height)));
                                }
                                break;
                            case 2:             //按宽获取缩略图
                                if (fileThumbnailWidth == 0 || fileThumbnailHeight == 0)
                                {
                                    fileThumbnailHeight = Convert.ToInt32(img.Height / 5.0);
                                    fileThumbnailWidth = Convert.ToInt32(img.Width / 5.0);
                                    mWidth = fileThumbnailWidth;
                                    mHeight = fileThumbnailHeight;
                                }
                                else
                                {
                                    // Fixes the width and scales the height by the same factor: an
                                    // 800x600 source at width 200 gives 600 * 0.25 = 150.
                                    mWidth = fileThumbnailWidth;
                                    mHeight = Convert.ToInt32((img.Height * (fileThumbnailWidth * 1.0 / img.Width)));
                                }
                                break;
                            case 3:             //按指定值获取缩略图
                                if (fileThumbnailWidth == 0 || fileThumbnailHeight == 0)
                                {
                                    fileThumbnailHeight = Convert.ToInt32(img.Height / 5.0);
                                    fileThumbnailWidth = Convert.ToInt32(img.Width / 5.0);
                                    mWidth = fileThumbnailWidth;
                                    mHeight = fileThumbnailHeight;
                                }
                                else
                                {
                                    // Uses both sizes as given, so the result is stretched
                                    // whenever their ratio differs from the source's.
                                    mWidth = fileThumbnailWidth;
                                    mHeight = fileThumbnailHeight;
                                }
                                break;
                        }

                        //保存成缩略图
                        Bitmap bmp = new Bitmap(mWidth, mHeight);
                        // Default interpolation is used here, unlike the HighQuality compositing
                        // and smoothing settings of the _Cut methods above.
                        Graphics g = Graphics.FromImage(bmp);
                        g.InterpolationMode = InterpolationMode.Default;
                        // The whole source rectangle is drawn, so nothing is cropped and only the
                        // scale changes.
                        g.DrawImage(img, new Rectangle(0, 0, mWidth, mHeight), new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
                        g.Dispose();

                        //保存缩略图
                        bmp.Save(targetPath);

                        bmp.Dispose();
                    }
                }
            }

            return retVal;
        }
        #endregion 76: 获取缩略图-固定大小-裁切过的

        #region 77: 对图像处理(保存Graph)

        /// <summary>
        /// 对图像处理(保存Graph)
        /// </summary>
        /// <param name="sourcePath">源图路径（物理路径）</param>
        /// <param name="targetPath">缩略图路径（物理路径）</param>
        /// <param name="toWidth">缩略图宽度</param>
        /// <param name="toHeight">缩略图高度</param>
        static public bool Make_ThumbnailImage_SaveGraph(string sourcePath, string targetPath, int toWidth, int toHeight)
        {
            // Returns true when the source file is missing or has a zero side, because only a
            // caught exception sets this to false; SaveGraph also writes nothing for a
            // non-positive size and does not signal it.
            bool retVal = true;

            if (File.Exists(sourcePath))
            {
                Image image = null;

                try
                {
                    image = Image.FromFile(sourcePath);
                }
                catch (Exception ex)
                {
                    retVal = false;
                    Console.WriteLine("制作缩略图,创建资源出错" + ex.Message);
                }

                if (image != null)
                {
                    if (image.Height > 0 && image.Width > 0)
                    { 
                        ImageFormat imageformat = ImageFormat.Jpeg;

                        // The format choice matches the _Cut methods: JPEG and BMP sources keep
                        // their format and everything else is saved as JPEG.
                        switch (image.RawFormat.ToString())
                        {
                            case "Jpeg":
                                imageformat = ImageFormat.Jpeg;
                                break;
                            case "Bmp":
                                imageformat = ImageFormat.Bmp;
                                break;
                            default:
                                imageformat = ImageFormat.Jpeg;
                                break;
                        }

                        try
                        {
                            // The 50x50 thumbnail only supplies a Graphics for SaveGraph, which
                            // draws the source image itself over white.
                            Image m_Image = image.GetThumbnailImage(50, 50, null, IntPtr.Zero);
                            Graphics g = Graphics.FromImage(m_Image);

                            try
                            {
                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                g.Clear(Color.White);

                                // Passes the original image rather than the 50x50 thumbnail, so
                                // the output is drawn from full-resolution pixels.
                                SaveGraph(targetPath, image, g, imageformat, toWidth, toHeight);
                            }
                            catch (Exception ex)
                            {
                                retVal = false;
                                Console.WriteLine("制作缩略图,处理图片出错" + ex.Message);
                            }
                            finally
                            {
                                // Disposes the Graphics whether SaveGraph threw or not; the outer
                                // finally then disposes the source image.
                                g.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            retVal = false;
                            Console.WriteLine("制作缩略图,存储图片出错" + ex.Message);
                        }
                        finally
                        {
                            image.Dispose();
                            image = null;
                        }
                    }
                }
            }            

            return retVal;
        }

        /// <summary>
        /// Bitmap(width, height, Graphics) takes only the resolution from g, not its pixels, so
        /// the source image is drawn into it over white, scaled to toWidth x toHeight.
        /// Nothing is written when either size is zero or negative.
        /// </summary>
        static private void SaveGraph(string savePath, Image image, Graphics g, ImageFormat imageformat, int toWidth, int toHeight)
        {
            if ((toWidth > 0) && (toHeight > 0))
            {
                using (Bitmap save_Bitmap = new Bitmap(toWidth, toHeight, g))
                {
                    using (Graphics save_g = Graphics.FromImage(save_Bitmap))
                    {
                        save_g.Clear(Color.White);
                        save_g.DrawImage(image, 0, 0, toWidth, toHeight);
                    }
                    // Saving happens after the inner Graphics has been disposed, so all drawing is
                    // complete before encoding starts.
                    save_Bitmap.Save(savePath, imageformat);
                    save_Bitmap.Dispose();
                }
            }
        }

        #endregion 77: 对图像处理(保存Graph)

        #region 75: 压缩图片

        /// <summary>
        /// Loads the file, picks an encoder from its extension and re-encodes it at the given
        /// quality into a rewound MemoryStream. Returns null when the file is missing or any step
        /// throws.
        /// </summary>
        static public MemoryStream GetImageCompressStream(string path, long level)
        {
            MemoryStream retVal = null;

            if (File.Exists(path))
            {
                try
                {
                    Image img = System.Drawing.Image.FromFile(path);

                    System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo = GetEncoderInfo(GetMimeType(path));

                    retVal = GetImageCompressStream(img, qualityEncoderInfo, level);

                    // The image is disposed only after encoding, since the encoder reads its
                    // pixels; disposing also lifts the lock Image.FromFile holds on the file.
                    img.Dispose();
                    img = null;
                }
                catch(Exception ex)
                {
                    Console.WriteLine("制作缩略图,创建资源出错" + ex.Message);
                }
            }

            return retVal;
        }

        static public MemoryStream GetImageCompressStream(string path, int level)
        {
            return GetImageCompressStream(path, (long)level);
        }
        #endregion 83: 压缩图片

        #region 111: 压缩图片

        /// <summary>
        /// Returns the pixel size of the image file, or an empty 0x0 size when the file is missing
        /// or cannot be loaded, so callers can test for zero to detect failure.
        /// </summary>
        static public System.Drawing.Size GetImageSize(string path)
        {
            System.Drawing.Size retVal = new System.Drawing.Size();

            if (File.Exists(path))
            {
                try
                {
                    Image img = System.Drawing.Image.FromFile(path);

                    retVal = img.Size;

                    img.Dispose();
                    img = null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("获取图片尺寸出错" + ex.Message);
                }
            }

            return retVal;
        }
        #endregion 111: 压缩图片

        #region 82: SetImageQuality

        /// <summary>
        /// 设定画质,System.Drawing.Imaging.Encoder.Quality 参数可以是0至100
        /// </summary>
        private static System.Drawing.Imaging.EncoderParameters SetImageQuality(long level)
        {
            System.Drawing.Imaging.EncoderParameters qualityEncoderParameters;
            qualityEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
            // Uses the long constructor of EncoderParameter and passes level through without
            // clamping it to the 0 to 100 range.
            qualityEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, level);

            return qualityEncoderParameters;
        }
        #endregion 82: SetImageQuality

        #region 80: 获取图片类型

        private static string GetMimeType(string path)
        {
            // LastIndexOf finds an extension anywhere in the lower-cased file name, not only at
            // its end, so 'a.jpg.png' counts as JPEG. A name containing none of '.jpg', '.jpeg' or
            // '.png' falls back to image/jpeg, so BMP or GIF files are re-encoded as JPEG.
            string filename = Path.GetFileName(path).ToLower();

            if (filename.LastIndexOf(".jpg") != -1 || filename.LastIndexOf(".jpeg") != -1)
            {
                return "image/jpeg";
            }
            else if (filename.LastIndexOf(".png") != -1)
            {
                return "image/png";
            }
            else
            {
                return "image/jpeg";
            }
        }

        #endregion 80: 获取图片类型

        #region 78: 获取图片编解码信息

        /// <summary>
        /// Searches the encoders installed with GDI+ in order for an exact MIME type match and
        /// returns null when none matches.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            System.Drawing.Imaging.ImageCodecInfo[] encoders;
            encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return encoders[j];
                }
            }

            return null;
        }
        #endregion 78: 获取图片编解码信息

        #region 83: 获取压缩后的图像流

        /// <summary>
        /// Encodes img into a new stream with the given codec and a single Quality parameter, then
        /// rewinds it. It never returns null, and exceptions from Save reach the caller.
        /// </summary>
        private static MemoryStream GetImageCompressStream(Image img, System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo, long level)
        {
            MemoryStream retVal = new MemoryStream();

            System.Drawing.Imaging.EncoderParameters qualityEncoderParameters;
            qualityEncoderParameters = SetImageQuality(level);

            img.Save(retVal, qualityEncoderInfo, qualityEncoderParameters);

            retVal.Position = 0;

            return retVal;
        }

        private static MemoryStream GetImageCompressStream(Image img, System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo, int level)
        {
            return GetImageCompressStream(img, qualityEncoderInfo, (long)level);
        }
        #endregion 83: 获取压缩后的图像流

        #region 84: 保存压缩后的图片

        /// <summary>
        /// Writes a re-encoded copy only when filename does not exist yet; an existing file is left
        /// untouched and still counts as success. Returns false only when creating or encoding the
        /// file throws.
        /// </summary>
        private static bool SaveImageCompress(string filename, Image img, System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo, long level)
        {
            bool retVal = false;

            if (!File.Exists(filename))
            {
                System.Drawing.Imaging.EncoderParameters qualityEncoderParameters;
                qualityEncoderParameters = SetImageQuality(level);

                try
                {
                    FileStream fs = File.Create(filename);

                    // Encodes straight into the new file with the chosen codec and the Quality
                    // parameter from SetImageQuality.
                    img.Save(fs, qualityEncoderInfo, qualityEncoderParameters);

                    fs.Flush();
                    fs.Close();

                    retVal = true;
                }
                catch (Exception ex)
                {
                    retVal = false;
                    Console.WriteLine("压缩图片,存储文件出错" + ex.Message);
                }
            }
            else
            {
                retVal = true;
            }

            return retVal;
        }

        private static bool SaveImageCompress(string filename, Image img, System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo, int level)
        {
            return SaveImageCompress(filename, img, qualityEncoderInfo, (long)level);
        }
        #endregion 84: 保存压缩后的图片

        #region 98: IO写文件

        /// <summary>
        /// Writes the bytes to a new file; when the file already exists nothing is written and no
        /// error is reported.
        /// </summary>
        private static void IOWriteFile(string filename, byte[] write)
        {
            if (!File.Exists(filename))
            {
                try
                {
                    FileStream fs = File.Create(filename);

                    fs.Write(write, 0, write.Length);

                    fs.Flush();
                    fs.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("IOWriteFile,存储文件出错" + ex.Message);
                }
            }
        }
        #endregion 98: IO写文件

        #region 98: IORead

        /// <summary>
        /// Reads the whole file into one buffer sized from the stream length; returns null when the
        /// file is missing or reading throws.
        /// </summary>
        private static byte[] IORead(string path)
        {
            byte[] retVal = null;

            if (File.Exists(path))
            {
                try
                {
                    FileStream fs = new FileStream(path, FileMode.Open);

                    int fileSize = (int)fs.Length;

                    byte[] buffer = new byte[fileSize];
                    fs.Read(buffer, 0, fileSize);

                    fs.Close();

                    retVal = buffer;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("IORead,读文取件出错" + ex.Message);
                }
            }

            return retVal;
        }
        #endregion 98: IORead

        #region 75: 压缩图片
        /// <summary>
        /// Re-encodes the file in place at the given quality, keeping its dimensions.
        /// </summary>
        static public void CompressImage(string filename, long level)
        {
            if (File.Exists(filename))
            {
                try
                {
                    Image img = System.Drawing.Image.FromFile(filename);
                    System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo = GetEncoderInfo(GetMimeType(filename));
                    byte[] compressed = CompressToBytes(img, qualityEncoderInfo, level);

                    // The image must be disposed before writing back, because Image.FromFile keeps
                    // the file locked and WriteAllBytes to the same path would fail.
                    img.Dispose();
                    img = null;

                    if (compressed != null)
                    {
                        File.WriteAllBytes(filename, compressed);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("制作缩略图,创建资源出错" + ex.Message);
                }
            }
        }

        static public void CompressImage(string filename, int level)
        {
            CompressImage(filename, (long)level);
        }

        /// <summary>
        /// Writes the re-encoded copy to newfile through SaveImageCompress, so an existing newfile
        /// is kept as it is; the source file is not changed.
        /// </summary>
        static public void CompressImageToFile(string filename, string newfile, long level)
        {
            if (File.Exists(filename))
            {
                try
                {
                    Image img = System.Drawing.Image.FromFile(filename);
                    System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo = GetEncoderInfo(GetMimeType(filename));
                    SaveImageCompress(newfile, img, qualityEncoderInfo, level);

                    img.Dispose();
                    img = null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("CompressImageToFile,创建资源出错" + ex.Message);
                }
            }
        }

        static public void CompressImageToFile(string filename, string newfile, int level)
        {
            CompressImageToFile(filename, newfile, (long)level);
        }
        
        #endregion 75: 压缩图片

        #region 97: 压缩图片

        /// <summary>
        /// Encodes through GetImageCompressStream and copies the rewound stream into an array of
        /// exactly its length.
        /// </summary>
        static private byte[] CompressToBytes(Image img, System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo, long level)
        {
            byte[] retVal = null;

            MemoryStream stream = GetImageCompressStream(img, qualityEncoderInfo, level);

            if (stream != null)
            {
                retVal = new byte[stream.Length];

                // Reads from position 0, which GetImageCompressStream set, so the whole encoding
                // is copied.
                stream.Read(retVal, 0, (int)stream.Length);
                stream.Close();
                stream.Dispose();
                stream = null;
            }

            return retVal;
        }

        static private byte[] CompressToBytes(Image img, System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo, int level)
        {
            return CompressToBytes(img, qualityEncoderInfo, (long)level);
        }

        /// <summary>
        /// Loads the file and returns its re-encoded bytes, or null when the file is missing or a
        /// step throws; dimensions are unchanged and only the encoding and quality differ.
        /// </summary>
        static public byte[] CompressToBytes(string filename, long level)
        {
            byte[] retVal = null;

            if (File.Exists(filename))
            {
                try
                {

                    Image img = System.Drawing.Image.FromFile(filename);
                    System.Drawing.Imaging.ImageCodecInfo qualityEncoderInfo = GetEncoderInfo(GetMimeType(filename));

                    retVal = CompressToBytes(img, qualityEncoderInfo, level);

                    img.Dispose();
                    img = null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("CompressToBytes,创建资源出错" + ex.Message);
                }
            }

            return retVal;
        }

        static public byte[] CompressToBytes(string filename, int level)
        {
            return CompressToBytes(filename, (long)level);
        }
        #endregion 97: 压缩图片

        #region  缩图片至指定尺寸
        /// <summary>
        /// 缩图片至指定尺寸
        /// </summary>
        /// <param name="path">文件全名（包括路径及后缀名）</param>
        /// <param name="newPath">图片存储路径</param>
        /// <param name="newWidth">缩小后宽</param>
        /// <param name="newHeight">缩小后高</param>
        /// <param name="mode">HW: 指定高宽缩放（可能变形）</param>
        /// <param name="mode">W: 指定宽，高按比例</param>
        /// <param name="mode">H: 指定高，宽按比例</param>
        static public void MakeSmallImage(string path, string newPath, int newWidth, int newHeight, string mode)
        {
            // 原始图片
            Image img = Image.FromFile(path);
            
            // 最大宽
            int maxWidth;
            // 最大高
            int maxHeight;

            #region 计算缩小后图片宽高
            // Computes the output size in integer arithmetic. For an 800x600 source, 'W' with
            // newWidth 200 gives 200x150, 'H' with newHeight 300 gives 400x300, and 'HW' uses both
            // values as given. Any other mode keeps 800x600, so the image is only re-encoded. The
            // method has no exception handler, so load, size or save errors reach the caller.
            switch (mode)
            {
                case "HW"://指定高宽缩放（可能变形）                
                    maxWidth = newWidth;
                    maxHeight = newHeight;
                    break;
                case "W"://指定宽，高按比例
                    maxWidth = newWidth;
                    maxHeight = img.Height * maxWidth / img.Width;
                    break;
                case "H"://指定高，宽按比例
                    // 获得宽度
                    maxHeight = newHeight;
                    maxWidth = img.Width * maxHeight / img.Height;
                    break;
                default://指定高宽裁减（不变形）        
                    // 取得图片大小
                    maxWidth = img.Width;
                    maxHeight = img.Height;
                    break;
            }
            #endregion

            #region 缩小 保存图片
            // 创建新图位图
            Bitmap bitmap = new System.Drawing.Bitmap(maxWidth, maxHeight);
            // 创建作图画布
            Graphics graphic = System.Drawing.Graphics.FromImage(bitmap);
            // 设置压缩质量
            graphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            // 将原始图按照新图位图画布质量、大小另存
            graphic.DrawImage(img, new Rectangle(0, 0, maxWidth, maxHeight), new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);

            //保存
            string filename = Path.GetFileName(path).ToLower();

            // The output format follows the extension of the source path, not of newPath. The
            // checks run in order, so a name containing both '.jpg' and '.png' is saved as JPEG,
            // while '.tif' and unknown extensions fall to the BMP branch.
            if (filename.LastIndexOf(".jpg") != -1 || filename.LastIndexOf(".jpeg") != -1)
            {
                bitmap.Save(newPath, ImageFormat.Jpeg);
            }
            else if (filename.LastIndexOf(".png") != -1)
            {
                bitmap.Save(newPath, ImageFormat.Png);
            }
            else if (filename.LastIndexOf(".bmp") != -1)
            {
                bitmap.Save(newPath, ImageFormat.Bmp);
            }
            else if (filename.LastIndexOf(".gif") != -1)
            {
                bitmap.Save(newPath, ImageFormat.Gif);
            }
            else if (filename.LastIndexOf(".ico") != -1)
            {
                bitmap.Save(newPath, ImageFormat.Icon);
            }
            else if (filename.LastIndexOf(".tiff") != -1)
            {
                bitmap.Save(newPath, ImageFormat.Tiff);
            }
            else
            {
                bitmap.Save(newPath, ImageFormat.Bmp);
            }
            #endregion

            #region 释放资源
            // Disposing img also lifts the lock Image.FromFile holds on the source file.
            graphic.Dispose();
            bitmap.Dispose();
            img.Dispose();
            #endregion
        }
        #endregion

        #region 获取网络图片的流
        /// <summary>
        /// 获取网络图片的流
        /// </summary>
        /// <param name="path">图片路径</param>
        static public MemoryStream Http_Get_URLData_Stream(string path)
        {
            MemoryStream retVal = null;

            string filename = Path.GetFileName(path);

            int i = filename.IndexOf('@');
            if (i >= 0)
            {
                return retVal;
            }

            byte[] imgBytes = null;

            // RequestCommon.GetFileInfo fills imgBytes; a false result or null bytes leave the
            // return value null.
            bool b = RequestCommon.GetFileInfo(path, out imgBytes);

            if (b && imgBytes != null)
            {
                retVal = new MemoryStream();
                retVal.Write(imgBytes, 0, imgBytes.Length);
                // Rewinds the stream so Image.FromStream in
                // Get_ThumbnailImage_FixedWidthHeight_Cut reads from the first byte.
                retVal.Position = 0;
            }

            return retVal;
        }
        #endregion 获取网络图片的流
    }
}
