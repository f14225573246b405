namespace TinyChat;

/// <summary>
/// Recognizes agent skill-related tool calls (<c>load_skill</c>, <c>read_skill_resource</c>,
/// <c>run_skill_script</c>) independently of which agent framework produced them.
/// </summary>
public interface ISkillCallRecognizer
{
    /// <summary>
    /// Returns null when the call is not a skill call; the arguments may be null.
    /// </summary>
    SkillCallInfo? Recognize(string functionName, IReadOnlyDictionary<string, object?>? arguments);
}
