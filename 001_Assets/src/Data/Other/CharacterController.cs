using Peldedex.Achievements;
using UnityEngine;

public enum EPlayerWeaponType
{
    /// <summary>
    /// None is zero, the value a new field holds before one is chosen.
    /// </summary>
    None = 0,
    Laser = 1,
    Voice = 2,
    Guitar = 3,
    Drum = 4,
    /// <summary>
    /// Code and saved data use RedPhosphorus and 5. Only the inspector shows "Lust/RedPhosphorus".
    /// </summary>
    [InspectorName("Lust/RedPhosphorus")]
    RedPhosphorus = 5,
    /// <summary>
    /// Listed under Sloth in the inspector, although its value sits among the early unprefixed
    /// entries.
    /// </summary>
    [InspectorName("Sloth/BlackHole")]
    BlackHole = 6,

    // @UnleashedPotentialSoundwave
    // @Begin
    UnleashedPotential = 7,
    // @End
    // @HailOfBlades
    HailOfBlades = 8,

    // @PoisonTipBullet
    // @Begin
    [InspectorName("Envy/PoisonTip")]
    PoisonTip = 9,
    // @End
    // @ShadowViper
    // @Begin
    [InspectorName("Envy/ShadowViper")]
    ShadowViper = 10,
    // @End
    // @Expunge
    // @Begin
    [InspectorName("Envy/Expunge")]
    Expunge = 11,
    // @End
    // @AquaRegiaSmash
    // @Begin
    [InspectorName("Envy/Aqua Regia")]
    AquaRegia = 12,
    // @End
    // @AfterImage
    // @Begin
    [InspectorName("Envy/Afterimage")]
    AfterImage = 13,
    // @End
    // @AccurateStrike
    // @Begin
    [InspectorName("Envy/Accurate Strike")]
    AccurateStrike = 14,
    // @End
    // @ReapingWinds
    // @Begin
    [InspectorName("Envy/Reaping Winds")]
    ReapingWinds = 15,
    // @End
    // @TwoFacedStrike
    // @Begin
    [InspectorName("Envy/Two Faced")]
    TwoFaced = 16,
    // @End
    // @LamentingScreech
    // @Begin
    [InspectorName("Main/Lamenting Screech")]
    LamentingScreech = 17,
    // @End

    // @Regurgitate
    // @Begin
    [InspectorName("Gluttony/Regurgitate")]
    Regurgitate = 18,
    // @End
    // @BallNChain
    // @Begin
    [InspectorName("Gluttony/Ball N Chain")]
    BallNChain = 19,
    // @End
    // @BiggerPortions
    // @Begin
    [InspectorName("Gluttony/Bigger Portions")]
    BiggerPortions = 20,
    // @End
    // @Thrash
    // @Begin
    [InspectorName("Gluttony/Thrash")]
    Thrash = 21,
    // @End
    // @NothingWasted
    // @Begin
    [InspectorName("Gluttony/Nothing Wasted")]
    NothingWasted = 22,
    // @End
    // @Pilfer
    // @Begin
    [InspectorName("Gluttony/Pilfer")]
    Pilfer = 23,
    // @End
    // @SnackTime
    // @Begin
    [InspectorName("Gluttony/Snacktime")]
    SnackTime = 24,
    // @End

