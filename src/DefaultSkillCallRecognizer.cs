using System;
using System.Collections.Generic;
using System.Text.Json;

namespace TinyChat;

/// <summary>
/// Recognizes the canonical Agent Skills tools by tool name and the canonical skill-name argument.
/// </summary>
public class DefaultSkillCallRecognizer : ISkillCallRecognizer
{
    /// <summary>The tool name used by <c>TinyChatSkillsProvider</c> to load a skill.</summary>
    public const string LOAD_SKILL_TOOL_NAME = "load_skill";

    /// <summary>The tool name used by <c>TinyChatSkillsProvider</c> to read a skill resource.</summary>
    public const string READ_SKILL_RESOURCE_TOOL_NAME = "read_skill_resource";

    /// <summary>The tool name used by <c>TinyChatSkillsProvider</c> to run a skill script.</summary>
    public const string RUN_SKILL_SCRIPT_TOOL_NAME = "run_skill_script";

    /// <summary>Gets or sets the configured name of the load-skill tool.</summary>
    public string LoadSkillToolName { get; set; } = LOAD_SKILL_TOOL_NAME;

    /// <summary>Gets or sets the configured name of the read-skill-resource tool.</summary>
    public string ReadSkillResourceToolName { get; set; } = READ_SKILL_RESOURCE_TOOL_NAME;

    /// <summary>Gets or sets the configured name of the run-skill-script tool.</summary>
    public string RunSkillScriptToolName { get; set; } = RUN_SKILL_SCRIPT_TOOL_NAME;

    /// <summary>
    /// Gets or sets the names of the skills know by the skill provider.
    /// Optional and can be <see langword="null"/> when unknown.
    /// </summary>
    public System.Collections.Generic.ISet<string>? KnownSkillNames { get; set; }

    /// <inheritdoc />
    public virtual SkillCallInfo? Recognize(string functionName, IReadOnlyDictionary<string, object?>? arguments)
    {
        // Names are matched ordinally against the current property values, so "Load_Skill" does
        // not match the default "load_skill".
        if (string.Equals(functionName, LoadSkillToolName, StringComparison.Ordinal))
        {
            return this.Create(SkillCallKind.Load, arguments, null);
        }

        if (string.Equals(functionName, ReadSkillResourceToolName, StringComparison.Ordinal))
        {
            return this.Create(SkillCallKind.ReadResource, arguments, "resourceName");
        }

        if (string.Equals(functionName, RunSkillScriptToolName, StringComparison.Ordinal))
        {
            return this.Create(SkillCallKind.RunScript, arguments, "scriptName");
        }

        return null;
    }

    private SkillCallInfo? Create(SkillCallKind kind, IReadOnlyDictionary<string, object?>? arguments, string? itemArgumentName)
    {
        // All three kinds require skillName. A missing, null or whitespace value makes the call
        // unrecognized.
        var skillName = GetString(arguments, "skillName");
        if (string.IsNullOrWhiteSpace(skillName))
        {
            return null;
        }

        // A null set accepts any skill name. Otherwise membership follows the set's own comparer.
        if (KnownSkillNames != null && !KnownSkillNames.Contains(skillName))
        {
            return null;
        }

        // Loading needs only the skill name. Resource reads and script runs also need a non-blank
        // item name.
        if (itemArgumentName is null)
        {
            return new SkillCallInfo(kind, skillName);
        }

        var itemName = GetString(arguments, itemArgumentName);
        return string.IsNullOrWhiteSpace(itemName) ? null : new SkillCallInfo(kind, skillName, itemName);
    }

    private static string? GetString(IReadOnlyDictionary<string, object?>? arguments, string name)
    {
        // A null dictionary and a missing key both yield null, just like a blank value.
        if (arguments is null || !arguments.TryGetValue(name, out var value))
        {
            return null;
        }

        if (value is JsonElement element && element.ValueKind == JsonValueKind.String)
        {
            return element.GetString();
        }

        // Other values, including non-string JSON elements, fall back to ToString(). A null value
        // yields null.
        return value?.ToString();
    }
}
