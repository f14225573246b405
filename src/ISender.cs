/*
 * A message sender, identified only by its name.
 */
namespace TinyChat;

public interface ISender
{
    string Name { get; }
}
