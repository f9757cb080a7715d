/*
 * Wraps a session string in a toolkit value-changed message for messenger broadcasts.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace LorbeTo.MessagingServices
{
    public class SessionMessagingService(string value) : ValueChangedMessage<string>(value);
}
