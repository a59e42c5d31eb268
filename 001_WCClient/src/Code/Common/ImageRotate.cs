/*
 * Keeps a quarter-turn rotation and brightness, contrast and gamma settings, and applies them to a
 * GDI+ image. IncRotate and the three setters wrap or clamp their input, and they set a shared
 * change flag only when a stored value actually moves. HasChanged reports that flag and clears it.
 * apply first rotates the given image in place, then redraws it through a colour matrix and gamma
 * correction when any colour setting differs from its default. The static helpers at the end are
 * thin wrappers that cast object arguments to GDI+ types and call one member each.
 */
namespace WCClient.Code.Common {
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// image rotate.
    /// </summary>
    public class ImageRotate
    {
        /// <summary>
        /// Number of quarter turns clockwise, kept in 0 to 3; apply maps 1, 2 and 3 to 90, 180 and
        /// 270 degrees.
        /// </summary>
        private int _rotation;
        /// <summary>
        /// Set by IncRotate and the three setters, and cleared only by HasChanged.
        /// </summary>
        private bool _changed;
        private float _brightness;
        private float _contrast;
        private float _gamma;

        /// <summary>
        /// These defaults match the constructor values and the values the setters restore on a
        /// reset.
        /// </summary>
        public const float DEFAULT_BRIGH = 0f;
        public const float DEFAULT_CONTR = 1f;
        public const float DEFAULT_GAMMA = 1f;

        #region construct

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageRotate()
        {
            this._rotation = 0;
            this._brightness = 0f;
            this._contrast = 1f;
            this._gamma = 1f;
        }

        #endregion

        /// <summary>
        /// has changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasChanged()
        {
            // Reads and clears in one call, so after a change only the first caller sees true.
            bool flag = this._changed;
            this._changed = false;
            return flag;
        }

        /// <summary>
        /// inc rotate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IncRotate(int i)
        {
            // Previous value, kept to tell whether the step really changed the rotation.
            int num = this._rotation;
            this._rotation += i;
            // Any result below 0 becomes 3 and any above 3 becomes 0, so single steps wrap: from
            // 0, IncRotate(-1) gives 3, and from 3, IncRotate(1) gives 0.
            if (this._rotation < 0)
            {
                this._rotation = 3;
            }
            if (this._rotation > 3)
            {
                this._rotation = 0;
            }
            if (num != this._rotation)
            {
                this._changed = true;
            }
        }

        /// <summary>
        /// Applies the rotation and the colour adjustments to the image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Image apply(Image img)
        {
            // The same object is rotated and returned; RotateFlip changes the image in place, so
            // the caller's image is modified too.
            Image image = img;
            if (this._rotation == 1)
            {
                RotateFlipImage(image, RotateFlipType.Rotate90FlipNone);
            }
            if (this._rotation == 2)
            {
                RotateFlipImage(image, RotateFlipType.Rotate180FlipNone);
            }
            if (this._rotation == 3)
            {
                RotateFlipImage(image, RotateFlipType.Rotate270FlipNone);
            }
            // The redraw is skipped when all three settings are at their defaults, so an
            // unadjusted image only pays for the rotation.
            if (brigh != 0.0 || contr != 1.0 || gamma != 1.0)
            {
                Graphics graphics = (Graphics) CreateGraphics(image);
                try
                {
                    float num2 = this._brightness;
                    float num3 = this._contrast;
                    ImageAttributes attr = new ImageAttributes();
                    // The rows scale red, green and blue by the contrast and keep alpha, and the
                    // last row adds the brightness to each colour channel; with contrast 2 and
                    // brightness 0.1, a channel value of 0.3 becomes 0.3 × 2 + 0.1 = 0.7.
                    SetColorMatrix2(attr, new ColorMatrix(new float[][] { new float[] { num3, 0f, 0f, 0f, 0f }, new float[] { 0f, num3, 0f, 0f, 0f }, new float[] { 0f, 0f, num3, 0f, 0f }, new float[] { 0f, 0f, 0f, 1f, 0f }, new float[] { num2, num2, num2, 0f, 1f } }));
                    // Gamma is set on the same attributes, so GDI+ applies it together with the
                    // matrix during the draw.
                    SetImageGamma(attr, this._gamma);
                    // Draws at full size from pixel 0,0 over the whole source, using the
                    // dimensions after rotation.
                    DrawImageWithAttributes(graphics, img, new Rectangle(Point.Empty, GetImageSize(img)), 0, 0, GetImageWidth(img), GetImageHeight(img), GraphicsUnit.Pixel, attr);
                }
                finally
                {
                    // Disposed in finally so the Graphics is released even if drawing throws.
                    if (graphics != null)
                    {
                        DisposeObject(graphics);
                    }
                }
            }
            return image;
        }

        public double brigh {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._brightness;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                float num = this._brightness;
                // Exactly 9001.0 resets brightness to its default instead of being clamped.
                if (value == 9001.0)
                {
                    this._brightness = 0f;
                }
                else
                {
                    // Any other value is clamped to -0.99 through 0.99; for example, 1.5 is stored
                    // as 0.99 and -2 as -0.99.
                    this._brightness = (float) MinOf(MaxOf(value, -0.99), 0.99);
                }
                // The comparison happens after the float conversion, so a set that rounds to the
                // stored value does not mark a change.
                if (num != this._brightness)
                {
                    this._changed = true;
                }
            }
        }

        public double contr {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._contrast;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                float num = this._contrast;
                if (value == 9001.0)
                {
                    this._contrast = 1f;
                }
                else
                {
                    // Contrast is clamped to 0.01 through 10, so 0 becomes 0.01 and 25 becomes 10;
                    // 9001.0 resets it to 1 instead.
                    this._contrast = (float) MinOf(MaxOf(value, 0.01), 10.0);
                }
                if (num != this._contrast)
                {
                    this._changed = true;
                }
            }
        }

        public double gamma {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._gamma;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                float num = this._gamma;
                if (value == 9001.0)
                {
                    this._gamma = 1f;
                }
                else
                {
                    // Gamma uses the same range as contrast, 0.01 through 10, and 9001.0 resets it
                    // to 1.
                    this._gamma = (float) MinOf(MaxOf(value, 0.01), 10.0);
                }
                if (num != this._gamma)
                {
                    this._changed = true;
                }
            }
        }

        /// <summary>
        /// Each wrapper casts its object arguments to the GDI+ type it needs, so passing the wrong
        /// type throws InvalidCastException at the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RotateFlipImage(object a, RotateFlipType b)
        {
            ((Image) a).RotateFlip(b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateGraphics(object a)
        {
            return Graphics.FromImage((Image) a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetColorMatrix2(object a, object b)
        {
            ((ImageAttributes) a).SetColorMatrix((ColorMatrix) b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetImageGamma(object a, float b)
        {
            ((ImageAttributes) a).SetGamma(b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Size GetImageSize(object a)
        {
            return ((Image) a).Size;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetImageWidth(object a)
        {
            return ((Image) a).Width;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetImageHeight(object a)
        {
            return ((Image) a).Height;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DrawImageWithAttributes(object a, object b, Rectangle c, int d, int e, int f, int g, GraphicsUnit i, object k)
        {
            ((Graphics) a).DrawImage((Image) b, c, d, e, f, g, i, (ImageAttributes) k);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object a)
        {
            ((IDisposable) a).Dispose();
        }

        /// <summary>
        /// The setters call MinOf(MaxOf(value, low), high) to clamp a value into a range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double MaxOf(double a, double b)
        {
            return Math.Max(a, b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double MinOf(double a, double b)
        {
            return Math.Min(a, b);
        }
    }
}
