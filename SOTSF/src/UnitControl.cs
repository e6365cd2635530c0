/*
 * Draws a thin health bar and energy bar over each alive, visible unit that is not a ninja. Set
 * must run before Draw to give the one shared bar sprite its white texture. Draw then resizes,
 * moves and tints that sprite twice for each qualifying unit.
 */
namespace SOTSF {
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    // Draws HP/Energy of units in range
    public class UnitControl {

        /// <summary>
        /// One sprite is reused for every bar, so its size and position are reset before each draw.
        /// </summary>
        private GraphicsSprite gsBar = new GraphicsSprite();

        // Constructor
        public UnitControl() {

        }

        public void Draw(Sprite sprite, Hashtable htTexture, ArrayList UnitList, Vector2 ViewOffset, BattlefieldTile[,,] FieldTile) {
            // Only draw pirates in visible tiles
            for (int i = 0; i < UnitList.Count; ++i) {
                if (((Unit)UnitList[i]).IsVisible(FieldTile) && ((Unit)UnitList[i]).IsAlive() && ((Unit)UnitList[i]).Faction != (int)UnitFaction.Ninja) {
                    // Bars are 128 px wide at full value, so 30 of 60 health gives a 64 px bar.
                    float fHealth = (float)((Unit)UnitList[i]).Health / (float)((Unit)UnitList[i]).MaxHealth ;
                    // Energy is read as a value out of 100.
                    float fEnergy = ((Unit)UnitList[i]).Energy / 100f;
                    Vector2 vUnitXY = ((Unit)UnitList[i]).ScreenLoc(ViewOffset);

                    // Red HP bar
                    gsBar.SetSize((128 * fHealth), 2);
                    gsBar.MoveTo(vUnitXY);
                    gsBar.Draw(sprite, htTexture, Color.FromArgb(175, Color.Red));

                    // Green Energy bar
                    gsBar.SetSize((128 * fEnergy), 2);
                    // The energy bar sits 2 px above the health bar, which is also 2 px tall.
                    gsBar.MoveTo(vUnitXY.X, vUnitXY.Y - 2);
                    gsBar.Draw(sprite, htTexture, Color.FromArgb(175, Color.Lime));

                }
            }
        }

        public void Set(Hashtable htTexture) {
            gsBar.SetTexture(htTexture, "WHITE_SQUARE");

        }

    }
}
