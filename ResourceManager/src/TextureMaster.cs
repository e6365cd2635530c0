/*
 * Loads images embedded as manifest resources in the executing assembly into Direct3D textures,
 * storing each in a caller-supplied Hashtable under a key cut from the resource name, and copies
 * embedded sound resources out to files under ./Data/Music/. Each static method first compares Key
 * with a fixed string and does nothing if it differs. Each picks resources by a substring of the
 * name; keys already in the table are kept, so a repeated call creates textures but adds none.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace ResourceManager
{
	public class TextureMaster
	{
		public TextureMaster()
		{

		}

		public static void LoadTileTextures(Microsoft.DirectX.Direct3D.Device device, Hashtable htTexture, string Key)
		{
			// Any other Key returns before touching the device or table.
			if (Key != "t3F1 15 pr0p3r1Y")
				return;

			Stream strm = null;
			Texture t = null;
			Assembly asmb = Assembly.GetExecutingAssembly();
			string[] sResource = asmb.GetManifestResourceNames();
			string sKey;
			foreach (string sFile in sResource)
			{
				if (sFile.IndexOf(".Tiles") > -1)
				{
					strm = asmb.GetManifestResourceStream(sFile);
					if (strm != null)
					{
						t = Texture.FromStream(device, strm, Usage.None, Pool.Managed);
						strm.Close();
						// Takes the text after ".Tiles.", e.g. "X.Tiles.grass.png" gives
						// "grass.png", then the next line drops four characters to give "grass",
						// which assumes a three-letter extension.
						sKey = sFile.Substring(sFile.IndexOf(".Tiles.") + 7);
						sKey = sKey.Substring(0, sKey.Length - 4);

						if (!htTexture.ContainsKey(sKey))
							htTexture.Add(sKey, t);
					}
				}
			}
		}

		public static void SoundOut(string Key)
		{
			if (Key != "t3F1 15 pr0p3r1Y")
				return;

			// The output folder is relative to the current working directory, not the executable.
			if (!Directory.Exists("./Data/Music/"))
				Directory.CreateDirectory("./Data/Music/");

			Stream strm = null;
			Assembly asmb = Assembly.GetExecutingAssembly();
			string[] sResource = asmb.GetManifestResourceNames();
			foreach (string sFile in sResource)
			{
				if (sFile.IndexOf(".Sound") > -1)
				{
					strm = asmb.GetManifestResourceStream(sFile);
					if (strm != null)
					{						
						// The file name keeps its extension, e.g. "X.Sound.theme.wav" becomes
						// "theme.wav".
						string sFileOut = sFile.Substring(sFile.IndexOf(".Sound.") + 7);
						// FileMode.Create overwrites an existing file of the same name.
						FileStream fsout = new FileStream("./Data/Music/" + sFileOut, FileMode.Create, FileAccess.Write);
						int chunkSize = 256;
						byte[] bytes = new byte[chunkSize];
						// Copies 256 bytes at a time until Read returns zero at the end of the
						// resource.
						int bytesRead = strm.Read(bytes, 0, chunkSize);
						while (bytesRead > 0)
						{
							fsout.Write(bytes, 0, bytesRead);
							bytesRead = strm.Read(bytes, 0, chunkSize);
						}

						strm.Close();
						fsout.Close();
					}
				}
			}
		}

		public static void LoadGUI(Microsoft.DirectX.Direct3D.Device device, Hashtable htTexture, string Key)
		{
			if (Key != "t3F1 15 pr0p3r1Y")
				return;

			Stream strm = null;
			Texture t = null;
			Assembly asmb = Assembly.GetExecutingAssembly();
			string[] sResource = asmb.GetManifestResourceNames();
			string sKey;
			foreach (string sFile in sResource)
			{
				if (sFile.IndexOf(".GUI") > -1)
				{
					strm = asmb.GetManifestResourceStream(sFile);
					if (strm != null)
					{						
						t = Texture.FromStream(device, strm, Usage.None, Pool.Managed);
						strm.Close();
						// Cuts from "GUI_" onward, so "X.GUI.GUI_Button.png" gives
						// "GUI_Button.png", then "Button.png", then "Button".
						sKey = sFile.Substring(sFile.IndexOf("GUI_"));
						sKey = sKey.Substring(4);
												
						sKey = sKey.Substring(0, sKey.Length - 4);

						if (!htTexture.ContainsKey(sKey))
							htTexture.Add(sKey, t);
					}
				}
			}
		}

		public static void LoadMisc(Microsoft.DirectX.Direct3D.Device device, Hashtable htTexture, string Key) 
		{
			if (Key != "t3F1 15 pr0p3r1Y")
				return;

			Stream strm = null;
			Texture t = null;
			Assembly asmb = Assembly.GetExecutingAssembly();
			string[] sResource = asmb.GetManifestResourceNames();
			string sKey;
			foreach (string sFile in sResource)
			{
				if (sFile.IndexOf(".Misc") > -1)
				{
					strm = asmb.GetManifestResourceStream(sFile);
					if (strm != null)
					{
						// Zero width and height take the image's own size, with one mip level,
						// DXT5 compression and a zero color key.
						t = TextureLoader.FromStream(device, strm, 0, 0, 1, 
							Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0x0);
						strm.Close();
						// The key starts at a fixed offset of 21 characters, so it depends on the
						// resource name prefix having exactly that length.
						sKey = sFile.Substring(21);
						sKey = sKey.Substring(0, sKey.Length - 4);

						if (!htTexture.ContainsKey(sKey))
							htTexture.Add(sKey, t);
					}
				}
			}
		}

		public static void LoadObjects(Microsoft.DirectX.Direct3D.Device device, Hashtable htTexture, string Key) 
		{
			if (Key != "t3F1 15 pr0p3r1Y")
				return;

			Stream strm = null;
			Texture t = null;
			Assembly asmb = Assembly.GetExecutingAssembly();
			string[] sResource = asmb.GetManifestResourceNames();
			string sKey;
			foreach (string sFile in sResource)
			{
				if (sFile.IndexOf(".Objects") > -1)
				{
					strm = asmb.GetManifestResourceStream(sFile);
					if (strm != null)
					{
						t = TextureLoader.FromStream(device, strm, 0, 0, 1, 
							Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0x0);
						strm.Close();
						// Same scheme as the Misc loader but with an offset of 24 characters.
						sKey = sFile.Substring(24);
						sKey = sKey.Substring(0, sKey.Length - 4);

						if (!htTexture.ContainsKey(sKey))
							htTexture.Add(sKey, t);
					}
				}
			}
		}
	}
}
