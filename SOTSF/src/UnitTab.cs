/*
 * Draws one player unit's tab: a background panel, a portrait icon, health and energy bars and a
 * stealth toggle. The toggle appears only on maps whose name does not start with ACT_1. Each call
 * looks the unit up by index in the map's UnitList and shades the panel by whether the unit is
 * selected or hovered. It also briefly brightens a bar after its value changes. PickTab, LeftClick
 * and RightClick test the cursor against sprites placed by the last Draw, so they follow the
 * previous frame's layout.
 */
namespace SOTSF {
    using System;
    using System.Collections;
    using System.Drawing;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    /// <summary>
    /// Holds a unit index rather than the unit, so the tab always reflects whatever sits at that
    /// slot of UnitList.
    /// </summary>
    public class UnitTab {
        // Sprites
        private GraphicsSprite gsBackground = new GraphicsSprite();
        private GraphicsSprite gsIcon = new GraphicsSprite();
        private GraphicsSprite gsHBar = new GraphicsSprite();
        private GraphicsSprite gsEBar = new GraphicsSprite();
        private GraphicsSprite gsStealthButton = new GraphicsSprite();

        // Variables for checking for changes
        private int _UnitIndex;
        /// <summary>
        /// The last drawn ratios start at 0, so any unit with health or energy flashes its bars on
        /// the first frame drawn.
        /// </summary>
        private float _LastHSize = 0;
        private float _LastESize = 0;
        /// <summary>
        /// Flash countdowns are set to 101 on a change and decremented before use. The colour
        /// channel runs from 255 down to 155 over 101 frames and then stays at 155, darker than the
        /// starting 200.
        /// </summary>
        private int _HRedAdjust = 0;
        private int _EGreenAdjust = 0;

        // Constructor
        public UnitTab(int UnitIndex, Hashtable htTexture) {
            _UnitIndex = UnitIndex;
            gsBackground.SetTexture(htTexture, "WHITE_SQUARE");
            gsBackground.SetSize(130, 80);
            gsStealthButton.SetTexture(htTexture, "STEALTH_ICON");

            // Slots 0 to 2 have their own icons; any other index falls back to a generic ninja
            // icon.
            switch (UnitIndex) {
                case 0:
                    gsIcon.SetTexture(htTexture, "ICON_PORTRAIT_0");
                    break;

                case 1:
                    gsIcon.SetTexture(htTexture, "ICON_PORTRAIT_1");
                    break;

                case 2:
                    gsIcon.SetTexture(htTexture, "ICON_PORTRAIT_2");
                    break;

                default:
                    gsIcon.SetTexture(htTexture, "ICON_NINJA");
                    break;
            }

            // Set HP/Energy colors
            gsHBar.SetTexture(htTexture, "WHITE_SQUARE");
            gsEBar.SetTexture(htTexture, "WHITE_SQUARE");
            gsHBar.DrawColor = Color.FromArgb(200, 0, 0);
            gsEBar.DrawColor = Color.FromArgb(0, 200, 0);
        }

