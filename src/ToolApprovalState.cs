/*
 * Approval states of a tool call; None is the zero default.
 */
namespace TinyChat;

public enum ToolApprovalState
{
    None,
    Pending,
    Approved,
    Rejected,
}
