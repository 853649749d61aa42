using System;
using UnityEngine;

// The looks of one kind of board square (set in the inspector on DesignInformation).
[Serializable]
public class SpecialBoardColor
{
    public SpecialBoardTileType tileType;
    public Sprite sprite;
    public Sprite highlightSprite;
    public Color highlightParticleColor;
}
