public enum AssetType
{
    SkinSprite,
    PowerIcon,
    PowerPrefab,
    PassivePowerPrefab,
    MaterialsSprite,
    ObjectivesSprite,
    TilesSprite,
    MarketingSprite,
    Sound,
    TextAsset,
    AnimatorPrefab,
    ClubIconSprite,
    LetterTile,
    Unknown,
}
