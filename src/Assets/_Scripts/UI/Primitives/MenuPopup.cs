/*
 * Empty marker component for popups that adds no members or behaviour.
 */
using UnityEngine;

public class MenuPopup : MonoBehaviour
{
}
