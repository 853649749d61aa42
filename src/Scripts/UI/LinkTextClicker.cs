using System.Collections.Generic;
using UnityEngine;

// A text with links in it ("SUPPORTLINK", "TOSLINK", "PPLINK"): its owner fills `urls` with the address of each
// link id, and a tap on a link opens that address.
public class LinkTextClicker : MonoBehaviour
{
    public Dictionary<string, string> urls = new Dictionary<string, string>();

    public void OnLinkClicked(string linkId)
    {
        Application.OpenURL(urls[linkId]);
    }
}
