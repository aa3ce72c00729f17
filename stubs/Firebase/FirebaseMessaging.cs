// Stands in for Firebase Cloud Messaging (Firebase.Messaging): a handler of TokenReceived gets this install's
// token at a later frame, as after registering with the service. No push message ever arrives here.
using System;
using Firebase.InstanceId;
using StandIns;

namespace Firebase.Messaging
{
    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }

        internal TokenReceivedEventArgs(string token) { Token = token; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        internal MessageReceivedEventArgs() { }
    }

    public static class FirebaseMessaging
    {
        static EventHandler<TokenReceivedEventArgs> tokenReceived;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                Later.Run(() => value(null, new TokenReceivedEventArgs(FirebaseInstanceId.Token)));
            }
            remove { tokenReceived -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        internal static void Restart()
        {
            tokenReceived = null;
            MessageReceived = null;
        }
    }
}
