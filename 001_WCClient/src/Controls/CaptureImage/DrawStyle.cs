using System.Drawing;

namespace WCClient.Controls.CaptureImage
{
    /// <summary>
    /// None comes first, so a default DrawStyle draws nothing. Line comes last, so it did not
    /// renumber the earlier members.
    /// </summary>
    public enum DrawStyle
    {
        /// <summary>
        /// 不绘图
        /// </summary>
        None,
        /// <summary>
        /// 矩形
        /// </summary>
        Rectangle,
        /// <summary>
        /// 椭圆形
        /// </summary>
        Ellipse,
        /// <summary>
        /// 箭头
        /// </summary>
        Arrow,
        /// <summary>
        /// 文本
        /// </summary>
        Text,

        Line
    }
}
