/*
 * Kinds of skill call that can be recognized, with Load as the zero default.
 */
namespace TinyChat;

public enum SkillCallKind
{
    Load,
    ReadResource,
    RunScript,
}
