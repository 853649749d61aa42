/*
 * Parses a string into enum T by member name, throwing on no match.
 */
using System;

public static class IxsaFenExtensions {
    public static T ToEnum<T>(this string value) {
        return (T)Enum.Parse(typeof(T), value);
    }
}
