/// <summary>
/// How a puzzle is played; HudPanel starts its tray in the default mode, Normal.
/// </summary>
public enum GameMode
{
    Normal = 0
}

/// <summary>
/// What a layer of a layered puzzle draws; every layer that names no avatar or shader is an image.
/// </summary>
public enum LayerKind
{
    Image = 0,
    Avatar,
    Shader
}

/// <summary>
/// The kind number of a layer track; the layers read it back as the number in the catalogue.
/// </summary>
public enum EffectKind
{
}

/// <summary>
/// Where a screen is in its transition: coming in, shown, going out, or covered.
/// </summary>
public enum ScreenState
{
    TransitionIn = 0,
    Active,
    TransitionOut,
    Hidden
}

/// <summary>
/// Locations of the game's data files.
/// </summary>
public static class DataManager
{
    /// <summary>
    /// The XACT settings file, relative to the program folder.
    /// </summary>
    public static string SettingsFile = "Content/Audio/Sounds.xgs";
}
