/*
 * Message content held as an untyped, nullable object, with property change notification.
 */
using System.ComponentModel;

namespace TinyChat;

public interface IChatMessageContent : INotifyPropertyChanged
{
    object? Content { get; }
}
