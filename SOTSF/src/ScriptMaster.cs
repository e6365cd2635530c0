/*
 * Runs line-based script files that drive map events. Each script is a sequence of command words,
 * each followed by its own argument lines, read one line at a time from srFile. Execute and
 * Transition queue script names in ExecuteList. A queued file is opened only on a ProcessScript
 * call that starts with no script open, and its first command runs on the next call. ProcessScript
 * then executes commands until one that hands control back returns (TALK, STORY, PAUSE, a map
 * change) or the file ends. Because srFile persists between calls, a script stopped by TALK or
 * STORY resumes at its next line once the map is unpaused. TRANSITION and LOAD MAP replace
 * CurrentMap through the ref parameter.
 */
using System;
using System.IO;
using Microsoft.DirectX;
using System.Collections;
using Microsoft.DirectX.Direct3D;

namespace SOTSF
{
    public class ScriptMaster
    {
        /// <summary>
        /// First-in, first-out list of script file names. The front entry is opened only when a
        /// call finds no script open.
        /// </summary>
        private ArrayList ExecuteList;
        /// <summary>
        /// The script being run. It is kept open across calls so execution resumes where the last
        /// command returned, and it is null when no script is running.
        /// </summary>
        private StreamReader srFile;

        /// <summary>
        /// Tile recorded by the last Transition call, or (-1, -1, -1) for none. While it holds that
        /// value, a TRANSITION command reads its map name and returns without moving.
        /// </summary>
        private Vector3I TriggerTile;

        /// <summary>
        /// Number of GIVE NINJA commands seen since the last LOAD MAP. Each one adds a recruit to
        /// the party at that load, and the count is reset to zero there.
        /// </summary>
        int GiveNinjaNextLoad;

        public ScriptMaster()
        {
            ExecuteList = new ArrayList();
            TriggerTile = new Vector3I(-1, -1, -1);
        }

