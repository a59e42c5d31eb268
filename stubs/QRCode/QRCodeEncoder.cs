// Stand-in for ThoughtWorks.QRCode (QRCodeEncoder of ThoughtWorks.QRCode.Codec): only the members the
// client calls. The encoding is handed on to the QRCoder package; Encode returns a System.Drawing.Bitmap.
using System.Drawing;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { ALPHA_NUMERIC, NUMERIC, BYTE }
        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;
        /// <summary>0 lets the encoder pick the smallest version that fits.</summary>
        public int QRCodeVersion { get; set; } = 7;
        /// <summary>Pixels per module.</summary>
        public int QRCodeScale { get; set; } = 4;

        public Bitmap Encode(string content)
        {
            QRCodeGenerator.ECCLevel level;
            switch (QRCodeErrorCorrect)
            {
                case ERROR_CORRECTION.L: level = QRCodeGenerator.ECCLevel.L; break;
                case ERROR_CORRECTION.Q: level = QRCodeGenerator.ECCLevel.Q; break;
                case ERROR_CORRECTION.H: level = QRCodeGenerator.ECCLevel.H; break;
                default: level = QRCodeGenerator.ECCLevel.M; break;
            }
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content ?? "", level, true, false,
                QRCodeGenerator.EciMode.Default, QRCodeVersion <= 0 ? -1 : QRCodeVersion))
            {
                return DrawModules(data, QRCodeScale < 1 ? 1 : QRCodeScale);
            }
        }

        private static Bitmap DrawModules(QRCodeData data, int scale)
        {
            var modules = data.ModuleMatrix;
            int size = modules.Count;
            Bitmap bmp = new Bitmap(size * scale, size * scale);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                        if (modules[y][x])
                            g.FillRectangle(Brushes.Black, x * scale, y * scale, scale, scale);
            }
            return bmp;
        }
    }
}
