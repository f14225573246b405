/*
 * Checks that DefaultSkillCallRecognizer maps the three skill tool names to a SkillCallKind. The
 * result carries the skill name and, for resources and scripts, the item name; anything else gives
 * null. Arguments builds the argument dictionary a function call would carry.
 */
using System.Text.Json;

namespace TinyChat.Tests;

public class DefaultSkillCallRecognizerTests
{
    [Fact]
    public void RecognizesEachKindWithItsItem()
    {
        var recognizer = new DefaultSkillCallRecognizer();

        // A skillName given as a JSON string element is read like a plain string.
        Assert.Equal(new SkillCallInfo(SkillCallKind.Load, "docs"), recognizer.Recognize("load_skill", Arguments(("skillName", JsonDocument.Parse("\"docs\"").RootElement))));
        Assert.Equal(new SkillCallInfo(SkillCallKind.ReadResource, "docs", "a.md"), recognizer.Recognize("read_skill_resource", Arguments(("skillName", "docs"), ("resourceName", "a.md"))));
        Assert.Equal(new SkillCallInfo(SkillCallKind.RunScript, "docs", "run.py"), recognizer.Recognize("run_skill_script", Arguments(("skillName", "docs"), ("scriptName", "run.py"))));
    }

    [Fact]
    public void AMissingOrUnknownSkillOrOtherToolIsNoSkillCall()
    {
        // Once KnownSkillNames is set, a skill outside that set is not a skill call.
        var recognizer = new DefaultSkillCallRecognizer { KnownSkillNames = new HashSet<string> { "docs" } };

        Assert.Null(recognizer.Recognize("load_skill", null));
        Assert.Null(recognizer.Recognize("load_skill", Arguments(("skillName", "other"))));
        // A resource name of only whitespace counts as missing.
        Assert.Null(recognizer.Recognize("read_skill_resource", Arguments(("skillName", "docs"), ("resourceName", " "))));
        // The tool name is matched case-sensitively.
        Assert.Null(recognizer.Recognize("Load_Skill", Arguments(("skillName", "docs"))));
    }

    private static IReadOnlyDictionary<string, object?> Arguments(params (string Key, object? Value)[] pairs)
        => pairs.ToDictionary(pair => pair.Key, pair => pair.Value);
}
