using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A letter tile of a letter collection: its background and the letter, shown as owned or not
/// </summary>
public class LettersCollectionLetter : MonoBehaviour
{
    public Image backgroundImage;
    public Text letterOwned;
    public Text letterUnowned;
}