    // @FallOfIdeals
    // @Begin
    [InspectorName("Devil/Fall Of Ideals")]
    FallOfIdeals = 25,
    // @End
    // @Sabotage
    // @Begin
    [InspectorName("Devil/Sabotage")]
    Sabotage = 26,
    // @End
    // @BondedByBlood
    // @Begin
    [InspectorName("Devil/Bonded By Blood")]
    BondedByBlood = 27,
    // @End
    // @StillLife
    // @Begin
    [InspectorName("Devil/Still Life")]
    StillLife = 28,
    // @End
    // @SubliminalVerses
    // @Begin
    [InspectorName("Devil/Subliminal Verses")]
    SubliminalVerses = 29,
    // @End
    // @HardWired
    // @Begin
    [InspectorName("Devil/Hardwired")]
    HardWired = 30,
    // @End
    // @LostForever
    // @Begin
    [InspectorName("Devil/Lost Forever")]
    LostForever = 31,
    // @End
    // @InhumanRampage
    // @Begin
    [InspectorName("Devil/Inhuman Rampage")]
    InhumanRampage = 32,
    // @End
    // @PieceOfMind
    // @Begin
    [InspectorName("Devil/Piece Of Mind")]
    PieceOfMind = 33,
    // @End
    // @ReignInBlood
    // @Begin
    [InspectorName("Devil/Reign In Blood")]
    ReignInBlood = 34,
    // @End
    // @Crescendoom
    // @Begin
    [InspectorName("Lust/Crescendoom")]
    Crescendoom = 35,
    // @End
    // @Allure
    // @Begin
    [InspectorName("Lust/Allure")]
    Allure = 36,
    // @End
    // @MyFavoriteToy
    // @Begin
    [InspectorName("Lust/My Favorite Toy")]
    MyFavoriteToy = 37,
    // @End
    // @DodgeThis
    // @Begin
    [InspectorName("Lust/Dodge This")]
    DodgeThis = 38,
    // @End
    // @NoSafeword
    // @Begin
    [InspectorName("Lust/No Safeword")]
    NoSafeword = 39,
    // @End
    // @LonelyGhost
    // @Begin
    [InspectorName("Lust/Lonely Ghost")]
    LonelyGhost = 40,
    // @End
    // @Marasmus
    // @Begin
    [InspectorName("Wrath/Marsmus")]
    Marasmus = 41,
    // @End
    // @SledgehammerJustice
    // @Begin
    [InspectorName("Wrath/Sledgehammer Justice")]
    SledgehammerJustice = 42,
    // @End
    // @Chaosphere
    // @Begin
    [InspectorName("Wrath/Chaosphere")]
    Chaosphere = 43,
    // @End
    // @Mantra
    // @Begin
    [InspectorName("Wrath/Mantra")]
    Mantra = 44,
    // @End
    // @Clayman
    // @Begin
    [InspectorName("Wrath/Clayman")]
    Clayman = 45,
    // @End
    // @TempestOfBlade
    // @Begin
    [InspectorName("Wrath/Tempest of Blade")]
    TempestOfBlade = 46,
    // @End
    // @Strife
    // @Begin
    [InspectorName("Wrath/Strife")]
    Strife = 47,
    // @End
    // @CursedGuitar
    // @Begin
    [InspectorName("Main/Cursed Guitar")]
    CursedGuitar = 48,
    // @End
    // @SkullCrusher
    // @Begin
    [InspectorName("Main/Skullcrusher Bass")]
    SkullcrusherBass = 49,
    // @End
    // @BlowMeAway
    // @Begin
    [InspectorName("Wrath/Blow Me Away")]
    BlowMeAway = 50,
    // @End
    // @Sinkfist
    // @Begin
    [InspectorName("Greed/SinkFist")]
    SinkFist = 51,
    // @End
    // @HeavyCrowns
    // @Begin
    [InspectorName("Greed/HeavyCrowns")]
    HeavyCrowns = 52,
    // @End
    // @MoneyShot
    // @Begin
    [InspectorName("Greed/MoneyShot")]
    MoneyShot = 53,
    // @End
    // @Decadence
    // @Begin
    [InspectorName("Greed/Decadence")]
    Decadence = 54,
    // @End
    // @SeeingRed
    // @Begin
    [InspectorName("Greed/SeeingRed")]
    SeeingRed = 55,
    // @End
    // @GreenVision
    // @Begin
    [InspectorName("Greed/GreenVision")]
    GreenVision = 56,
    // @End
    // @FreeHate
    // @Begin
    [InspectorName("Greed/FreeHate")]
    FreeHate = 57,
    // @End
    // @IceQueen
    // @Begin
    [InspectorName("Sloth/IceQueen")]
    IceQueen = 58,
    // @End
    // @DeadWeight
    // @Begin
    [InspectorName("Sloth/DeadWeight")]
    DeadWeight = 59,
    // @End
    // @BowDown
    // @Begin
    [InspectorName("Sloth/BowDown")]
    BowDown = 60,
    // @End
    // @ZickZack
    // @Begin
    [InspectorName("Sloth/ZickZack")]
    ZickZack = 61,
    // @End
    // @DownWithTheSickness
    // @Begin
    [InspectorName("Sloth/DownWithTheSickness")]
    DownWithTheSickness = 62,
    // @End
    // @WarSpeggs
    // @Begin
    [InspectorName("Pride/WarSpeggs")]
    WarSpeggs = 63,
    // @End
    // @CircleWithMe
    // @Begin
    [InspectorName("Pride/CircleWithMe")]
    CircleWithMe = 64,
    // @End
    // @BulletWithYourName
    // @Begin
    [InspectorName("Pride/BulletWithYourName")]
    BulletWithYourName = 65,
    // @End
    // @Metropolice
    // @Begin
    [InspectorName("Pride/Metropolice")]
    Metropolice = 66,
    // @End
    // @BeautifulPeople
    // @Begin
    [InspectorName("Pride/BeautifulPeople")]
    BeautifulPeople = 67,
    // @End
    // @FuryOfTheStorm
    // @Begin
    [InspectorName("Pride/FuryOfTheStorm")]
    FuryOfTheStorm = 68,
    // @End
}
