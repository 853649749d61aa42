// Stand-in for Firebase's Firebase.Messaging.FirebaseMessaging (push notifications): this device's token, given to
// each TokenReceived handler once, on the loop after it subscribes. No push arrives by itself; a test raises one with
// RaiseMessageReceived (the stand-in's own member).
using System;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        static string token = NewToken();
        static EventHandler<TokenReceivedEventArgs> tokenReceived;

        static string NewToken()
        {
            return "token-" + Guid.NewGuid().ToString("N");
        }

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                FirebaseApp.Later(() =>
                {
                    if (tokenReceived != null && Array.IndexOf(tokenReceived.GetInvocationList(), value) >= 0)
                        value(null, new TokenReceivedEventArgs(token));
                });
            }
            remove { tokenReceived -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Delivers a push message to the MessageReceived handlers, as the device does when one arrives.</summary>
        public static void RaiseMessageReceived(FirebaseMessage message)
        {
            MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message));
        }

        internal static void EndRun()
        {
            tokenReceived = null;
            MessageReceived = null;
            token = NewToken();
        }
    }
}
