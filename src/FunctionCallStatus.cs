/*
 * Internal states of a function call's lifecycle, with Pending as the zero default.
 */
namespace TinyChat;

internal enum FunctionCallStatus
{
    Pending,
    Executing,
    Succeeded,
    Failed,
    Rejected,
}
