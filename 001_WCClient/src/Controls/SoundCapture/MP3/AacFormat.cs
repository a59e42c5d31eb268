/*
 * Defines a packed AAC format record whose sample rate, mode, bitrate and encoding method sit at
 * fixed byte positions.
 */
using System;
using System.Runtime.InteropServices;

namespace WCClient.Controls.SoundCapture.MP3
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    [Serializable]
    public struct AacFormat
    {
        [FieldOffset(0)]
        public uint dwSampleRate;

        [FieldOffset(4)]
        public byte byMode;

        /// <summary>
        /// Starts at byte 5 without alignment; the fields fill bytes 0 to 7, so the record is eight
        /// bytes long.
        /// </summary>
        [FieldOffset(5)]
        public ushort wBitrate;

        [FieldOffset(7)]
        public byte byEncodingMethod;
    }
}
