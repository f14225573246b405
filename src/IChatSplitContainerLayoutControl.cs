/*
 * Contract for switching whether a split container's splitter is fixed.
 */
namespace TinyChat;

public interface IChatSplitContainerLayoutControl
{
    bool IsSplitterFixed { get; set; }
}
