/*
 * Message type for profile updates, carrying one string through the CommunityToolkit messenger.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace LorbeTo.Services.Messaging;

public class ProfileUpdateMessagingService : ValueChangedMessage<string>
{
    public ProfileUpdateMessagingService(string message) : base(message)
    {
    }

}
