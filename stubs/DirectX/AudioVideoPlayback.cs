// Stand-in for Managed DirectX 9 (AudioVideoPlayback.Audio), written for this project.
// Plays nothing: the length comes from the WAV header and the position follows a clock.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.AudioVideoPlayback
{
	public class Audio : IDisposable
	{
		private Stopwatch Clock = new Stopwatch();
		private double StartPosition;

		public double Duration { get; private set; }

		public Audio(string fileName, bool autoRun)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException("Audio file not found.", fileName);
			using (FileStream stream = File.OpenRead(fileName))
				Duration = ReadWaveDuration(stream);
			if (autoRun)
				Play();
		}

		// Seconds of sound in a RIFF/WAVE file: data chunk length / fmt byte rate.
		private static double ReadWaveDuration(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			if (stream.Length < 12 || ReadId(reader) != "RIFF")
				throw new InvalidDataException("Not a RIFF file.");
			reader.ReadUInt32();
			if (ReadId(reader) != "WAVE")
				throw new InvalidDataException("Not a WAVE file.");
			long byteRate = -1, dataLength = -1;
			while (stream.Length - stream.Position >= 8 && (byteRate < 0 || dataLength < 0))
			{
				string id = ReadId(reader);
				long size = reader.ReadUInt32();
				long next = stream.Position + size + (size & 1);
				if (id == "fmt " && size >= 16)
				{
					reader.ReadBytes(8);
					byteRate = reader.ReadUInt32();
				}
				else if (id == "data")
					dataLength = Math.Min(size, stream.Length - stream.Position);
				stream.Position = Math.Min(next, stream.Length);
			}
			if (byteRate <= 0 || dataLength < 0)
				throw new InvalidDataException("WAVE file has no usable fmt or data chunk.");
			return (double)dataLength / byteRate;
		}

		private static string ReadId(BinaryReader reader)
		{
			return Encoding.ASCII.GetString(reader.ReadBytes(4));
		}

		public bool Playing
		{
			get { return Clock.IsRunning && CurrentPosition < Duration; }
		}

		public double CurrentPosition
		{
			get
			{
				if (!Clock.IsRunning)
					return StartPosition;
				return Math.Min(StartPosition + Clock.Elapsed.TotalSeconds, Duration);
			}
			set
			{
				StartPosition = Math.Max(0, Math.Min(value, Duration));
				if (Clock.IsRunning)
					Clock.Restart();
			}
		}

		// At the end Play does not rewind: the position stays at Duration.
		public void Play()
		{
			if (!Clock.IsRunning)
				Clock.Restart();
		}

		public void Pause()
		{
			StartPosition = CurrentPosition;
			Clock.Reset();
		}

		public void Stop()
		{
			StartPosition = 0;
			Clock.Reset();
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
