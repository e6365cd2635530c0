namespace SOTSF {

    // All game interface states
    enum GameState {
        Option_Screen = 0,
        Normal_Play = 1,
        Dialogue = 2,
        StoryScroll = 3,
        UnitSheet = 4
    }

    // Mouse states
    enum MouseState {
        Normal = 0,
        Attack = 1,
        Cast = 2
    }

    // Constants for Feats
    enum PirateFeat {
        // Bashy Pirates
        Melee_Weak = 0,

        // Sterner Bashy Pirates
        Melee_Strong = 1,

        // Shooty Pirates
        Ranged = 2,

        // Harder to Stun
        StunImmune = 3,

        // Stunnier
        Stun = 4,

        // Sucky Pirates
        Drain = 5,

        // Boss Power First
        Boss_Power_1 = 6,

        // Boss Power Second
        Boss_Power_2 = 7,

        // Boss Power Third
        Boss_Power_3 = 8,

        // Boss Power Fourth
        Boss_Power_4 = 9,

        // Given by SPAWN SPECIAL; no NinjaFeat shares its id
        Fearmonger = 23
    }

    // Constants for Feats
    enum NinjaFeat {
        // Basic star attack
        Basic_Star = 0,

        // Basic punch attack
        Basic_Punch = 1,

        // Basic kick attack
        Basic_Kick = 2,

        // Normal kick attack
        Spinning_Heel = 3,

        // First art
        Fist_Of_The_Monkey = 4,

        // Paralysis art
        Three_Point_Paralysis_Strike = 5,

        // Cripple legs art
        Screaming_Kick_of_Fury = 6,

        // Quickest hits
        Rain_Of_Blows = 7,

        // Stunning Art
        Flying_Lotus_Strike = 8,

        // String of kicks
        Dance_Of_Fifty_Kicks = 9,

        // Deadly venom poison in one hit.
        Double_Viper_Strike = 10,

        // Deadly venom poison ranged
        Spitting_Cobra = 11,

        // Drainply
        Withering_Drain = 12,

        // Intense healing drain
        Black_Decay = 13,

        // 3 Damaging shots
        Lightning_Strike = 14,

        // Star shots
        Brilliant_Star = 15,

        // 9 Damaging shots
        Star_Storm = 16,

        // Increased default damage
        Iron_Guts_Brag = 17,

        // Increased Damage Resistance
        Shroud_Of_Undeath = 18,

        // Increases energy Regeneration
        Battle_Mind = 19,

        // Increases the energy consumption for Burst
        Improved_Burst = 20,

        // Increases rate of Energy Regeneration
        Improved_Energy_Regeneration = 21,

        // Increases rate of Health Regeneration
        Improved_Health_Regeneration = 22
    }

    /// <summary>
    /// Pirate factions are 0 to 3, so rand.Next(4) in CreateNewPirate picks only from them. Ninja
    /// is 6, and any value other than Ninja is treated as an enemy.
    /// </summary>
    enum UnitFaction {
        None = -1,
        Pirate_A = 0,
        Pirate_B = 1,
        Pirate_C = 2,
        Pirate_E = 3,
        Sharkbeard = 4,
        Takaliu = 5,
        Ninja = 6,

    }

    enum ProjectileType {
      Bullet = 0,
      Dagger = 1,
      ThrowingStar = 2
    }

    // AI
    enum UnitAIState {
        /// <summary>
        /// Dead is -1, which keeps 0 for Patrol.
        /// </summary>
        Dead = -1,
        Patrol = 0,
        Wait = 1,
        Engage = 2
    }

    // Status
    enum UnitStatus {
        /// <summary>
        /// Stealth is 2 and is checked directly by the tab's stealth button.
        /// </summary>
        Dead = -1,
        Dying = 0,
        Normal = 1,
        Stealth = 2,
        Stunned = 3
    }

    // Music ids for SoundManager.SetMusicSong
    enum AudioIDReference {
        Ninja_Theme_1 = 0
    }

    // Portraits that UnitDialog.NewDialog draws, named by their textures
    enum PortraitID {
        Ninja_1 = 0,
        Ninja_2 = 1,
        Ninja_3 = 2,
        Pirate_A = 3,
        Pirate_B = 4,
        Pirate_C = 5,
        Pirate_E = 6,
        Sharkbeard = 7,
        Takaliu_A = 8,
        Takaliu_B = 9
    }

    // Kinds of floating text
    enum TextEventType {
        Combat = 3
    }

    /// <summary>
    /// Facing from one tile toward another, valued as the facing numbers AnimationMaster draws
    /// (0 back, 2 right, 4 front, 6 left on screen). A step of +X goes right-down on screen and
    /// +Y left-down.
    /// </summary>
    enum DirectionFacing {
        West = 0,
        North_West = 1,
        South = 2,
        South_East = 3,
        East = 4,
        North_East = 5,
        North = 6,
        South_West = 7
    }
}
