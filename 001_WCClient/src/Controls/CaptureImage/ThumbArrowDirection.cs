using WCClient.Resources;

namespace WCClient.Controls.CaptureImage
{
    /// <summary>
    /// LeftRight and UpDown allow movement along a whole axis, unlike the single-key values.
    /// </summary>
    public enum ThumbArrowDirection
    {
        /// <summary>
        /// 不移动
        /// </summary>
        None,
        /// <summary>
        /// 左方向键
        /// </summary>
        Left,
        /// <summary>
        /// 右方向建
        /// </summary>
        Right,
        /// <summary>
        /// 上方向键
        /// </summary>
        Up,
        /// <summary>
        /// 下方向键
        /// </summary>
        Down,
        /// <summary>
        /// 左右方向键左移动
        /// </summary>
        LeftRight,
        /// <summary>
        /// 上下方向键移动
        /// </summary>
        UpDown
    }
}
