/*
 * Hosts the game in a borderless 1024x768 window that renders with Direct3D. Main hides the
 * cursor, builds the form, and calls InitializeApplication to create the device, font, text sprite
 * and Client before the message loop starts. OnPaint then draws a frame and calls Invalidate, so
 * frames keep coming until the Client sets ExitGame through the reference passed to LeftClick.
 * Mouse and Escape input goes to the Client. Every exit path removes the registered font and
 * deletes ./Data/Music/.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using System.IO;
using Microsoft.DirectX.AudioVideoPlayback;

using System.Runtime.InteropServices;
using System.Drawing.Text;

namespace SOTSF
{
	/// <summary>
	/// Summary description for Base.
	/// </summary>
	public class Base : System.Windows.Forms.Form
	{
		public const int ScreenWidth = 1024;
		public const int ScreenHeight = 768;

		public const float GameVersion = 0.0f;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// TotalElapsed and TotalFrames count over a one-second window, and FPS keeps the frame
		/// count of the last completed window.
		/// </summary>
		private double TotalElapsed = 0.0f;
		private int TotalFrames = 0;
		private int FPS = 0;
		private Microsoft.DirectX.Direct3D.Device device = null;
		private Microsoft.DirectX.Direct3D.Font ClientFont = null;
		private float ElapsedTime = 0.0f;
		private System.Collections.ArrayList TextEvents = new System.Collections.ArrayList();
		private Microsoft.DirectX.Direct3D.Sprite sprite;
		private Client GameClient;

		/// <summary>
		/// Set by the Client through the ref argument of LeftClick, then read by OnPaint on the
		/// next frame to start shutdown.
		/// </summary>
		private bool ExitGame = false;
		/// <summary>
		/// Set on a right-button press and cleared on any release. WinForms raises DoubleClick
		/// after the second press and before its release, so this tells OnDoubleClick whether that
		/// press was the right button.
		/// </summary>
		private bool _RightDown = false;
		private bool _Loaded = false;
		/// <summary>
		/// Holds the font file so that its first family can build the GDI font that the Direct3D
		/// font wraps.
		/// </summary>
		PrivateFontCollection pfc = new PrivateFontCollection();

		#region FontResources
		/// <summary>
		/// gdi32 font registration. Every AddFontResource call here is matched by
		/// RemoveFontResource on the exit paths.
		/// </summary>
		[DllImport("gdi32")]
		public static extern int AddFontResource(string lpFileName);
		[DllImport("gdi32")]
		public static extern int RemoveFontResource(string lpFileName);
		#endregion

public Base()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// Base
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(ScreenWidth,ScreenHeight);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Base";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Base_Closing);
		}
     
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The same cleanup runs after Run returns, in the catch, and again after both. The
			// Exists check stops a later Directory.Delete from throwing once the folder is gone.
			try
			{
				System.Windows.Forms.Cursor.Hide();
				using(Base frm = new Base())
				{
					// Must come before Run, because OnPaint and the input overrides use device and
					// GameClient.
					frm.InitializeApplication();
					System.Windows.Forms.Application.Run(frm);

					RemoveFontResource("./lastninja.ttf");
					if (System.IO.Directory.Exists("./Data/Music/"))
						Directory.Delete("./Data/Music/", true);
				}
			}
			catch
			{
				RemoveFontResource("./lastninja.ttf");
				if (System.IO.Directory.Exists("./Data/Music/"))
					Directory.Delete("./Data/Music/", true);
			}
					
			RemoveFontResource("./lastninja.ttf");
			if (System.IO.Directory.Exists("./Data/Music/"))
				Directory.Delete("./Data/Music/", true);
			System.Windows.Forms.Cursor.Show();
		}

		private void InitializeApplication()
		{
			// Opaque with AllPaintingInWmPaint stops WinForms from erasing the background, which
			// would otherwise paint over the Direct3D frame.
			SetStyle(ControlStyles.AllPaintingInWmPaint
					| ControlStyles.Opaque,true);
			// Setup presentation parameters
			PresentParameters presentParams = new PresentParameters();
			presentParams.SwapEffect = SwapEffect.Discard;
			// The back buffer takes the first adapter's current display format and the fixed
			// 1024x768 size.
			presentParams.BackBufferFormat = Manager.Adapters[0].CurrentDisplayMode.Format;
			presentParams.BackBufferCount = 1;
			presentParams.BackBufferWidth = Base.ScreenWidth;
			presentParams.BackBufferHeight = Base.ScreenHeight;

			presentParams.AutoDepthStencilFormat = DepthFormat.D16;
			presentParams.EnableAutoDepthStencil = true;
			
			int adapter = Manager.Adapters.Default.Adapter;
			// Uses software vertex processing unless the hardware reports transform and lighting.
			// PureDevice is added whenever the caps report it.
			CreateFlags flags = CreateFlags.SoftwareVertexProcessing;
			Caps devCaps = Manager.GetDeviceCaps(adapter,DeviceType.Hardware);
			if(devCaps.DeviceCaps.SupportsHardwareTransformAndLight)
			{
				flags = CreateFlags.HardwareVertexProcessing;
			}
			if(devCaps.DeviceCaps.SupportsPureDevice)
			{
				flags |= CreateFlags.PureDevice;
			}
			device = new Microsoft.DirectX.Direct3D.Device(adapter,
				DeviceType.Hardware
				,this
				,flags
				,presentParams);
			// The handler is also called directly once, because a reset discards render and
			// sampler states and the new device needs them too.
			device.DeviceReset += new System.EventHandler(this.OnDeviceReset);
			OnDeviceReset(device,null);

			// Load the client font.
			AddFontResource("./lastninja.ttf");
			pfc.AddFontFile("./lastninja.ttf");
			ClientFont = new Microsoft.DirectX.Direct3D.Font(device,new System.Drawing.Font(pfc.Families[0],10,FontStyle.Regular));
			
			// Text Sprite.
			sprite = new Microsoft.DirectX.Direct3D.Sprite(device);

			// Initiate the client.
			GameClient = new Client(device);
			_Loaded = true;
		}

		/// <summary>
		/// Turns fixed-function lighting off. For the min and mag filters it picks anisotropic
		/// where supported, otherwise linear; if neither is supported the filter stays at the
		/// device default.
		/// </summary>
		private void OnDeviceReset(object sender, EventArgs e)
		{
			Device localDevice = (Device)sender;
			localDevice.RenderState.Lighting = false;
			if(localDevice.DeviceCaps.VertexProcessingCaps.SupportsDirectionalLights)
			{
				if(localDevice.DeviceCaps.MaxActiveLights > 1)
				{
					localDevice.Lights[0].Ambient = Color.White;
					localDevice.Lights[0].Enabled = true;
				}
				else
				{
					localDevice.RenderState.Ambient = Color.White;
				}
			}

			if(localDevice.DeviceCaps.TextureFilterCaps.SupportsMinifyAnisotropic)
			{
				localDevice.SamplerState[0].MinFilter = TextureFilter.Anisotropic;
			}
			else if(localDevice.DeviceCaps.TextureFilterCaps.SupportsMinifyLinear)
			{
				localDevice.SamplerState[0].MinFilter = TextureFilter.Linear;
			}

			if(localDevice.DeviceCaps.TextureFilterCaps.SupportsMagnifyAnisotropic)
			{
				localDevice.SamplerState[0].MagFilter = TextureFilter.Anisotropic;
			}
			else if(localDevice.DeviceCaps.TextureFilterCaps.SupportsMagnifyLinear)
			{
				localDevice.SamplerState[0].MagFilter = TextureFilter.Linear;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// ExitGame is passed by reference so the Client can ask for shutdown.
			if(e.Button == MouseButtons.Left)
				GameClient.LeftClick(ref ExitGame);
			else if(e.Button == MouseButtons.Right)
			{
				GameClient.RightClick();
				_RightDown = true;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			_RightDown = false;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Escape)
			{
				GameClient.EscapeKey();
			}
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			if(_RightDown)
				GameClient.DoubleRightClick();
		}

		/// <summary>
		/// Invalidate at the end of each frame queues the next paint, which makes this the render
		/// loop. All exceptions are swallowed.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{           
			// Render our frame
			try
			{
				if (!ExitGame)
				{
					device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
					device.BeginScene();
					OnFrameUpdate();
					device.EndScene();
					device.Present();

					// Show the frame on the scree.
					Invalidate();
				}
				else
				{
					RemoveFontResource("./lastninja.ttf");
					if (System.IO.Directory.Exists("./Data/Music/"))
						Directory.Delete("./Data/Music/", true);
					Close();
				}
			}
			catch{}
		}

		/// <summary>
		/// ElapsedTime is the time in seconds since the previous call. At about 0.0167 s per frame,
		/// TotalElapsed passes 1.0 after roughly 60 frames, so FPS becomes 60 and both counters
		/// restart. Any time over one second is dropped.
		/// </summary>
		private void OnFrameUpdate()
		{
			// Increment main loop iterators.	
			ElapsedTime = DXUtil.Timer(DirectXTimer.GetElapsedTime);
			TotalElapsed += ElapsedTime;
			++TotalFrames;

			// If we've passed a second, update frames per second.
			if(TotalElapsed >= 1.0f)
			{
				FPS = TotalFrames;

				TotalElapsed = 0.0f;
				TotalFrames = 0;
			}
			// Draw the game client.
			GameClient.Draw(sprite, ElapsedTime, ClientFont);

			// Draw FPS.
			Draw2DText("FPS: " + FPS.ToString(),758,1012,Color.White);

			// Render info committed by the match, if not finished, keep rendering.
			for(int i = 0; i < GameClient.TextEvents.Count; i++)
			{
				// When Draw returns false the event is removed, and i-- keeps the index on the
				// element that moved into its slot.
				if(!((TextEvent)GameClient.TextEvents[i]).Draw(ElapsedTime, ClientFont,GameClient.ViewOffset))
				{
					// Stop drawing this text.
					GameClient.TextEvents.RemoveAt(i--);
				}
			}
		}

		/// <summary>
		/// The rectangle runs from (x, y) across the whole form size. NoClip means text is not cut
		/// at its edges.
		/// </summary>
		public void Draw2DText(string text, int x, int y, Color c)
		{
			// Draw 2D text over match play screen.
			ClientFont.DrawText(null, text, new Rectangle(x,y,this.Width,this.Height), DrawTextFormat.NoClip|DrawTextFormat.WordBreak|DrawTextFormat.ExpandTabs, c);
			
		}

		/// <summary>
		/// Does the same cleanup when the window closes by any other route.
		/// </summary>
		private void Base_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			RemoveFontResource("./lastninja.ttf");
			if (System.IO.Directory.Exists("./Data/Music/"))
				Directory.Delete("./Data/Music/", true);
		}
	}
}
