/*
 * Rescales PCM audio so its loudest sample reaches full scale. RewriteData picks a routine by bit
 * depth. Each routine reads the whole input once to find the peak distance from silence, seeks
 * back to the start, then writes every sample scaled by that peak, so the input stream must be
 * seekable and report its Length.
 */
using System;
using System.IO;

using WCClient.Controls.SoundCapture.Formats;

namespace WCClient.Controls.SoundCapture.Filters
{
	/// <summary>
	/// Sound (audio) filter which normalizes the volume of the input Pcm (wave) data into the output sound.
	/// </summary>
	public class PcmNormalizerFilter : BufferFilter
	{
		public override Type RequiredInputFormatType => typeof (PcmSoundFormat);

		/// <summary>
		/// Only sample amplitudes change, so the output keeps the input's format.
		/// </summary>
		public override ISoundFormat OutputFormat => InputFormat;

		protected override void RewriteData(BinaryReader input, BinaryWriter output)
		{
			var format = (PcmSoundFormat) InputFormat;
			var bitsPerSample = format.BitsPerSample;

			switch (bitsPerSample)
			{
				case 8:
					RewriteDataEightBits(input, output);
					break;
				case 16:
					RewriteDataSixteenBits(input, output);
					break;
				default:
					throw new ArgumentException("Cannot normalize audio formats with " + bitsPerSample +
					                            " bits per sample.");
			}
		}

		private void RewriteDataEightBits(BinaryReader input, BinaryWriter output)
		{
			var inputStream = input.BaseStream;
			long length = inputStream.Length;

			var max = 0;
			long i;
			byte b;
			for (i = 0; i < length; i++)
			{
				// 8-bit PCM is unsigned with silence at 128, so the peak is the largest distance
				// from 128.
				if (Math.Abs((b = input.ReadByte()) - 128) > max)
					max = Math.Abs(b - 128);
			}

			// Rewinds so the scaling pass reads the same samples again.
			inputStream.Seek(0, SeekOrigin.Begin);

			// Silent input writes the midpoint and avoids dividing by zero.
			if (max == 0)
			{
				for (i = 0; i < length; i++)
					output.Write((byte) 128);
				return;
			}

			for (i = 0; i < length; i++)
			{
				var selectedByte = input.ReadByte();
				// Example: peak deviation 64, sample 160 gives 128 + 127*32/64 = 191.
				output.Write((byte) (128 + 127 * (selectedByte - 128) / max));
			}
		}

		private void RewriteDataSixteenBits(BinaryReader input, BinaryWriter output)
		{
			var inputStream = input.BaseStream;
			// Counts 16-bit samples, so a trailing odd byte is not read.
			long length = inputStream.Length/2;

			var max = 0;
			long i;
			short shortValue;
			for (i = 0; i < length; i++)
			{
				// Negation happens in int, so -32768 yields a peak of 32768 without overflow.
				if ((shortValue = input.ReadInt16()) > max)
					max = shortValue;
				else if (-shortValue > max)
					max = -shortValue;
			}

			inputStream.Seek(0, SeekOrigin.Begin);

			if (max == 0)
			{
				for (i = 0; i < length; i++)
					output.Write((short) 0);
				return;
			}

			for (i = 0; i < length; i++)
			{
				// The product is computed in int before dividing. Example: peak 16384, sample
				// -8192 gives 32767*-8192/16384 = -16383 after truncation.
				var selectedShort = (short) (short.MaxValue*input.ReadInt16()/max);
				output.Write(selectedShort);
			}
		}
	}
}
