// Stand-in for Managed DirectX 9 (Direct3D and D3DX: device, textures, sprite, font), written for this project.
// Nothing is drawn; textures only learn their size from the image data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware = 1 }
	[Flags] public enum CreateFlags { PureDevice = 0x10, SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }
	public enum SwapEffect { Discard = 1 }
	public enum Format { Unknown = 0, X8R8G8B8 = 22, Dxt5 = 0x35545844 }
	public enum DepthFormat { D16 = 80 }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	[Flags] public enum SpriteFlags { AlphaBlend = 16 }
	public enum Usage { None = 0 }
	public enum Pool { Managed = 1 }
	public enum Filter { None = 1 }
	public enum TextureFilter { Linear = 2, Anisotropic = 3 }
	[Flags] public enum DrawTextFormat { Center = 0x1, WordBreak = 0x10, ExpandTabs = 0x40, NoClip = 0x100 }

	public class PresentParameters
	{
		public SwapEffect SwapEffect;
		public Format BackBufferFormat;
		public int BackBufferCount, BackBufferWidth, BackBufferHeight;
		public DepthFormat AutoDepthStencilFormat;
		public bool EnableAutoDepthStencil;
	}

	// A software stand-in: every capability is off.
	public struct DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight { get; }
		public bool SupportsPureDevice { get; }
	}

	public struct VertexProcessingCaps
	{
		public bool SupportsDirectionalLights { get; }
	}

	public struct FilterCaps
	{
		public bool SupportsMinifyAnisotropic { get; }
		public bool SupportsMinifyLinear { get; }
		public bool SupportsMagnifyAnisotropic { get; }
		public bool SupportsMagnifyLinear { get; }
	}

	public struct Caps
	{
		public DeviceCaps DeviceCaps { get; }
		public VertexProcessingCaps VertexProcessingCaps { get; }
		public FilterCaps TextureFilterCaps { get; }
		public int MaxActiveLights { get; }
	}

	public struct DisplayMode
	{
		public Format Format;
	}

	public class AdapterInformation
	{
		public int Adapter { get; internal set; }
		/// <summary>
		/// The format is fixed at X8R8G8B8 in this stub, whereas Managed DirectX reports the
		/// desktop's actual display format.
		/// </summary>
		public DisplayMode CurrentDisplayMode { get { DisplayMode d; d.Format = Format.X8R8G8B8; return d; } }
	}

	public class AdapterListCollection
	{
		private AdapterInformation Only = new AdapterInformation();

		public AdapterInformation Default { get { return Only; } }
		public AdapterInformation this[int index]
		{
			// In this stub every index gives the same single adapter, unlike Managed DirectX,
			// which has one entry per installed adapter.
			get { return Only; }
		}
	}

	public static class Manager
	{
		public static AdapterListCollection Adapters { get; } = new AdapterListCollection();

		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			return new Caps();
		}
	}

	public class Light
	{
		public System.Drawing.Color Ambient;
		public bool Enabled;
	}

	public class SamplerStateManager
	{
		public TextureFilter MinFilter, MagFilter;
	}

	public class RenderStateManager
	{
		public bool Lighting;
		public System.Drawing.Color Ambient;
	}

	// Numbered states (lights, samplers), made on first use.
	public class StateCollection<T> where T : new()
	{
		private Dictionary<int, T> Items = new Dictionary<int, T>();

		public T this[int index]
		{
			get
			{
				T item;
				if (!Items.TryGetValue(index, out item))
					Items[index] = item = new T();
				return item;
			}
		}
	}

	public class Device
	{
		/// <summary>
		/// This stub never raises the event; in Managed DirectX it fires after the device has been
		/// reset.
		/// </summary>
		public event EventHandler DeviceReset;

		public RenderStateManager RenderState { get; } = new RenderStateManager();
		public StateCollection<Light> Lights { get; } = new StateCollection<Light>();
		public StateCollection<SamplerStateManager> SamplerState { get; } = new StateCollection<SamplerStateManager>();

		// renderWindow may be null: nothing is ever shown.
		public Device(int adapter, DeviceType deviceType, System.Windows.Forms.Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters) { }

		public Caps DeviceCaps { get { return Manager.GetDeviceCaps(0, DeviceType.Hardware); } }

		public void Clear(ClearFlags flags, System.Drawing.Color color, float zdepth, int stencil) { }
		public void BeginScene() { }
		public void EndScene() { }
		// Like the default presentation interval, a frame is shown at the next 60 Hz refresh.
		private System.Diagnostics.Stopwatch Refresh = System.Diagnostics.Stopwatch.StartNew();

		public void Present()
		{
			long Wait = 16 - Refresh.ElapsedMilliseconds;
			if (Wait > 0)
				System.Threading.Thread.Sleep((int)Wait);
			Refresh.Restart();
		}
	}

	public struct SurfaceDescription
	{
		public int Width, Height;
	}

	public class Surface : IDisposable
	{
		public SurfaceDescription Description { get; internal set; }
		public void Dispose() { }
	}

	public class Texture
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		internal Texture(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public static Texture FromStream(Device device, Stream stream, Usage usage, Pool pool)
		{
			return TextureLoader.FromStream(device, stream, 0, 0, 1, usage, Format.Unknown, pool, Filter.None, Filter.None, 0);
		}

		public Surface GetSurfaceLevel(int level)
		{
			// Here every level has the full texture size, whereas in Direct3D each mip level is
			// half the size of the one above it.
			SurfaceDescription d;
			d.Width = Width;
			d.Height = Height;
			return new Surface { Description = d };
		}
	}

	public static class TextureLoader
	{
		public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
		{
			if (!File.Exists(srcFile))
				throw new FileNotFoundException("Texture file not found.", srcFile);
			using (FileStream stream = File.OpenRead(srcFile))
				return FromStream(device, stream, width, height, mipLevels, usage, format, pool, filter, mipFilter, colorKey);
		}

		// Width or height 0 takes the image's own size. The kind of image is told by its first bytes.
		public static Texture FromStream(Device device, Stream stream, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			MemoryStream data = new MemoryStream();
			stream.CopyTo(data);
			byte[] bytes = data.ToArray();
			int fileWidth, fileHeight;
			if (bytes.Length >= 4 && Encoding.ASCII.GetString(bytes, 0, 4) == "DDS ")
			{
				if (bytes.Length < 20)
					throw new InvalidDataException("DDS header is cut short.");
				fileHeight = (int)BitConverter.ToUInt32(bytes, 12);
				fileWidth = (int)BitConverter.ToUInt32(bytes, 16);
				if (fileWidth <= 0 || fileHeight <= 0)
					throw new InvalidDataException("DDS header has no size.");
			}
			else
			{
				try
				{
					data.Position = 0;
					using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(data))
					{
						fileWidth = image.Width;
						fileHeight = image.Height;
					}
				}
				catch (Exception e) when (e is ArgumentException || e is OutOfMemoryException)
				{
					throw new InvalidDataException("Image data cannot be read.", e);
				}
			}
			// The stub keeps the size exactly as asked or as read from the file; D3DX, given 0,
			// rounds the file's size up to a power of two by default.
			return new Texture(width > 0 ? width : fileWidth, height > 0 ? height : fileHeight);
		}
	}

	public class Sprite
	{
		public Matrix Transform { get; set; } = Matrix.Identity;

		public Sprite(Device device) { }
		public void Begin(SpriteFlags flags) { }
		public void End() { }
		public void Draw(Texture srcTexture, System.Drawing.Rectangle srcRectangle, Vector3 center, Vector3 position, System.Drawing.Color color) { }
	}

	public class Font
	{
		public Font(Device device, System.Drawing.Font font) { }

		public int DrawText(Sprite sprite, string text, System.Drawing.Rectangle rect, DrawTextFormat format, System.Drawing.Color color)
		{
			// This stub draws nothing and returns 0, whereas D3DX returns the height of the drawn
			// text in pixels.
			return 0;
		}
	}
}
