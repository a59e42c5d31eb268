/*
 * Compresses PCM audio into MP3. A new Mp3Writer is created on each start or resume and writes to
 * the filter's Output, using the input's sample rate, bit depth and channel count with the
 * selected bit rate. Each chunk raised by the input stream's ChunkWritten event is passed to that
 * writer. Stopping or suspending closes the writer and releases it.
 */
using System;
using System.IO;

using WCClient.Controls.SoundCapture.Formats;
using WCClient.Controls.SoundCapture.MMedia;
using WCClient.Controls.SoundCapture.MP3;

namespace WCClient.Controls.SoundCapture.Filters
{
	/// <summary>
	/// Sound (audio) filter which compresses the input Pcm (wave) data into the MP3-encoded output sound.
	/// </summary>
	public class Mp3CompressingFilter : SoundFilter
	{
		private InputSplittingStream _inputStream;
		private Mp3Writer _mp3Writer;

		public Mp3BitRate Mp3BitRate { get; set; }

		public override Type RequiredInputFormatType => typeof (PcmSoundFormat);

		public override Stream Input => _inputStream;

		/// <summary>
		/// A new format object is built on each read, so a changed Mp3BitRate applies at the next
		/// start or resume.
		/// </summary>
		public override ISoundFormat OutputFormat
			=> new Mp3SoundFormat(Mp3BitRate, (PcmSoundFormat) InputFormat);

		private CWaveFormat CreateWaveFormat()
		{
			var inputWaveFormat = (PcmSoundFormat) InputFormat;
			return new CWaveFormat(inputWaveFormat.SampleRate, inputWaveFormat.BitsPerSample, inputWaveFormat.Channels);
		}

		public override void OnStreamingStartedResumed()
		{
			base.OnStreamingStartedResumed();

			var waveFormat = CreateWaveFormat();
			var mp3OutputFormat = (Mp3SoundFormat) OutputFormat;

			_mp3Writer = new Mp3Writer(Output, waveFormat,
				new BE_CONFIG(waveFormat, (uint) mp3OutputFormat.BitRate, LAME_QUALITY_PRESET.LQP_NORMAL_QUALITY),
				false);
		}

		private void _inputStream_ChunkWritten(object sender, InputSplittingStream.ChunkWrittenEventArgs e)
		{
			// The whole chunk is written at once. _mp3Writer is non-null only between a start or
			// resume and the following stop or suspend.
			_mp3Writer.Write(e.Chunk, 0, e.Chunk.Length);
		}

		public override void OnStreamingStoppedSuspended(SoundStreamingStatus streamingStatus)
		{
			base.OnStreamingStoppedSuspended(streamingStatus);

			var mp3WriterExists = _mp3Writer != null;

			if (!mp3WriterExists)
				return;

			// Clearing the field makes a repeated stop return early and lets a later resume create
			// a fresh writer.
			_mp3Writer.Close();
			_mp3Writer = null;
		}
	}
}
