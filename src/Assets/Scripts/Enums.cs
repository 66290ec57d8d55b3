/// <summary>
/// Declares two callback delegates that take a file name and a success flag, plus the game's shared
/// enums for cubes, cells, colours, sides, modes and states. Several enums end in Noof, which
/// WorldScript casts to int as an array length or loop bound, so new members belong before Noof.
/// </summary>
public delegate void DownloadCallback(string file, bool success);

public delegate void LoadCallback(string file, bool success);

public enum ECameraOrientation {
    PlusZMinusX,
    MinusXMinusZ,
    MinusZPlusX,
    PlusXPlusZ,
    Noof
}

public enum ECellBehaviour {
    Normal,
    YellowPaint,
    RedPaint,
    GreenPaint,
    PinkPaint,
    BluePaint,
    OrangePaint,
    Invalid,
    Ice
}

public enum ECellPrimaryColour {
    Default,
    Red,
    Green,
    Pink,
    Blue,
    Yellow,
    Orange
}

public enum ECellType {
    Empty,
    Random,
    Yellow,
    Red,
    Green,
    Pink,
    Blue,
    Orange,
    Blocker,
    StripeSpecial,
    ColourSpecial,
    BulldozerSpecial,
    BombSpecial
}

public enum EColour {
    Red,
    Green,
    Pink,
    Blue,
    Yellow,
    Orange,
    Black,
    White,
    Noof
}

public enum ECubeSide {
    MinusZ,
    PlusZ,
    MinusY,
    MinusX,
    PlusY,
    PlusX,
    Noof
}

public enum ECubeType {
    Normal,
    Blocker,
    StripeSpecial,
    ColourSpecial,
    BulldozerSpecial,
    BombSpecial,
    Nothing
}

public enum EGameRequirement {
    Moves,
    Time,
    Score,
    Tetris,
    Noof
}

public enum EGameState {
    Invalid,
    Loading,
    Title,
    Ingame,
    LevelEnd,
    Shop,
    DramemexGames
}

/// <summary>
/// Invalid sits at -1, so NoAds takes index 0 and Noof still equals the product count of 1.
/// </summary>
public enum EIAPProducts {
    Invalid = -1,
    NoAds = 0,
    Noof = 1
}

public enum EMusic {
    None,
    TitleMusic,
    IngameMusic,
    StartupMusic
}

public enum EShade {
    Normal,
    Medium,
    Dark,
    Noof
}

/// <summary>
/// WorldScript walks from Left up to Noof over the four sides and pairs Left with Right and Front
/// with Back as opposites.
/// </summary>
public enum ESide {
    Left,
    Front,
    Right,
    Back,
    Noof
}

public enum ESound {
    Click,
    CollectToken,
    Noof
}
