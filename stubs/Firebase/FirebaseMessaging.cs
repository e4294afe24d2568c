// Stand-in for Firebase Cloud Messaging (Firebase.Messaging). Not the real SDK: offline, so no
// registration token and no message ever arrives; handlers are only kept.
using System;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
