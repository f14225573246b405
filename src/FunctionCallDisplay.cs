/*
 * Turns the state of a function call into display pieces: icon, title, status glyph, header and
 * status kind. GetStatus and GetStatusKind test conditions in the same order, so the glyph and the
 * kind always agree.
 */
namespace TinyChat;


internal static class FunctionCallDisplay
{
    internal const string APPROVE_GLYPH = "✔";
    internal const string REJECT_GLYPH = "✖";

    internal static string GetIcon(FunctionCallMessageContent content)
        => content.Skill is not null ? ChatIcons.Skill : ChatIcons.Tool;

    internal static string GetTitle(FunctionCallMessageContent content)
    {
        // A skill call shows the skill name, or "SkillName › ItemName" when an item is set. Any
        // other call shows its function name.
        var skill = content.Skill;
        if (skill is null)
            return content.Name;
        return skill.ItemName is null
            ? skill.SkillName
            : string.Concat(skill.SkillName, " › ", skill.ItemName);
    }

    /// <summary>
    /// Approval state wins over execution state, and the warning glyph appears only once the call
    /// has stopped executing and has an error.
    /// </summary>
    internal static string GetStatus(FunctionCallMessageContent content)
        => content.ApprovalState == ToolApprovalState.Pending ? "?"
            : content.ApprovalState == ToolApprovalState.Rejected ? REJECT_GLYPH
            : content.IsFunctionExecuting ? "..."
            : !content.HasError ? APPROVE_GLYPH
            : "⚠";

    /// <summary>
    /// For example, a finished call without error named get_weather gives "get_weather ✔".
    /// </summary>
    internal static string GetHeader(FunctionCallMessageContent content)
        => GetTitle(content) + " " + GetStatus(content);

    internal static FunctionCallStatus GetStatusKind(FunctionCallMessageContent content)
        => content.ApprovalState == ToolApprovalState.Pending ? FunctionCallStatus.Pending
            : content.ApprovalState == ToolApprovalState.Rejected ? FunctionCallStatus.Rejected
            : content.IsFunctionExecuting ? FunctionCallStatus.Executing
            : !content.HasError ? FunctionCallStatus.Succeeded
            : FunctionCallStatus.Failed;
}
