/*
 * Holds the version and build number and joins them with a dot.
 */
using UnityEngine;

public static class CurrentBundleVersion
{
    public static readonly string version = "1.0.11";
    public static readonly string buildNumber = "0";

    public static readonly string fullVersion = version + "." + buildNumber;
}
