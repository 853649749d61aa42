using UnityEngine;

// The games list's cell of the retired "second champ" feature (SecondChampManager): MainPage keeps its prefab
// fields and removes a cell if there is one, but no longer makes one.
public class SecondChampMainPageCell : MonoBehaviour
{
}
