/*
 * Message type carrying one string; FirebaseService sends it whenever a notification push arrives.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace LorbeTo.Services.Messaging;

public class PushNotificationRecieved : ValueChangedMessage<string>
{
    public PushNotificationRecieved(string message) : base(message)
    {
    }

}
