/*
 * Wraps one texture from a shared name-keyed table, together with a frame rectangle, a tint and an
 * optional scale, and draws it through a Direct3D Sprite. SetTexture must run before drawing; it
 * records the texture's full size, which sets both the draw center and the draw rectangle.
 * Placement is stored in _Position as the center of the draw rectangle, while X and Y present it
 * as a top-left corner, so MoveTo and ScaleBy keep the two in step. All placement goes through the
 * sprite transform, with a zero base position.
 */
namespace SOTSF 
{
	#region usings
	using System.Drawing;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;
	using System.Collections;
	#endregion

	public class TileSprite
	{
		#region fields
		Rectangle _TextureRect;
		RectangleF _DrawRect;		
		Vector3 _Base;
		Vector3 _Position;
		Vector3 _Center;
		Vector3 _Scale;
		Color _DrawColor;
		bool _TextureSet;
		string _TextureName;
		#endregion

		public TileSprite()
		{
			_Scale = new Vector3(1, 1, 1);
			_DrawColor = Color.White;
		}

		#region methods
		public void DrawScale(Sprite sprite, Hashtable htTexture)
		{
			// Skips drawing until a texture is set, and whenever its name is "NULL". Only this
			// method applies _Scale, so an XScale of -1 mirrors the sprite about _Position.
			if(_TextureSet && _TextureName != null && _TextureName != "NULL")
			{
				sprite.Transform = Matrix.Scaling(_Scale) * Matrix.Translation(_Position);
				Draw(sprite,htTexture);
			}
		}
		public void DrawNoScale(Sprite sprite, Hashtable htTexture)
		{
			if(_TextureSet && _TextureName != null && _TextureName != "NULL")
			{
				sprite.Transform = Matrix.Translation(_Position);
				Draw(sprite,htTexture);
			}
		}
		void Draw(Sprite sprite, Hashtable htTexture)
		{
			// _Center is half of the whole texture, not of the frame; combined with the X and Y
			// setters, an unscaled frame's top-left lands at X, Y.
			sprite.Draw((Texture)htTexture[_TextureName],_TextureRect, _Center,_Base,DrawColor);
		}

		public void SetTexture(Hashtable htTexture, string TextureName)
		{
			// Re-reads the size only for a new name, then resets the draw rectangle and puts X and
			// Y at 0.
			if(!_TextureSet || _TextureName != TextureName)
			{
				Surface s = ((Texture)htTexture[TextureName]).GetSurfaceLevel(0);
				_TextureRect.Width = s.Description.Width;
				_TextureRect.Height = s.Description.Height;
				s.Dispose();
				FindCenter();             
				_DrawRect = _TextureRect;
				_TextureName = TextureName;
				_Position.X = Width / 2;
				_Position.Y = Height / 2;
				_TextureSet = true;
			}
		}
		#endregion
		void FindCenter()
		{
			_Center.X = _TextureRect.Width / 2f;//relative center
			_Center.Y = _TextureRect.Height / 2f;
		}
		public void ScaleBy(float XScale,float YScale)
		{
			_Scale.X = XScale;
			_Scale.Y = YScale;
			// X and Y are cached before Width changes, because their getters depend on it. With an
			// XScale of -1, Width turns negative and _Position.X moves left by one full width.
			float CacheX = X;
			float CacheY = Y;
			_DrawRect = _TextureRect;
			_DrawRect.Width = Width * XScale;
			_DrawRect.Height = Height * YScale;
			MoveTo(CacheX,CacheY);
		}

		public void MoveTo(float moveX, float moveY)
		{
			X = moveX;
			Y = moveY;
		}
		public void MoveTo(Point MovePoint)
		{
			X = MovePoint.X;
			Y = MovePoint.Y;
		}
		public void MoveTo(Vector2 MoveVector)
		{
			X = MoveVector.X;
			Y = MoveVector.Y;
		}

		#region accessors
		public System.Drawing.Rectangle DrawRectangle
		{
			get
			{
				return new Rectangle((int)_DrawRect.X,(int)_DrawRect.Y,(int)_DrawRect.Width, (int)_DrawRect.Height);
			}
			set
			{
				_DrawRect = value;
			}

		}
		public Color DrawColor
		{
			get
			{
				return _DrawColor;
			}
			set
			{
				_DrawColor = value;
			}
		}
		public float Height
		{
			get
			{
				return _DrawRect.Height;
			}
		}
		public float Width
		{
			get
			{
				return _DrawRect.Width;
			}
		}
		public float X
		{
			get
			{
				return _Position.X - Width / 2;
			}
			set
			{
				_Position.X = value + Width / 2;
			}
		}
		public float Y
		{
			get
			{
				return _Position.Y - Height / 2 ;
			}
			set
			{
				_Position.Y = value + Height / 2;
			}
		}
		/// <summary>
		/// Selects the frame only; _Center and _DrawRect still follow the full texture.
		/// </summary>
		public Rectangle TextureRectangle
		{
			get
			{
				return _TextureRect;
			}
			set
			{
				_TextureRect = value;
			}
		}
		#endregion
	}
}
