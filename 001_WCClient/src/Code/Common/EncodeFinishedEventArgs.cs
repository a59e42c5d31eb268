/*
 * Declares the encode-finished event handler signature and enums that choose the form of post
 * data, results and cookies, and image positions.
 */
using System;

namespace WCClient.Code.Common
{
    public delegate void EncodeFinishedEventHandler(object sender, EncodeFinishedEventArgs e);
    public enum PostDataType { String, Byte, FilePath }
    public enum ResultType { String, Byte }
    public enum ResultCookieType { String, CookieCollection }
    public enum ImagePosition { LeftTop, LeftBottom, RightTop, RigthBottom, TopMiddle, BottomMiddle, Center }
}
