
/*
 * Exposes a sound format as two read-only strings: a class name and a description.
 */
namespace WCClient.Controls.SoundCapture.Formats
{
    public interface ISoundFormat
    {
        string FormatClassName { get; }
        string Description { get; }
    }
}
