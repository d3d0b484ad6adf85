namespace belreren.Pages.VideoPlayer;

/// <summary>What the player does at the end of a file (SettingsItem.RepeatMode holds it as an int).</summary>
public enum RepeatModeKind
{
    RepeatOff,
    RepeatOne,
    RepeatAll
}
