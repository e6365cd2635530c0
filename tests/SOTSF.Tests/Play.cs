using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Microsoft.DirectX.Direct3D;
using SOTSF;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SOTSF.Tests
{
	// Drives the game as Base does: one device, one sprite and font, frames of elapsed time, and
	// the real cursor (tests run under Xvfb). Private state is read only to see what a player sees.
	static class Play
	{
		public static readonly Device Device = new Device(0, DeviceType.Hardware, null, CreateFlags.SoftwareVertexProcessing, new PresentParameters());
		public static readonly Sprite Sprite = new Sprite(Device);
		public static readonly Microsoft.DirectX.Direct3D.Font Font = new Microsoft.DirectX.Direct3D.Font(Device, SystemFonts.DefaultFont);

		static Play()
		{
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		}

		public static void Init() { }

		public static void Cursor(int X, int Y)
		{
			System.Windows.Forms.Cursor.Position = new Point(X, Y);
		}

		public static void Frames(World GameWorld, int Count, float Seconds = 0.05f)
		{
			for (int i = 0; i < Count; i++)
				GameWorld.Draw(Sprite, Seconds, Font);
		}

		public static void Frames(Client GameClient, int Count, float Seconds = 0.05f)
		{
			for (int i = 0; i < Count; i++)
				GameClient.Draw(Sprite, Seconds, Font);
		}

		public static T Get<T>(object Owner, string Field)
		{
			return (T)Owner.GetType().GetField(Field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
		}
	}
}