        public void Draw(int X, int Y, Sprite sprite, Hashtable htTexture, Map CurrentMap) {
            // Every unit read happens before any drawing, so an index past the end of UnitList, or
            // a null map, raises an exception. The catch swallows it and the tab draws nothing.
            try {
                // Set Background Status
                if (CurrentMap.SelectedUnit == _UnitIndex) {
                    // The selected unit gets the lightest panel, a hovered unit mid grey and any
                    // other black, all at alpha 120. Hovering also asks the map to highlight the
                    // unit.
                    gsBackground.DrawColor = Color.FromArgb(120, Color.FromArgb(100, 100, 100));
                } else if (((Unit)CurrentMap.UnitList[_UnitIndex]).IsPicked(CurrentMap)) {
                    CurrentMap.HighlightUnit(_UnitIndex);
                    gsBackground.DrawColor = Color.FromArgb(120, Color.FromArgb(50, 50, 50));
                } else {
                    gsBackground.DrawColor = Color.FromArgb(120, Color.FromArgb(0, 0, 0));
                }

                // Player Health/Energy color
                float fHealth = (float)((Unit)CurrentMap.UnitList[_UnitIndex]).Health / (float)((Unit)CurrentMap.UnitList[_UnitIndex]).MaxHealth;
                // Energy is read as out of 100, and health as a share of MaxHealth.
                float fEnergy = ((Unit)CurrentMap.UnitList[_UnitIndex]).Energy / 100f;

                // Check changes in Health
                if (fHealth != _LastHSize) {
                    // HP Changed
                    _HRedAdjust = 101;
                    _LastHSize = fHealth;
                }

                // Check Energy
                if (fEnergy != _LastESize) {
                    _EGreenAdjust = 101;
                    _LastESize = fEnergy;
                }

                // Change Color, if damage taken
                if (_HRedAdjust > 0) {
                    --_HRedAdjust;
                    // Right after a change the counter drops to 100 and red is 255; with 5 frames
                    // left it is 160.
                    gsHBar.DrawColor = Color.FromArgb((byte)(155 + _HRedAdjust), 0, 0);
                }
                if (_EGreenAdjust > 0) {
                    --_EGreenAdjust;
                    gsEBar.DrawColor = Color.FromArgb(0, (byte)(155 + _EGreenAdjust), 0);
                }        

                // Move Everything to right place
                gsBackground.MoveTo(X, Y);
                gsIcon.MoveTo(X + 3, Y + 3);

                // Draw Exterior
                gsBackground.Draw(sprite, htTexture);
                gsIcon.Draw(sprite, htTexture);

                // Draw Health
                gsHBar.SetSize(124 * fHealth, 3);
                // Bars are 124 px wide at full value and 3 px tall, placed under the icon; the
                // energy bar sits 4 px below the health bar.
                gsHBar.MoveTo(X + 3, Y + gsIcon.Height + 4);
                gsHBar.Draw(sprite, htTexture);
                
                // Draw Energy
                gsEBar.SetSize(124 * fEnergy, 3);
                gsEBar.MoveTo(X + 3, gsHBar.Y + 4);
                gsEBar.Draw(sprite, htTexture);

                // Draw Stealth Button
                if (!CurrentMap.Name.StartsWith("ACT_1")) {
                    // Placed 3 px to the right of the icon, top-aligned with it.
                    gsStealthButton.MoveTo(gsIcon.X + 3 + gsIcon.Width, gsIcon.Y);

                    // Drawn in full colour while the unit is stealthed, otherwise faded with a
                    // white tint at alpha 100.
                    if (((Unit)CurrentMap.UnitList[_UnitIndex]).Status == (int)UnitStatus.Stealth) {
                        gsStealthButton.Draw(sprite, htTexture);
                    } else {
                        gsStealthButton.Draw(sprite, htTexture, Color.FromArgb(100, Color.White));
                    }
                }
            } catch {
                // No Unit
            }
        }

        /// <summary>
        /// Hovering anywhere on the panel highlights this unit on the map and reports a hit.
        /// </summary>
        public bool PickTab(Map CurrentMap) {
            if (gsBackground.PickSprite()) {
                CurrentMap.HighlightUnit(_UnitIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for an icon click. A stealth-button click calls StealthUnit but
        /// returns false. The ACT_1 test matches Draw, so the hidden button cannot be clicked.
        /// </summary>
        public bool LeftClick(Map CurrentMap) {
            if (gsIcon.PickSprite()) {
                return true;
            } else if (gsStealthButton.PickSprite() && !CurrentMap.Name.StartsWith("ACT_1")) {
                ((Unit)CurrentMap.UnitList[_UnitIndex]).StealthUnit();
            }

            return false;
        }

        /// <summary>
        /// Right-clicking the panel asks the map to focus on this unit and reports the click as
        /// handled.
        /// </summary>
        public bool RightClick(Map CurrentMap) {
            if (gsBackground.PickSprite()) {
                CurrentMap.FocusOnUnit(_UnitIndex);
                return true;
            }

            return false;
        }
    }
}
