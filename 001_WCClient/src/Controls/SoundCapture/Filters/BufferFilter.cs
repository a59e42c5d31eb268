using System;
using System.Linq;
using System.IO;

namespace WCClient.Controls.SoundCapture.Filters
{
	/// <summary>
	/// A filter intended to operate on a buffer temporarily stored in a stream for batch processing
	/// </summary>
	public abstract class BufferFilter : SoundFilter,IDisposable
	{
		string bufferFilename;
		FileStream bufferStream;
		
		/// <summary>
		/// Actual filter code that is triggered when the filter is applied
		/// </summary>
		/// <param name="input">Stream to read input from</param>
		/// <param name="output">Stream to write output to</param>
		protected abstract void RewriteData(BinaryReader input, BinaryWriter output);

		/// <summary>
		/// Give child filters direct access to the buffer
		/// </summary>
		public override Stream Input
		{
			get
			{
				// If there is no input yet, assign the buffer
				if (base.Input == null)
				{
					// Created on first access and used as the input, so captured audio collects in
					// the temporary file until streaming stops.
					base.Input = EnsureBufferExists();
				}
				return base.Input;
			}
		}

		/// <summary>
		/// Rewrites the data once it is complete
		/// </summary>
		public override void OnStreamingStoppedSuspended(SoundStreamingStatus streamingStatus)
		{
			try
			{
				base.OnStreamingStoppedSuspended(streamingStatus);

				// If nothing was captured, this creates an empty buffer and RewriteData reads no
				// data.
				BinaryReader br = new BinaryReader(EnsureBufferExists());
				BinaryWriter wr = new BinaryWriter(Output);
				// Set position to beginning so we can read the whole buffer
				EnsureBufferExists().Position = 0;
				RewriteData(br, wr);
				wr.Flush();
			}
			finally
			{
				// Runs even if RewriteData throws, so the temporary file is removed after every
				// stop or suspension.
				CleanupBuffer();
			}
		}

		/// <summary>
		/// If there is no temporary file yet, create one and assigns a temporary stream to it
		/// </summary>
		private FileStream EnsureBufferExists()
		{
			if (bufferStream == null)
			{
				bufferFilename = Path.GetTempFileName();
				bufferStream = new FileStream(bufferFilename, FileMode.Create, FileAccess.ReadWrite);
			}
			return bufferStream;
		}
		/// <summary>
		/// Cleans-up the buffer and the buffer file
		/// </summary>
		void CleanupBuffer()
		{
			// Clearing Input makes the next access create a new temporary file for the next
			// recording.
			Input = null;

			if (bufferStream != null)
			{
				bufferStream.SetLength(0);
				bufferStream.Close();
			}

			bufferStream = null;

			if (bufferFilename != null && File.Exists(bufferFilename))
			{
				File.Delete(bufferFilename);
			}
		}

		/// <summary>
		/// Disposes this filter
		/// </summary>
		public void Dispose()
		{
			CleanupBuffer();
		}
	}
}
