/*
 * Message control for reasoning output, adding a switch that allows or prevents expansion.
 */
namespace TinyChat;

public interface IReasoningMessageControl : IChatMessageControl
{
    bool AllowExpand { get; set; }
}
