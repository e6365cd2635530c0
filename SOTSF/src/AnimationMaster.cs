/*
 * Draws one 128-pixel animation cell for a unit by turning a cell number, facing and faction into
 * a texture key and a source rectangle on a 16 by 16 sheet. Textures live in the Hashtable passed
 * in, keyed by name. When Draw finds a key missing, it calls LoadAnimation, which reads the
 * faction's sheets from ./Data/Animation and adds the ones the table lacks. Only five facing
 * sheets exist per faction: the three left facings reuse the right-side sheets and are drawn
 * through a horizontally mirrored sprite.
 */
using System.Drawing;
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
    public class AnimationMaster
    {
        #region Constants
        /// <summary>
        /// Cell width and height in pixels; with FrameDimention cells per row and column, a full
        /// sheet is 2048 pixels square.
        /// </summary>
        public const int CellSize = 128;
        public const int FrameDimention = 16;

        public Device _device;
        #endregion
        #region Member_variables
        /// <summary>
        /// Scaled by -1 horizontally in the constructor, so one right-facing sheet serves facings 5
        /// to 7 as well.
        /// </summary>
        private GraphicsSprite gsLeftAnimateCell;
        private GraphicsSprite gsRightAnimateCell;
        /// <summary>
        /// Reused on every Draw; only X and Y are reassigned on each call.
        /// </summary>
        private Rectangle TargetRect;
        /// <summary>
        /// Shared with the caller; keys are names such as ANIM_PIRATE_A_RB and values are loaded
        /// textures.
        /// </summary>
        private Hashtable htTexture;
        #endregion
        /// <summary>
        /// Sheets go into the given texture table. Both cell sprites are sized on a 128 x 128
        /// texture of that table; the left one is mirrored.
        /// </summary>
        public AnimationMaster(Device device, Hashtable Textures)
        {
            _device = device;
            htTexture = Textures;
            gsRightAnimateCell = new GraphicsSprite();
            gsRightAnimateCell.SetTexture(htTexture, "UNIT_SHADOW");
            gsLeftAnimateCell = new GraphicsSprite();
            gsLeftAnimateCell.SetTexture(htTexture, "UNIT_SHADOW");
            gsLeftAnimateCell.ScaleBy(-1, 1);
        }
        public void Draw(Sprite sprite, System.Drawing.Color DrawColor, int CellNum, int Facing, int Faction, Vector2 HardLoc, Vector2 ViewOffset)
        {
            // A faction not listed in FactionSet gives an empty prefix here.
            string TextureGroup = FactionSet(Faction);
            // Below 1000, the number is a cell on the unit's own facing sheet, so the facing
            // suffix is added to the key.
            if(CellNum < 1000)
            {
                TextureGroup += SetExt(Facing);
                if(Faction == (int)UnitFaction.Ninja)//Faction #6 holds the value for all customcards and the ranges are big
                {
                    // Ninja cells span several sheets of 256 (16 x 16) cells: cell 530 at facing 2
                    // becomes key ANIM_NINJA_R-2 with cell 18.
                    TextureGroup += "-" + (CellNum/256).ToString();
                    CellNum = CellNum % 256;
                }
            }
            else if(CellNum < 2000 && CellNum >= 1000)//1000 refers to all ingame sequences
            {
                // No facing suffix is used, so every facing draws from the same level sheet.
                TextureGroup = "ANIM_NINJA_LEVEL";
                CellNum -= 1000;
            }
            // The load is keyed by faction, not by the missing key, so it reads that faction's
            // full set of sheets in one call.
            if (htTexture.ContainsKey(TextureGroup) == false)//Does not contain texture
            {
                LoadAnimation(Faction);
            }
            // Cells are laid out row by row: cell 18 sits in column 18 % 16 = 2 and row 18 / 16 =
            // 1, giving a source origin of (256, 128).
            TargetRect.X = (CellNum % FrameDimention) * CellSize;
            TargetRect.Y = (CellNum / FrameDimention) * CellSize;
            // Facings 0 to 7 run back, right, front, left in turn; any other value draws nothing.
            switch (Facing)
            {
                case (0)://Back
                case (1)://Back right
                case (2)://Right
                case (3)://Front right
                case (4)://Front
                    gsRightAnimateCell.DrawColor = DrawColor;
                    gsRightAnimateCell.TextureRectangle = TargetRect;
                    gsRightAnimateCell.MoveTo(HardLoc.X + ViewOffset.X, HardLoc.Y + ViewOffset.Y );
                    gsRightAnimateCell.Draw(sprite, htTexture, TextureGroup);
                    break;
                case (5)://Front left
                case (6)://Left
                case (7)://Back left
                    gsLeftAnimateCell.DrawColor = DrawColor;
                    gsLeftAnimateCell.TextureRectangle = TargetRect;
                    //NOTE: The +128 is used to offset the image x-location of the Left
                    gsLeftAnimateCell.MoveTo(HardLoc.X + ViewOffset.X + AnimationMaster.CellSize, HardLoc.Y + ViewOffset.Y);
                    gsLeftAnimateCell.Draw(sprite, htTexture, TextureGroup);
                    break;
            }
        }
        /// <summary>
        /// Maps a facing to its sheet suffix and pairs each left facing with its mirror on the
        /// right (7 with 1, 6 with 2, 5 with 3); unknown facings fall back to the front suffix.
        /// </summary>
        private static string SetExt(int Facing)
        {
            switch (Facing)
            {
                case (0):
                    return "_B";
                case (1):
                case (7):
                    return "_RB";
                case (2):
                case (6):
                    return "_R";
                case (3):
                case (5):
                    return "_RF";
                case (4):
                    return "_F";
            }
            return "_F";
        }
        /// <summary>
        /// Returns the key prefix for a faction, or an empty string for a faction not listed; Ninja
        /// returns at once, and the others leave through the shared return.
        /// </summary>
        private string FactionSet(int Faction)
        {
            string CellsFaction = "";
            switch (Faction)
            {
                case (int)UnitFaction.Ninja:
                    return "ANIM_NINJA";
                case (int)UnitFaction.Pirate_A:
                    CellsFaction = "ANIM_PIRATE_A";
                    break;
                case (int)UnitFaction.Pirate_B:
                    CellsFaction = "ANIM_PIRATE_B";
                    break;
                case (int)UnitFaction.Pirate_C:
                    CellsFaction = "ANIM_PIRATE_C";
                    break;
                case (int)UnitFaction.Pirate_E:
                    CellsFaction = "ANIM_PIRATE_E";
                    break;
                case (int)UnitFaction.Sharkbeard:
                    CellsFaction = "ANIM_PIRATE_D";
                    break;
                case (int)UnitFaction.Takaliu:
                    CellsFaction = "ANIM_BOSS";
                    break;
            }
            return CellsFaction;
        }
        /// <summary>
        /// Reads each of the faction's sheets from disk and adds it under its key unless the table
        /// already holds that key, because Hashtable.Add throws on a duplicate key. Every file is
        /// read even when its key is already present.
        /// </summary>
        public void LoadAnimation(int Faction)
        {
            string TextureGroup = FactionSet(Faction);
            string TextureName = "";
            // Non-ninja factions get one sheet per facing suffix: five textures named as the
            // prefix plus _F, _B, _R, _RB and _RF.
            if (Faction != (int)UnitFaction.Ninja)
            {
                // A width and height of 0 take the size from the file; the load uses one mip
                // level, DXT5 format, the managed pool and no filtering.
                Texture temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_F.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_F";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_B.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_B";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_R.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_R";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_RB.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_RB";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_RF.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_RF";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);
            }
            else
            {
                // Ninja loads the shared level sheet plus three numbered sheets, -0 to -2, for
                // each of the five facing suffixes: sixteen textures in all.
                Texture temp = TextureLoader.FromFile(_device, @"./Data/Animation/ANIM_NINJA_LEVEL.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = "ANIM_NINJA_LEVEL";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                // The number after the dash matches the CellNum / 256 suffix that Draw builds for
                // Ninja cells.
                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_F-0.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_F-0";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_F-1.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_F-1";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_F-2.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_F-2";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_B-0.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_B-0";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_B-1.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_B-1";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_B-2.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_B-2";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_R-0.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_R-0";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_R-1.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_R-1";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_R-2.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_R-2";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_RB-0.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_RB-0";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_RB-1.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_RB-1";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_RB-2.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_RB-2";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_RF-0.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_RF-0";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_RF-1.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_RF-1";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);

                temp = TextureLoader.FromFile(_device, @"./Data/Animation/" + TextureGroup + "_RF-2.dds", 0, 0, 1, Usage.None, Format.Dxt5, Pool.Managed, Filter.None, Filter.None, 0);
                TextureName = TextureGroup + "_RF-2";
                if (htTexture.ContainsKey(TextureName) == false)
                    htTexture.Add(TextureName, temp);
            }
        }
    }
}
