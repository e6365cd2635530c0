/*
 * Shows an in-game dialog at the bottom of the screen: a translucent black bar, the line of text
 * and, when an avatar id is given, a speaker portrait that slides in from the left or right edge.
 * NewDialog sets the text. If the speaker changed, it also builds a new portrait off screen on the
 * side opposite the previous one. Draw is called each frame and slides the portrait until it
 * crosses the screen edge. It then sets CanContinue and from then on draws the text. EndDialog is
 * a flag kept for callers, and this class itself only clears it.
 */
namespace SOTSF {
    using System;
    using System.Collections;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;
    using Color = System.Drawing.Color;

    // Handles in engine dialog for player
    public class UnitDialog {

        // Sprites
        private GraphicsSprite gsPortrait = new GraphicsSprite();
        /// <summary>
        /// Spans the full screen width, is 150 px tall and is pinned to the bottom; its Y also
        /// anchors the text box and the starting height of the portrait.
        /// </summary>
        private GraphicsSprite gsBackground = new GraphicsSprite();

        // Flags
        private bool _CanContinue = false;
        /// <summary>
        /// Starts true, but NewDialog flips it on every speaker change, so the first portrait
        /// enters from the right and later speakers alternate sides.
        /// </summary>
        private bool _PortraitOnLeft = true;
        private bool _EndDialog = false;

        // Strings for Dialog
        private string _DialogText = "";

        // Avatar
        private int _AvatarID = -1;
        /// <summary>
        /// Portrait slide speed per unit of ElapsedTime. At 0.016 per frame it moves 32 px, so from
        /// X -512 it reaches 0 after 16 frames. It then moves once more to 32 and settles on the
        /// next frame.
        /// </summary>
        private float _Speed = 2000f;

        // Dialog color
        private System.Drawing.Color _TextColor = Color.FromArgb(252, 255, 216);

        // Constructor
        public UnitDialog(Hashtable htTexture) {
            // Set Background (Darkend Bar)
            gsBackground.SetTexture(htTexture, "WHITE_SQUARE");
            gsBackground.SetSize(Base.ScreenWidth, 150);
            gsBackground.MoveTo(0, Base.ScreenHeight - gsBackground.Height);
            gsBackground.DrawColor = Color.FromArgb(155, Color.Black);
        }

        // Draw
        public bool Draw(Sprite sprite, float ElapsedTime, Hashtable htTexture, Font ClientFont) {
            // Set flags
            // Move in portrait, if there is one

            if (!_CanContinue && _AvatarID != -1) {
                // Move Portrait onto the screen
                if (_PortraitOnLeft && gsPortrait.X <= 0) {
                    // The left portrait keeps moving while X is at or below 0, so it stops up to
                    // one step past the edge.
                    gsPortrait.MoveBy(ElapsedTime * _Speed, 0);
                } else if (!_PortraitOnLeft && gsPortrait.X >= Base.ScreenWidth) {
                    // The right portrait moves left until X drops below the screen width.
                    gsPortrait.MoveBy(-ElapsedTime * _Speed, 0);
                } else {
                    // Portrait Seteled in finish dialog
                    _CanContinue = true;
                }
            }
            
            // Draw Background bar
            gsBackground.Draw(sprite, htTexture);

            // Draw Text, If dialog is getting shown
            if (_CanContinue) {
                // Text appears only once the portrait has settled. A dialog without an avatar
                // shows text at once, because NewDialog already set the flag.
                DrawText(sprite, ClientFont);
            }

            // Draw Avatar
            if (_AvatarID != -1) {
                // Drawn in the sprite batch begun after the text, so it lands on top of any text
                // it overlaps.
                gsPortrait.Draw(sprite, htTexture);
            }

            // Callers get true once the text is showing.
            return _CanContinue;
        }

        // Draw Text
        private void DrawText(Sprite sprite, Font ClientFont) {
            // The font draws without a sprite, so the open batch is ended first. That flushes the
            // background bar so the text lands on it, and Begin reopens the batch with the same
            // AlphaBlend flag World.Draw uses.
            sprite.End();

            // The text box starts 5 px inside the top of the bar and 5 px from the left of the
            // screen, and words wrap within a 1019 px width.
            ClientFont.DrawText(null, _DialogText, new System.Drawing.Rectangle(5, (int)(gsBackground.Y + 5), 1019, (int)(gsBackground.Y - 5)), DrawTextFormat.ExpandTabs | DrawTextFormat.WordBreak, _TextColor);

            sprite.Begin(SpriteFlags.AlphaBlend);
        }

