/*
 * Runs a Client for two frames and checks that the theme track and seven music files are in place.
 * A click at (300, 400) leaves Exit false; one at (150, 170) sets it.
 */
using System.IO;
using Xunit;

namespace SOTSF.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartPlaysTheThemeAndQuitButtonEndsTheGame()
		{
			Play.Init();
			Client GameClient = new Client(Play.Device);
			Play.Cursor(300, 400);
			Play.Frames(GameClient, 2);
			Assert.True(File.Exists("./Data/Music/BHURMA.SF"));
			Assert.Equal(7, Directory.GetFiles("./Data/Music/").Length);
			SoundManager Audio = Play.Get<SoundManager>(Play.Get<World>(GameClient, "GameWorld"), "Audio");
			Assert.Equal("./Data/Music/BHURMA.SF", Play.Get<AudioTrack>(Audio, "Music").Name);

			bool Exit = false;
			GameClient.LeftClick(ref Exit);
			Assert.False(Exit);
			// No frame is drawn between moving the cursor and this click.
			Play.Cursor(150, 170);
			GameClient.LeftClick(ref Exit);
			Assert.True(Exit);
		}
	}
}
