using System;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
	/// <summary>
	/// Represents a graphical item that can be moved, scaled, and otherwise edited.
	/// </summary>
	public class GraphicsSprite
	{
		/// <summary>
		/// _Position holds the centre of the draw rectangle. The X and Y properties convert between
		/// that centre and the top-left corner.
		/// </summary>
		private System.Drawing.Rectangle _TextureRect;
		private System.Drawing.RectangleF _DrawRect;
		private Vector3 _Base;
		private Vector3 _Position;
		private Vector3 _Center;
		private Vector3 _Scale;
		private float _Rotate;
		private System.Drawing.Color _DrawColor;
		private bool _TextureSet;
		private string _TextureName;
		private ArrayList ColorFaders;
		private bool _CheckOnScreen;

		public GraphicsSprite()
		{
			ColorFaders = new ArrayList();
			_Scale = new Vector3(1, 1, 1);
			_DrawColor = System.Drawing.Color.White;
		}

		/// <summary>
		/// Draws the item with the appropriate form of editing.
		/// </summary>
		/// <param name="sprite">Sprite handler for item.</param>
		/// <param name="htTexture">Hashtable containing all texures.</param>
		/// <returns>True if successful.</returns>
		public bool Draw(Sprite sprite,Hashtable htTexture,float ElapsedTime)
		{
			// Is The Sprite Currently Fading Colors
			if (ColorFaders.Count>0 &&
				((ColorFader)ColorFaders[0]).FadeColor(ref _DrawColor,ElapsedTime)==false)
			{
				// Shift Current Fader To The Back Of The Arraylist
				if (((ColorFader)ColorFaders[0]).AutoDelete==false)
				{ColorFaders.Add(ColorFaders[0]);}
			
				// Only the front fader runs. When it finishes it is removed, and a fader that does
				// not auto-delete is put back at the end, so such faders cycle in the order they
				// were added. A fader with zero seconds finishes on its first call without
				// changing the colour.
				ColorFaders.RemoveAt(0); // Color Fading Complete

			} // Color Fader Active

			return this.Draw(sprite,htTexture);
		} // Draw Func

		/// <summary>
		/// Draws the item with the appropriate form of editing.
		/// </summary>
		/// <param name="sprite">Sprite handler for item.</param>
		/// <param name="htTexture">Hashtable containing all texures.</param>
		/// <returns>True if successful.</returns>
		public bool Draw(Sprite sprite,Hashtable htTexture)
		{
			// Any failure in the texture lookup or the draw is swallowed, and the method still
			// returns true.
			try // Crashes If Right Texture Key Doesn't Exist
			{
				// Returns false only when no texture has been set, or the name is null or the
				// string "NULL".
				if (_TextureSet==false || _TextureName==null ||
					_TextureName=="NULL") {return false;}

				/*** Build Transform ***/
				sprite.Transform=Matrix.RotationZ(_Rotate)*
					Matrix.Scaling(_Scale)*
					Matrix.Translation(_Position);
				
				/*** Draw Item ***/
				sprite.Draw((Microsoft.DirectX.Direct3D.Texture)
					htTexture[_TextureName],
					_TextureRect,_Center,_Base,this.DrawColor);
			} // Try
			catch {}

			// A true result does not mean anything was drawn.
			return true;
		} // Draw LargeSprite
		/// <summary>
		/// Same as Draw Function, But Supports Unsafe Texture Change
		/// </summary>
		/// <param name="sprite">Sprite handler for item.</param>
		/// <param name="htTexture">Hashtable containing all texures.</param>
		/// <param name="UnsafeChangeTexture">Texture name.</param>
		public void Draw(Sprite sprite,Hashtable htTexture,
			string UnsafeChangeTexture)
		{
			// The texture name is swapped only for this one draw and then restored. Size and
			// texture rectangle stay those of the set texture.
			string StoreChangeTexture=TextureName;
			_TextureName=UnsafeChangeTexture;
			this.Draw(sprite,htTexture); // Then Do Normal Draw
			_TextureName=StoreChangeTexture;
		}
		/// <summary>
		/// Same as Draw Function, But Supports Temporary New Color
		/// </summary>
		/// <param name="sprite">Sprite handler for item.</param>
		/// <param name="htTexture">Hashtable containing all texures.</param>
		/// <param name="TempDrawColor">New Temporary Color For Item</param>
		public void Draw(Sprite sprite,Hashtable htTexture,
			System.Drawing.Color TempDrawColor)
		{
			// The colour is restored afterwards. No fader is advanced by this overload.
			System.Drawing.Color StoreDrawColor=this.DrawColor;
			this.DrawColor=TempDrawColor;
			this.Draw(sprite,htTexture); // Then Do Normal Draw
			this.DrawColor=StoreDrawColor;
		}
		
		/// <summary>
		/// Adds A Color Fader, So The Sprite's Color Fades To The Given Color
		/// </summary>
		/// <param name="EndColor">Color To Fade To</param>
		/// <param name="Seconds">Seconds It Should Take To Complete Color Fade</param>
		/// <param name="DeleteWhenDone">Consumes Fader If Set To True</param>
		public void AddColorFader(System.Drawing.Color EndColor,float Seconds,
			bool DeleteWhenDone)
		{
			// Faders run one at a time, in the order they are added.
			ColorFaders.Add(new ColorFader(EndColor,Seconds,DeleteWhenDone));
		}
		/// <summary>
		/// Removes All ColorFaders From Object
		/// </summary>
		public void ClearColorFader()
		{
			// The colour goes back to White, not to whatever colour was shown before the fade.
			this.DrawColor=System.Drawing.Color.White;
			ColorFaders.Clear();
		}

		/// <summary>
		/// Sets the texture used for the sprite.
		/// </summary>
		/// <param name="htTexture">Hashtable containing all textures</param>
		/// <param name="TextureName">Key used to access texture.</param>
		public void SetTexture(Hashtable htTexture,string TextureName)
		{
			// Setting the texture already in use changes nothing, and size and position are kept.
			if (_TextureSet==true && _TextureName==TextureName) {return;}

			// A missing key gives null from the Hashtable, and GetSurfaceLevel then throws. The
			// key must exist.
			Surface SetSurface=((Microsoft.DirectX.Direct3D.Texture)
				htTexture[TextureName]).GetSurfaceLevel(0);
			// Only the width and height come from the texture; the rectangle's X and Y are kept.
			_TextureRect.Width=SetSurface.Description.Width;
			_TextureRect.Height=SetSurface.Description.Height;
			SetSurface.Dispose();
			FindCenter();

			/*** Set Item Size Attributes ***/
			// The current scale carries over to the new texture, as Draw applies it.
			_DrawRect=(System.Drawing.RectangleF)_TextureRect;
			_DrawRect.Width*=_Scale.X;	_DrawRect.Height*=_Scale.Y;

			_TextureName=TextureName; // Set this to old texture's name.
			// A new texture puts the top-left corner at 0,0. For example, a 64x32 texture gives a
			// centre of (32,16).
			_Position.X=Width/2; // Center of DrawRect
			_Position.Y=Height/2;
			_TextureSet=true;
		}

		/// <summary>
		/// Determines if the cursor is pointing at this object
		/// </summary>
		public bool PickSprite()
		{
			// The comparisons are strict, so a cursor exactly on an edge does not pick the sprite.
			if (System.Windows.Forms.Cursor.Position.X>
				_Position.X-Width/2)
			{
				if (System.Windows.Forms.Cursor.Position.X<
					_Position.X+Width/2)
				{
					if (System.Windows.Forms.Cursor.Position.Y>
						_Position.Y-Height/2)
					{
						if (System.Windows.Forms.Cursor.Position.Y<
							_Position.Y+Height/2)
						{return true;} // Cursor Is Pointing At Object
					} // YAtMin && YAtMax
				} // XAtMax
			} // XAtMin

			return false; // Picking Failed
		} // Func PickSprite

		/// <summary>
		/// Rectangle used to draw the object.
		/// </summary>
		public System.Drawing.Rectangle DrawRectangle
		{
			get
			{				
				// Fractional sizes are truncated when read back through this property.
				return new System.Drawing.Rectangle((int)_DrawRect.X,
				(int)_DrawRect.Y,(int)_DrawRect.Width,
				(int)_DrawRect.Height);
			}
			// Only the size changes. The centre stays put, so X and Y move by half the change in
			// size.
			set {_DrawRect=(System.Drawing.RectangleF)value;}
		} // Object Size Property

		/// <summary>
		/// Finds the center of the texture for future use in rotation scaling.
		/// </summary>
		private void FindCenter()
		{
			_Center.X=_TextureRect.Width/2f;
			_Center.Y=_TextureRect.Height/2f;
		}

		/// <summary>
		/// DrawColor for Sprite (Object is Recolored Appropriately)
		/// </summary>
		public System.Drawing.Color DrawColor
		{
			get {return _DrawColor;}
			set {_DrawColor=value;}
		}

		/// <summary>
		/// Rotation of the Sprite (in Radians)
		/// </summary>
		public float Rotate
		{
			get {return _Rotate;}
			set {_Rotate=value;}
		}

		/// <summary>
		/// Height of the DrawRectangle.
		/// </summary>
		public float Height
		{get {return _DrawRect.Height;}}
		/// <summary>
		/// Width of the DrawRectangle.
		/// </summary>
		public float Width
		{get {return _DrawRect.Width;}}
		/// <summary>
		/// X Position of the top left corner of the DrawRectangle.
		/// </summary>
		public float X
		{
			// For example, a centre of 42 and a width of 64 gives X=10.
			get {return _Position.X-Width/2;}
			set {_Position.X=value+Width/2;}
		}
		/// <summary>
		/// Y Position of the top left corner of the DrawRectangle.
		/// </summary>
		public float Y
		{
			get {return _Position.Y-Height/2;}
			set {_Position.Y=value+Height/2;}
		}

		/// <summary>
		/// Property controlling the source rectangle from the set texture used.
		/// </summary>
		public System.Drawing.Rectangle TextureRectangle
		{
			get {return _TextureRect;}
			set {_TextureRect=value;}
		}

		/// <summary>
		/// Name of the texture currently being used.
		/// </summary>
		public string TextureName
		{get {return _TextureName;}}
	
		/// <summary>
		/// Used to increase or decrease the size of the DrawRectangle.
		/// </summary>
		/// <param name="XScale">Amount to scale on the X axis.</param>
		/// <param name="YScale">Amount to scale on the Y axis.</param>
		public void ScaleBy(float XScale,float YScale)
		{
			// Scale is absolute against the texture size, not the current size, so ScaleBy(2,2)
			// twice still gives double size. X and Y are captured first so the top-left corner
			// stays put. For example, width 64 at X=10 scaled by 2 gives width 128 with the centre
			// moved from 42 to 74.
			_Scale.X=XScale;	_Scale.Y=YScale;

			float CurrentX=X;
			float CurrentY=Y;

			_DrawRect=(System.Drawing.RectangleF)_TextureRect;
			_DrawRect.Width*=XScale;
			_DrawRect.Height*=YScale;

			MoveTo(CurrentX,CurrentY); // Restore Position
		}

		/// <summary>
		/// Used to move the object to an absolute XY position on the client.
		/// </summary>
		public void MoveTo(float moveX, float moveY)
		{X=moveX;	Y=moveY;}
		/// <summary>
		/// Same as MoveTo, but uses a point for the X and Y.
		/// </summary>
		public void MoveTo(System.Drawing.Point MovePoint)
		{X=(float)MovePoint.X; Y=(float)MovePoint.Y;}
		/// <summary>
		/// Same as MoveTo, but uses a DirectX Vector2.
		/// </summary>
		/// <param name="MoveVector">Vector2 position to position Sprite.</param>
		public void MoveTo(Microsoft.DirectX.Vector2 MoveVector)
		{X=MoveVector.X; Y=MoveVector.Y;}

		/// <summary>
		/// Used to move the object from its current position.
		/// </summary>
		public void MoveBy(float changeX,float changeY)
		{X+=changeX;	Y+=changeY;}
		/// <summary>
		/// Same as MoveBy, but uses a DirectX Vector2.
		/// </summary>
		public void MoveBy(Microsoft.DirectX.Vector2 MoveVector)
		{X+=MoveVector.X;	Y+=MoveVector.Y;}
	
		/// <summary>
		/// Resizes the item
		/// </summary>
		/// <param name="NewWidth">New width of item.</param>
		/// <param name="NewHeight">New height of item.</param>
		public void SetSize(float NewWidth,float NewHeight)
		{
			// The ratio is relative to the texture, and ScaleBy keeps the top-left corner. For
			// example, a 64-wide texture with SetSize(32,…) becomes ScaleBy(0.5,…).
			ScaleBy(NewWidth/_TextureRect.Width,NewHeight/_TextureRect.Height);
		} // SetWidth Func

		/// <summary>
		/// Flag Telling Whether Object Should Be Checked For Being OnScreen
		/// </summary>
		public bool CheckOnScreen
		{
			get {return _CheckOnScreen;}
			set {_CheckOnScreen=value;}
		}
	} // Class GraphicsSprite
} // Namespace SOTSF
