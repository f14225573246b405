namespace TinyChat;

/// <summary>
/// Identifies a function call as one of the Agent Skills tool calls.
/// </summary>
/// <param name="Kind">Whether the call loads, reads a resource of, or runs a script for a skill.</param>
/// <param name="SkillName">The <c>skillName</c> argument value.</param>
/// <param name="ItemName">The <c>resourceName</c> or <c>scriptName</c> argument value, where applicable.</param>
public sealed record SkillCallInfo(SkillCallKind Kind, string SkillName, string? ItemName = null);
