// Stand-in for Firebase's Firebase.Functions.FunctionsException: a function's failure; its message is the status
// code name the client parses (e.g. "NotMatchmakingGame", "NoClubWithThatIdFailure"), or "INTERNAL".
using System;

namespace Firebase.Functions
{
    public sealed class FunctionsException : Exception
    {
        internal FunctionsException(string message) : base(message)
        {
        }
    }
}