        public void ProcessScript(
            ref Map             CurrentMap,
            ArrayList           MapBackup,
            NavBar              GameInterface,
            ArrayList           TextEvents,
            ref bool            Save,
            SoundManager        Audio,
            TileDrawManager     TileDraw)
        {
            // While the map is paused, no script line is read, so the open script waits at its
            // current position.
            if (CurrentMap.Pause)
                return;

            try
            {
                // The loop keeps going until END, the end of the file or a command returns.
                while (srFile != null)
                {
                    string strRead = srFile.ReadLine();
                    
                    // A missing line at the end of the stream is treated like END. The file is
                    // closed so a later call can open the next queued script.
                    if (strRead == "END" || strRead == null)
                    {
                        srFile.Close();
                        srFile = null;

                        return;
                    }
                    else if (strRead == "SPAWN")
                    {
                        // SpawnScript reads all the spawn argument lines, and the unit is inserted
                        // at the tile those lines gave.
                        Unit NewUnit = SpawnScript(srFile, CurrentMap);
 
                        CurrentMap.InsertPirate(
                            NewUnit,
                            NewUnit.Tile.X,
                            NewUnit.Tile.Y);
                    }
                    else if (strRead == "SPAWN SPECIAL")
                    {
                        Unit NewUnit = SpawnScript(srFile, CurrentMap);

                        // SPAWN SPECIAL reads the same block as SPAWN, then a name line and a
                        // number line. Numbers 1 to 4 each add the Fearmonger feat, and any other
                        // number adds none. A non-numeric line throws, and the outer handler
                        // closes the script.
                        NewUnit.Name = srFile.ReadLine();

                        switch (Convert.ToInt32(srFile.ReadLine()))
                        { 
                            case 1:
                                NewUnit.AddFeat((int)PirateFeat.Fearmonger);
                                break;

                            case 2:
                                NewUnit.AddFeat((int)PirateFeat.Fearmonger);
                                break;

                            case 3:
                                NewUnit.AddFeat((int)PirateFeat.Fearmonger);
                                break;

                            case 4:
                                NewUnit.AddFeat((int)PirateFeat.Fearmonger);
                                break;
                        }

                        CurrentMap.InsertPirate(
                            NewUnit,
                            NewUnit.Tile.X,
                            NewUnit.Tile.Y);
                    }
                    else if (strRead == "TALK")
                    {
                        // TALK takes the dialogue text, then a speaker code. Codes 0 to 8 index
                        // UnitList, and 9, 10 and 11 stand for fixed speakers. Any other code, or
                        // an index past the end of the list, shows the text with no portrait and
                        // no name.
                        string strLine = srFile.ReadLine();
                        int iTarget = Convert.ToInt32(srFile.ReadLine());

                        // Stop all motion
                        for (int i = 0; i < CurrentMap.UnitList.Count; i++)
                            ((Unit)CurrentMap.UnitList[i]).HaltAction();

                        int Headshot = -1;
                        // Every unit is halted first, so nothing keeps moving while the dialogue
                        // is up.
                        if (CurrentMap.UnitList.Count > iTarget && iTarget >= 0 && iTarget < 9)
                        {
                            CurrentMap.FocusOnUnit(iTarget);

                            // Indexes 0 to 2 use their own value as the portrait id. Higher
                            // indexes choose a portrait by the unit's faction, and a faction not
                            // listed leaves Headshot at -1.
                            if (iTarget <= 2)
                            {
                                Headshot = iTarget;
                            }
                            else
                            {
                                switch (((Unit)CurrentMap.UnitList[iTarget]).Faction)
                                {
                                    case (int)UnitFaction.Pirate_A:
                                        Headshot = (int)PortraitID.Pirate_A;
                                        break;
                                    case (int)UnitFaction.Pirate_B:
                                        Headshot = (int)PortraitID.Pirate_B;
                                        break;
                                    case (int)UnitFaction.Pirate_C:
                                        Headshot = (int)PortraitID.Pirate_C;
                                        break;
                                    case (int)UnitFaction.Pirate_E:
                                        Headshot = (int)PortraitID.Pirate_E;
                                        break;
                                }
                            }

                            // The speaker's name is set on its own first line between & markers,
                            // ahead of the dialogue text.
                            strLine = "& " + ((Unit)CurrentMap.UnitList[iTarget]).Name + " &\n" + strLine;
                        }
                        else if (iTarget == 9)
                        {
                            // Focuses the first Sharkbeard-faction unit in the list, if there is
                            // one. The portrait and name are set even when none is found.
                            for (int i = 0; i < CurrentMap.UnitList.Count; i++)
                            {
                                if (((Unit)CurrentMap.UnitList[i]).Faction == (int)UnitFaction.Sharkbeard)
                                {
                                    CurrentMap.FocusOnUnit(i);
                                    break;
                                }
                            }

                            Headshot = (int)PortraitID.Sharkbeard;
                            strLine = "& Captain Sharkbeard &\n" + strLine;
                        }
                        else if (iTarget == 10)
                        {
                            // Speaker 10 sets a portrait and a name but moves no focus.
                            Headshot = (int)PortraitID.Takaliu_A;
                            strLine = "& The Dark One &\n" + strLine;
                        }
                        else if (iTarget == 11)
                        {
                            for (int i = 0; i < CurrentMap.UnitList.Count; i++)
                            {
                                if (((Unit)CurrentMap.UnitList[i]).Faction == (int)UnitFaction.Takaliu)
                                {
                                    CurrentMap.FocusOnUnit(i);
                                    break;
                                }
                            }

                            Headshot = (int)PortraitID.Takaliu_B;
                            strLine = "& Takaliu &\n" + strLine;
                        }
                        
                        // Pausing the map makes ProcessScript return at its first check, so the
                        // script waits there until the map is unpaused.
                        CurrentMap.Pause = true;
                        GameInterface.AddDialogue(strLine, Headshot);

                        return;
                    }
                    else if (strRead == "TRANSITION")
                    {
                        // TRANSITION reads the target map name. It goes ahead only when Transition
                        // has recorded a trigger tile and every living Ninja unit is within 4
                        // tiles of that tile.
                        string strScript = srFile.ReadLine();

                        if (TriggerTile.Equals(new Vector3I(-1, -1, -1)))
                            return;

                        
                        // IsClose stays true when no living Ninja unit is on the map.
                        bool IsClose = true;
                        for (int i = 0; i < CurrentMap.UnitList.Count; i++)
                        {
                            if (((Unit)CurrentMap.UnitList[i]).Faction == (int)UnitFaction.Ninja && 
                                ((Unit)CurrentMap.UnitList[i]).IsAlive())
                            {
                                if (World.DistanceBetweenTiles(TriggerTile, ((Unit)CurrentMap.UnitList[i]).Tile) > 4)
                                {
                                    IsClose = false;
                                }
                            }
                        }
                        
                        // On failure the script stays open just past the TRANSITION lines, so a
                        // later call continues with its next command.
                        if (!IsClose)
                        {
                            GameInterface.AddDialogue("The party must be closer to advance.", -1);

                            return;
                        }

                        // The script, the script queue, sound effects and floating text are all
                        // dropped before the swap, so the old map's pending work does not carry
                        // over.
                        srFile.Close();
                        srFile = null;

                        Audio.HaltSound();
                        TextEvents.Clear();
                        ExecuteList.Clear();

                        // Move old map into the backup
                        ArrayList PackageParty = CurrentMap.Pack();
                        MapBackup.Add(CurrentMap);
                        CurrentMap = null;

                        // Check if new map is in the backup
                        for (int i = 0; i < MapBackup.Count; i++)
                        {
                            // Maps are matched by Name against the script name. A map seen before
                            // is taken out of the backup, unpacked with true, and its start script
                            // is not queued again.
                            if (((Map)MapBackup[i]).Name == strScript)
                            {
                                CurrentMap = (Map)MapBackup[i];
                                MapBackup.RemoveAt(i);

                                CurrentMap.Unpack(PackageParty, Audio, true);

                                return;
                            }
                        }

                        // If not create a new map and execute it's start script
                        CurrentMap = new Map(strScript, Audio);
                        // A map seen for the first time is unpacked with false, and its
                        // StartScript is queued to open on the next call. Execute ignores an empty
                        // name.
                        CurrentMap.Unpack(PackageParty, Audio, false);

                        Execute(CurrentMap.StartScript);
                        return;
                    }
                    else if (strRead == "LOAD MAP")
                    {
                        // LOAD MAP clears MapBackup, so no earlier map can be revisited. It also
                        // sets Save to true through the ref parameter.
                        string strScript = srFile.ReadLine();

                        Audio.HaltSound();
                        TextEvents.Clear();
                        ExecuteList.Clear();
                        MapBackup.Clear();

                        Save = true;

                        ArrayList PackageParty = CurrentMap.Pack();

                        // Each pending GIVE NINJA builds a new Ninja from the current party size
                        // and the map's random source, then levels it to the party average.
                        for (int i = 0; i < GiveNinjaNextLoad; i++)
                        {
                            Unit NewNinja = World.CreateNewNinja(PackageParty.Count, CurrentMap.rand);
                            
                            int PartyTotalLevel = 0;
                            for (int j = 0; j < PackageParty.Count; j++)
                                PartyTotalLevel += ((Unit)PackageParty[j]).Level;

                            // The average uses integer division and is recomputed for each
                            // recruit, so earlier recruits are counted. For example, levels 3, 4
                            // and 4 give 11 / 3 = 3, so XP is 1500 and LevelUp runs 4 times (j = 0
                            // to 3).
                            int PartyAvgLevel = PartyTotalLevel / PackageParty.Count;

                            NewNinja.XP = 500 * PartyAvgLevel;
                            for (int j = 0; j <= PartyAvgLevel; j++)
                                NewNinja.LevelUp(TextEvents);

                            PackageParty.Add(NewNinja);
                        }

                        GiveNinjaNextLoad = 0;

                        // Refresh runs on every carried unit, recruits included, before the new
                        // map is built.
                        for (int i = 0; i < PackageParty.Count; i++)
                            ((Unit)PackageParty[i]).Refresh();

                        CurrentMap = new Map(strScript, Audio);
                        CurrentMap.Unpack(PackageParty, Audio, false);

                        Execute(CurrentMap.StartScript);
                        return;
                    }
                    else if (strRead == "PAUSE")
                    {
                        // PAUSE toggles the flag. When it leaves the map paused, the script stays
                        // at its next line until something else unpauses the map.
                        if (CurrentMap.Pause)
                            CurrentMap.Pause = false;
                        else
                            CurrentMap.Pause = true;

                        return;
                    }
                    else if (strRead == "EXECUTE")
                    {
                        // EXECUTE only queues the named script. The queued script opens on a later
                        // call after the current one has ended.
                        ExecuteList.Add(srFile.ReadLine());
                    }
                    else if (strRead == "SOUND")
                    {
                        Audio.PlaySound(srFile.ReadLine(), false);
                    }
                    else if (strRead == "DUNGEON")
                    {
                        // DUNGEON, NIGHT, DAY, RAIN and STORM each set a map flag, stop all sound
                        // effects and start the matching ambient loop. NO RAIN clears both weather
                        // flags and only stops the effects.
                        CurrentMap.Night = true;

                        Audio.HaltSound();
                        Audio.Wind();
                    }
                    else if (strRead == "NIGHT")
                    {
                        CurrentMap.Night = true;

                        Audio.HaltSound();
                        Audio.Night();
                    }
                    else if (strRead == "DAY")
                    {
                        CurrentMap.Night = false;

                        Audio.HaltSound();
                        Audio.Day();
                    }
                    else if (strRead == "RAIN")
                    {
                        CurrentMap.Rain = true;

                        Audio.HaltSound();
                        Audio.Rain();
                    }
                    else if (strRead == "STORM")
                    {
                        CurrentMap.Storm = true;

                        Audio.HaltSound();
                        Audio.Storm();
                    }
                    else if (strRead == "NO RAIN")
                    {
                        CurrentMap.Storm = false;
                        CurrentMap.Rain = false;

                        Audio.HaltSound();
                    }
                    else if (strRead == "GIVE XP")
                    {
                        // The amount goes to every unit of the Ninja faction, with no check on
                        // whether it is alive.
                        int EXP = Convert.ToInt32(srFile.ReadLine());

                        for (int i = 0; i < CurrentMap.UnitList.Count; i++)
                        {
                            if (((Unit)CurrentMap.UnitList[i]).Faction == (int)UnitFaction.Ninja)
                                ((Unit)CurrentMap.UnitList[i]).AwardExperience(EXP, TextEvents);
                        }
                    }
                     else if (strRead == "GIVE NINJA")
                    {
                        GiveNinjaNextLoad++;
                    }
                    else if (strRead == "MOVE")
                    {
                        // MOVE reads a UnitList index, a target X and Y, and a facing. The unit
                        // leaves its old tile and is entered at the new tile on layer 0 through
                        // PirateEnter.
                        int indVictim = Convert.ToInt32(srFile.ReadLine());
                        int XLoc = Convert.ToInt32(srFile.ReadLine());
                        int YLoc = Convert.ToInt32(srFile.ReadLine());
                        int Facing = Convert.ToInt32(srFile.ReadLine());

                        CurrentMap.FieldTile[
                            ((Unit)CurrentMap.UnitList[indVictim]).Tile.X,
                            ((Unit)CurrentMap.UnitList[indVictim]).Tile.Y,
                            0].UnitExit();

                        ((Unit)CurrentMap.UnitList[indVictim]).Tile = new Vector3I(XLoc, YLoc, 0);
                        ((Unit)CurrentMap.UnitList[indVictim]).Facing = Facing;

                        CurrentMap.FieldTile[XLoc, YLoc, 0].PirateEnter(indVictim);
                    }
                    else if (strRead == "STORY")
                    {
                        CurrentMap.Pause = true;

                        GameInterface.ShowStoryScroll(srFile.ReadLine(), CurrentMap, false);

                        return;
                    }
                    else if (strRead == "AMBIENT")
                    {
                        // AMBIENT starts a loop without halting the sounds already playing. An
                        // unrecognised name does nothing.
                        string strSound = srFile.ReadLine();

                        if (strSound == "INTERIOR RAIN")
                        {
                            Audio.InsideRain();
                        }
                        else if (strSound == "RAIN")
                        {
                            Audio.Rain();
                        }
                        else if (strSound == "STORM")
                        {
                            Audio.Storm();
                        }
                        else if (strSound == "WIND")
                        {
                            Audio.Wind();
                        }
                        else if (strSound == "DAY")
                        {
                            Audio.Day();
                        }
                        else if (strSound == "NIGHT")
                        {
                            Audio.Night();
                        }
                    }
                    else if (strRead == "HALT SOUND")
                    {
                        Audio.HaltSound();
                    }
                    else if (strRead == "HALT MUSIC")
                    {
                        Audio.HaltMusic();
                    }
                    else if (strRead == "SONG LOOP")
                    {
                        // SONG LOOP takes a file name under ./Data/Music. MUSIC SCORE takes a song
                        // number that SetMusicSong maps to a file.
                        Audio.SetMusicLoop(srFile.ReadLine());
                    }
                    else if (strRead == "MUSIC SCORE")
                    {
                        Audio.SetMusicSong(Convert.ToInt32(srFile.ReadLine()));
                    }

                }

                // Reached only when no script was open at the start of this call. The front name
                // is removed before the file check, so a missing file is simply dropped from the
                // queue.
                if (ExecuteList.Count > 0)
                {
                    string ScriptName = (string)ExecuteList[0];

                    ExecuteList.RemoveAt(0);

                    if (!File.Exists("./Data/Scripts/" + ScriptName))
                        return;

                    try
                    {
                        srFile = new StreamReader("./Data/Scripts/" + ScriptName);

                        // A name that does not start with TRANS is removed from the map's scripts
                        // with its last four characters cut off; for example, ABCD.TXT passes
                        // ABCD. Transition scripts are kept on the map.
                        if (!ScriptName.StartsWith("TRANS"))
                        {
                            CurrentMap.RemoveScript(ScriptName.Substring(0, ScriptName.Length - 4));
                        }
                    }
                    catch
                    {
                        srFile.Close();
                        srFile = null;
                    }
                }
            }
            catch
            {
                // Any exception while commands run closes the current script and abandons its
                // remaining lines.
                srFile.Close();
                srFile = null;
            }
        }

