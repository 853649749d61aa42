/*
 * Declares seven exception types for an unknown move type, passive action, save format, champ,
 * skin, objective or anim action type. Each one only passes its message to Exception, so callers
 * can tell them apart by type alone.
 */
using System;
using UnityEngine;

public class UnknownMoveTypeException : Exception
{
    public UnknownMoveTypeException(string message) : base(message) {}
}

public class UnknownPassiveActionException : Exception
{
    public UnknownPassiveActionException(string message) : base(message) {}
}

public class UnknownSaveFormatException : Exception
{
    public UnknownSaveFormatException(string message) : base(message) {}
}

public class UnknownChampException : Exception
{
    public UnknownChampException(string message) : base(message) {}
}

public class UnknownSkinException : Exception
{
    public UnknownSkinException(string message) : base(message) {}
}

public class UnknownObjectiveException : Exception
{
    public UnknownObjectiveException(string message) : base(message) {}
}

public class UnknownAnimActionTypeException : Exception
{
    public UnknownAnimActionTypeException(string message) : base(message) {}
}
