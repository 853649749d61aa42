using UnityEngine;

// The frame drawn around a word's squares on the board (the word range prefab); its sprite is sized to the range.
public class RangeOutline : MonoBehaviour
{
    public SpriteRenderer outline;
}