        /// <summary>
        /// Reads eight argument lines in order: faction, level, X, Y, facing, two lines that are
        /// skipped, then the idle mode. It returns the unit without placing it on the map.
        /// </summary>
        private Unit SpawnScript(StreamReader srFile, Map CurrentMap)
        {
            int iFaction = Convert.ToInt32(srFile.ReadLine());
            string strLevel = srFile.ReadLine().ToUpper();

            int iLevel = CurrentMap.PartyAvgLevel();

            int iXLoc = Convert.ToInt32(srFile.ReadLine());
            int iYLoc = Convert.ToInt32(srFile.ReadLine());
            int iFace = Convert.ToInt32(srFile.ReadLine());

            // LOW gives 1 or 2 below the party average and HIGH 1 or 2 above; for example, an
            // average of 5 gives 3 or 4, or 6 or 7. AVG keeps the average. Any other text is read
            // as an exact level, falling back to the average if it is not a number.
            if (strLevel == "LOW")
                iLevel = iLevel - CurrentMap.rand.Next(2) - 1;
            else if (strLevel == "HIGH")
                iLevel = iLevel + CurrentMap.rand.Next(2) + 1;
            else if (strLevel == "AVG")
            {  }
            else
            {
                try { iLevel = Convert.ToInt32(strLevel); }
                catch { iLevel = CurrentMap.PartyAvgLevel(); }
            }

                
            // Disregard Messaging
            srFile.ReadLine();
            srFile.ReadLine();
                
            Unit NewUnit = new Unit();

            string strIdle = srFile.ReadLine();

            // Boss factions ignore the scripted level and use the party's highest level plus 7 or
            // plus 10. A faction not listed keeps the plain new Unit().
            switch (iFaction)
            { 
                case (int)UnitFaction.Pirate_A:
                case (int)UnitFaction.Pirate_B:
                case (int)UnitFaction.Pirate_C:
                case (int)UnitFaction.Pirate_E:
                    NewUnit = World.CreateNewPirate(iFaction, iLevel, CurrentMap.rand);
                    break;
                case (int)UnitFaction.Sharkbeard:
                    NewUnit = World.CreateEndBossOne(CurrentMap.PartyHighLevel() + 7);
                    break;
                case (int)UnitFaction.Takaliu:
                    NewUnit = World.CreateEndBossTwo(CurrentMap.PartyHighLevel() + 10);
                    break;
            }

            // Any idle text other than WAIT gives Patrol.
            if (strIdle == "WAIT")
                NewUnit.AIState = (int)UnitAIState.Wait;
            else
                NewUnit.AIState = (int)UnitAIState.Patrol;

            NewUnit.Facing = iFace;
            NewUnit.Tile = new Vector3I(iXLoc, iYLoc, 0);
            
            return NewUnit;
        }

        /// <summary>
        /// Empty names are ignored. Queued names run one after another, in the order they were
        /// added.
        /// </summary>
        public void Execute(string ScriptName)
        {
            if (ScriptName.Length > 0)
                ExecuteList.Add(ScriptName);
        }

        /// <summary>
        /// Works like Execute but also records the tile that a TRANSITION command measures party
        /// distance from. An empty name changes neither the queue nor the tile.
        /// </summary>
        public void Transition(string ScriptName, Vector3I OriginTile)
        {
            if (ScriptName.Length > 0)
            {
                ExecuteList.Add(ScriptName);
                TriggerTile = OriginTile;
            }
        }
    }
}
