/*
 * Channel modes 0 to 3 backed by uint, with NOT_SET 4 and MAX_INDICATOR 5 above them.
 */
namespace WCClient.Controls.SoundCapture.MP3
{
    public enum MpegMode : uint
    {
        STEREO = 0,
        JOINT_STEREO = 1,
        DUAL_CHANNEL = 2,
        MONO = 3,
        NOT_SET = 4,
        MAX_INDICATOR = 5
    }
}
