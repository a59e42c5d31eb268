using System;

namespace WCClient.Code.Common
{
    /// <summary>
    /// 音视频文件及 ffmpeg 读出的信息（VAEncoder.GetVideoInfo 填写）
    /// </summary>
    public class VAFile
    {
        public VAFile(string path)
        {
            Path = path;
        }

        public string Path;
        public bool infoGathered;
        public string RawInfo;
        public TimeSpan Duration;
        public double BitRate;
        public string RawAudioFormat;
        public string AudioFormat;
        public string RawVideoFormat;
        public string VideoFormat;
        public int Width;
        public int Height;
        public double FrameRate;
        public long TotalFrames;
        public double AudioBitRate;
        public double VideoBitRate;
    }

    /// <summary>
    /// 编码结果
    /// </summary>
    public class EncodedVA
    {
        public string EncodedVideoPath;
        public string ThumbnailPath;
        public string EncodingLog;
        public bool Success;
    }

    public class EncodeFinishedEventArgs : EventArgs
    {
        public EncodedVA EncodedVAInfo;
    }

    /// <summary>
    /// 常用的音频编码参数（ffmpeg）
    /// </summary>
    public static class QuickAudioEncodingCommands
    {
        public const string MP3128Kbps = "-y -acodec libmp3lame -ab 128k";
    }
}
