namespace belreren.Language;

/// <summary>
/// Language keys (LanguageManager.GetLanguageValue) that callers name through nameof; Language/English.xaml holds their texts.
/// </summary>
public static class LanguageKeys
{
    public const string AddPlaylist = nameof(AddPlaylist);
    public const string EditPlaylist = nameof(EditPlaylist);
    public const string SelectFile = nameof(SelectFile);
    public const string All = nameof(All);
    public const string Images = nameof(Images);
    public const string NameCannotBeEmpty = nameof(NameCannotBeEmpty);
    public const string AddressCannotBeEmpty = nameof(AddressCannotBeEmpty);
    public const string Prompt = nameof(Prompt);
}
