/// <summary>
/// Kinds of banner; Unknown, the first value, is the default.
/// </summary>
public enum BannerType
{
    Unknown,
    Champ,
    Clubs,
    Collection,
    Friend,
    IAP,
    Mission,
    Skin,
    Static,
    StoryMode,
    Tutorial,
}
