/*
 * Message type carrying one string value through the CommunityToolkit messenger to recipients
 * registered for it.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace LorbeTo.Services.Messaging;

public class UnReadNoficationMessagingService :ValueChangedMessage<string>

{
    public UnReadNoficationMessagingService(string message) : base(message)
    {
    }
}
