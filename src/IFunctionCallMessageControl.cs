/*
 * Message control for function calls, adding a switch that allows or prevents expansion.
 */
namespace TinyChat;

public interface IFunctionCallMessageControl : IChatMessageControl
{
    bool AllowExpand { get; set; }
}
