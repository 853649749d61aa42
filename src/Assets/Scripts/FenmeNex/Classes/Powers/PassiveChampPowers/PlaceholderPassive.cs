/*
 * Passive power that overrides nothing, so every PassivePower default applies.
 */
using UnityEngine;

public class PlaceholderPassive : PassivePower
{
}
