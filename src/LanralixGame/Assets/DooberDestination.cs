using System;
using UnityEngine;

// Where a DooberReceiver sends the doobers of one item (instead of the top bar).
[Serializable]
public class DooberDestination
{
    public string itemId;
    public GameObject destination;
}