        // New dialog
        public void NewDialog(Hashtable htTexture, string Text, int AvatarID) {
            // Each new dialog hides the text until Draw lets it through, and clears any earlier
            // end request.
            _CanContinue = false;
            _EndDialog = false;
            _DialogText = Text;

            // Wait for enter, to show dialog (No Avatar)
            if (AvatarID == -1) {
                // With no avatar the text shows at once. Clearing _AvatarID makes the next dialog
                // with a portrait count as a speaker change.
                _CanContinue = true;
                _AvatarID = -1;
                return;
            } 

            // Need new avatar
            if (_AvatarID != AvatarID) {
                // Only reached when the speaker changed. A repeated speaker keeps the old portrait
                // where it settled, so the first Draw finds it past the edge and shows text at
                // once.
                _AvatarID = AvatarID;
                _PortraitOnLeft = !_PortraitOnLeft;
                
                gsPortrait = new GraphicsSprite();

                // The three ninja portraits share the pale text colour and the four pirates share
                // orange; each boss portrait has its own colour.
                switch (AvatarID) {
                    case (int)PortraitID.Ninja_1:
                        // Ninja 1
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_NINJA_1");
                        _TextColor = Color.FromArgb(252, 255, 216);
                        break;

                    case (int)PortraitID.Ninja_2:
                        // Ninja 2
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_NINJA_2");
                        _TextColor = Color.FromArgb(252, 255, 216);
                        break;

                    case (int)PortraitID.Ninja_3:
                        // Ninja 3
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_NINJA_3");
                        _TextColor = Color.FromArgb(252, 255, 216);
                        break;

                    case (int)PortraitID.Pirate_A:
                        // Pirate A
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_PIRATE_A");
                        _TextColor = Color.FromArgb(255, 180, 0);
                        break;

                    case (int)PortraitID.Pirate_B:
                        // Pirate B
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_PIRATE_B");
                        _TextColor = Color.FromArgb(255, 180, 0);
                        break;

                    case (int)PortraitID.Pirate_C:
                        // Pirate C
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_PIRATE_C");
                        _TextColor = Color.FromArgb(255, 180, 0);
                        break;

                    case (int)PortraitID.Pirate_E:
                        // Pirate E
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_PIRATE_E");
                        _TextColor = Color.FromArgb(255, 180, 0);
                        break;

                    case (int)PortraitID.Sharkbeard:
                        // Portrait Sharkbeard
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_SHARKBEARD");
                        _TextColor = Color.FromArgb(113, 0, 185);
                        break;

                    case (int)PortraitID.Takaliu_A:
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_TAKALIU_A");
                        _TextColor = Color.FromArgb(78, 78, 78);
                        break;

                    case (int)PortraitID.Takaliu_B:
                        gsPortrait.SetTexture(htTexture, "PORTRAIT_TAKALIU_B");
                        _TextColor = Color.Red;
                        break;

                    // An unknown id leaves the new sprite without a texture and keeps the previous
                    // text colour.
                    default:
                        // Portrait None

                        break;
                }

                if (_PortraitOnLeft) {
                    gsPortrait.ScaleBy(1f, 1);
                    // Starts off the left edge at X -512, with its top 512 px above the bar.
                    gsPortrait.MoveTo(-512, gsBackground.Y - 512);
                } else {
                    gsPortrait.ScaleBy(-1f, 1);
                    // Mirrored horizontally and placed 512 px past the right edge.
                    gsPortrait.MoveTo(Base.ScreenWidth + 512, gsBackground.Y - 512);
                }
            }
        }

        // Flags
        public bool CanContinue {
            get {
                return _CanContinue;
            }
        }
        public bool EndDialog {
            get {
                return _EndDialog;
            }

            // Lets callers set the end flag; NewDialog clears it again.
            set {
                _EndDialog = value;
            }

        }
    }
}
