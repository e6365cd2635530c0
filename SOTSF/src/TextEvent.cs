/*
 * Floating text that moves in a straight line and changes colour over a fixed time. Each Draw call
 * adds the elapsed time and draws the text at its current place, then advances position and colour
 * for the next frame. Draw returns false once the time is used up or when the text is empty, and
 * in that case draws nothing.
 */
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
    public class TextEvent
    {
        private string _Text;
        private float _TextSize;

        private float _EventLength;

        private Color _CurrentColor;
        private ColorFader _Fader;

        private float _TotalElapsedTime;

        private Vector2 _MovePerSecond;
        private Vector2 _CurrentLocation;

        /// <summary>
        /// The text drifts from (X, Y) to (EndX, EndY) and fades from Start to End over Seconds.
        /// </summary>
        public TextEvent(string Text, float Seconds, float X, float Y, float EndX, float EndY, Color Start, Color End, int Type)
        {
            _Text = Text;
            _EventLength = Seconds;
            _CurrentLocation = new Vector2(X, Y);
            // Speed is distance over time. For example, moving from Y 100 to Y 40 over 2 seconds
            // gives -30 units per second.
            _MovePerSecond = new Vector2((EndX - X) / Seconds, (EndY - Y) / Seconds);
            _CurrentColor = Start;
            _Fader = new ColorFader(End, Seconds, true);
        }

        private void Animate(float ElapsedTime)
        {
            if (_Fader != null)
            {
                // The fader is discarded once FadeColor returns false, which leaves the colour at
                // its last value.
                if (!_Fader.FadeColor(ref _CurrentColor, ElapsedTime))
                    _Fader = null;
            }

            if (_MovePerSecond.X != 0 || _MovePerSecond.Y != 0)
            {
                _CurrentLocation.X += _MovePerSecond.X * ElapsedTime;
                _CurrentLocation.Y += _MovePerSecond.Y * ElapsedTime;
            }
        }

        public bool Draw(float ElapsedTime, Microsoft.DirectX.Direct3D.Font ClientFont, Vector2 ViewOffset)
        {
            _TotalElapsedTime += ElapsedTime;

            if (_TotalElapsedTime > _EventLength || _Text.Length <= 0)
                return false;
            
            // The 1024-wide box starts 512 units to the left of the point, so the centred text is
            // centred on X. ViewOffset shifts the text into view space.
            ClientFont.DrawText(null, _Text, new System.Drawing.Rectangle(
                (int)(_CurrentLocation.X + ViewOffset.X - 512), 
                (int)(_CurrentLocation.Y + ViewOffset.Y),
                1024,
                768),
                DrawTextFormat.Center | DrawTextFormat.NoClip, _CurrentColor);

            // Animating after drawing means the first frame shows the start position and colour.
            Animate(ElapsedTime);

            return true;
        }
    }
}
