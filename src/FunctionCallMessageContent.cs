using System.ComponentModel;
using Microsoft.Extensions.AI;

namespace TinyChat;

/// <summary>
/// One tool call of the model, with its result once the tool has run and its approval, if it
/// needed one.
/// </summary>
public sealed class FunctionCallMessageContent(FunctionCallContent functionCall, SkillCallInfo? skill) : IChatMessageContent
{
    private FunctionResultContent? _result;
    private ToolApprovalState _approvalState;

    public FunctionCallContent FunctionCall { get; } = functionCall;

    public string Name => FunctionCall.Name;

    public SkillCallInfo? Skill { get; } = skill;

    /// <summary>
    /// The approval request this call came with; null when the call needed no approval.
    /// </summary>
    public ToolApprovalRequestContent? ApprovalRequest { get; internal set; }

    public FunctionResultContent? Result
    {
        get => _result;
        set
        {
            _result = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Result)));
        }
    }

    public ToolApprovalState ApprovalState
    {
        get => _approvalState;
        set
        {
            _approvalState = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ApprovalState)));
        }
    }

    /// <summary>
    /// True until a result arrives.
    /// </summary>
    public bool IsFunctionExecuting => Result is null;

    public bool HasError => Result?.Exception is not null;

    public object Content => FunctionCall;

    public event PropertyChangedEventHandler? PropertyChanged;

    public override string ToString() => Name;
}
