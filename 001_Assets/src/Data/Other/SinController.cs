/*
 * Passive abilities a player can hold, each labelled in the inspector as sin, slash, name, so the
 * dropdown groups them under that sin. Values run 1 to 29 with None as zero. Unity stores
 * serialized enum fields by number, so inserting or renumbering entries changes what saved assets
 * mean.
 */
using Peldedex.Achievements;
using UnityEngine;

public enum EPlayerPassiveType
{
    None = 0,

    // @Lust 
    [InspectorName("Lust/Pheromones")]
    Pheromones = 1,

    [InspectorName("Lust/Scram")]
    Scram = 2,

    // @Envy
    [InspectorName("Envy/Blight")]
    Blight = 3,    
    
    // @Envy
    [InspectorName("Envy/TerminalVelocity")]
    TerminalVelocity = 4,

    [InspectorName("Envy/FeintAttack")]
    FeintAttack = 5,

    /// <summary>
    /// The label Envy/Afterimage also belongs to AfterImage in EPlayerWeaponType, which is 13 there
    /// and 6 here, so the two enums cannot be converted into each other by number.
    /// </summary>
    [InspectorName("Envy/Afterimage")]
    AfterImage = 6,

    // @Gluttony
    [InspectorName("Gluttony/GluttonForPunishment")]
    GluttonForPunishment = 7,

    [InspectorName("Gluttony/LimitlessHunger")]
    LimitlessHunger = 8,

    [InspectorName("Gluttony/DeathGrowl")]
    DeathGrowl = 9,

    [InspectorName("Gluttony/WreckingBall")]
    WreckingBall = 10,

    // @Wrath
    [InspectorName("Wrath/StAnger")]
    StAnger = 11,

    [InspectorName("Wrath/AppetiteForDestruction")]
    AppetiteForDestruction = 12,

    [InspectorName("Wrath/ShoveIt")]
    ShoveIt = 13,
    
    // @Devil
    [InspectorName("Devil/Subliminal Verses")]
    SubliminalVerses = 14,

    /// <summary>
    /// The Devil entries here are 14 to 19, while the weapon-type entries with the same names are
    /// 29 to 34.
    /// </summary>
    [InspectorName("Devil/Hardwired")]
    HardWired = 15,

    [InspectorName("Devil/Lost Forever")]
    LostForever = 16,

    [InspectorName("Devil/Inhuman Rampage")]
    InhumanRampage = 17,

    [InspectorName("Devil/Piece Of Mind")]
    PieceOfMind = 18,

    [InspectorName("Devil/Reign In Blood")]
    ReignInBlood = 19,

    // @Greed
    [InspectorName("Greed/Glitzkrieg")]
    Glitzkrieg = 20,

    [InspectorName("Greed/UsefulSacrifice")]
    UsefulSacrifice = 21,

    [InspectorName("Greed/Impermancence")]
    Impermancence = 22,

    // @Sloth
    [InspectorName("Sloth/KickstartMyHeart")]
    KickstartMyHeart = 23,

    [InspectorName("Sloth/RockOfAges")]
    RockOfAges = 24,

    [InspectorName("Sloth/GhostInTheFog")]
    GhostInTheFog = 25,

    [InspectorName("Sloth/Psychosocial")]
    Psychosocial = 26,

    // @Pride
    [InspectorName("Pride/LikeAVillain")]
    LikeAVillain = 27,

    [InspectorName("Pride/Jagdzeit")]
    Jagdzeit = 28,

    [InspectorName("Pride/VAN")]
    VAN = 29
}
