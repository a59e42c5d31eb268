/*
 * Plays a sound file through the Win32 PlaySound function in winmm.dll. PlaySoundFile is the entry
 * point, and the constants are that function's flag bits, combined with bitwise OR.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WCClient.Code.Common
{
    /// <summary>
    /// 声音文件的播放类
    /// </summary>
    public class SoundPlayer
    {

        public const int SND_SYNC = 0x0000;
        public const int SND_ASYNC = 0x0001;
        public const int SND_NODEFAULT = 0x0002;
        public const int SND_MEMORY = 0x0004;
        public const int SND_LOOP = 0x0008;
        public const int SND_NOSTOP = 0x0010;
        public const int SND_NOWAIT = 0x00002000;
        public const int SND_ALIAS = 0x00010000;
        public const int SND_ALIAS_ID = 0x00110000;
        public const int SND_FILENAME = 0x00020000;
        public const int SND_RESOURCE = 0x00040004;

        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        public static extern int PlaySound(string pszSound, int hmod, int flags);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PlaySoundFile(string name)
        {
         
            // SND_FILENAME treats name as a file path, SND_ASYNC returns at once while playback
            // continues, and SND_NOWAIT gives up instead of waiting when the driver is busy; hmod
            // is 0 because no resource module is used.
            SoundPlayer.PlaySound(name, 0, SND_FILENAME | SND_NOWAIT | SND_ASYNC);
        }
    }
}
