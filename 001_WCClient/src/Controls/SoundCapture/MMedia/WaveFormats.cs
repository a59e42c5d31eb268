/*
 * Wave format tags: 1 for integer PCM samples and 3 for IEEE float samples.
 */
namespace WCClient.Controls.SoundCapture.MMedia
{
    public enum WaveFormats
    {
        Pcm = 1,
        Float = 3
    }
}
