/*
 * Draws one line of menu text and tracks whether the mouse is over it. Each DrawText call
 * refreshes the hover state from the cursor, then picks the colour in order of precedence: grey
 * when disabled, white when hovered, lime when checked, goldenrod otherwise. Picked reports the
 * hover state from the most recent draw.
 */
using Microsoft.DirectX;
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
    public class TextButton
    {
        int _ButtonID;
        string _Text;
        System.Drawing.Rectangle _RectLoc;
        System.Drawing.Rectangle _DrawRect;
        bool _Picked;
        bool _Checked;
        
        GraphicsSprite gsCheckBox;
        GraphicsSprite gsCheckInside;

        Color TextColor;

        bool _Disable;

        /// <summary>
        /// The button is one 500 x 20 line from (X, Y); the text is drawn centred on it and a
        /// click anywhere on the line picks it.
        /// </summary>
        public TextButton(int ButtonID, string Text, int X, int Y)
        {
            _ButtonID = ButtonID;
            _Text = Text;
            _DrawRect = new System.Drawing.Rectangle(X, Y, 500, 20);
            // _RectLoc stores a centre and a half-size. For example, X = 100 and Y = 40 give
            // centre (350, 50) and half-size 250 by 10, so Pick accepts X between 100 and 600 and
            // Y between 40 and 60.
            _RectLoc = new System.Drawing.Rectangle(X + 250, Y + 10, 250, 10);
        }

        public void DrawText(Microsoft.DirectX.Direct3D.Font ClientFont)
        {
            // Hover state is updated only here, so Picked is stale until the button has been
            // drawn.
            Pick();

            if (_Disable)
                TextColor = Color.DarkGray;
            else if (_Picked)
                TextColor = Color.White;
            else if (_Checked)
                TextColor = Color.Lime;
            else
                TextColor = Color.Goldenrod;
            
            ClientFont.DrawText(null, _Text, _DrawRect, DrawTextFormat.Center | DrawTextFormat.NoClip, TextColor);
        }

        private bool Pick()
        {
            _Picked = false;

            // All four bounds are exclusive, so a cursor lying exactly on an edge does not pick
            // the button.
            if (System.Windows.Forms.Cursor.Position.X > _RectLoc.X - _RectLoc.Width)
                if (System.Windows.Forms.Cursor.Position.X < _RectLoc.X + _RectLoc.Width)
                    if (System.Windows.Forms.Cursor.Position.Y > _RectLoc.Y - _RectLoc.Height)
                        if (System.Windows.Forms.Cursor.Position.Y < _RectLoc.Y + _RectLoc.Height)
                        {
                            _Picked = true;
                        }

            return _Picked;
        }

        public bool Picked
        {
            get
            {
                return _Picked;
            }
        }

        public bool Disable
        {
            get
            {
                return _Disable;
            }
            set
            {
                // Disabling also unchecks the button. Enabling it again does not restore the
                // check.
                _Disable = value;

                if (_Disable)
                    _Checked = false;
            }
        }

        public int ButtonID
        {
            get
            {
                return _ButtonID;
            }
            set
            {
                _ButtonID = value;
            }
        }

        public bool Checked
        {
            get
            {
                return _Checked;
            }
            set
            {
                _Checked = value;
            }
        }

    }
}
