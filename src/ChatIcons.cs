namespace TinyChat;

/// <summary>
/// Text glyphs and colours shared by the message controls.
/// </summary>
internal static class ChatIcons
{
    internal const string Tool = "⚙";
    internal const string Skill = "✦";

    internal static readonly Color ErrorColor = Color.Firebrick;
    internal static readonly Color WarningColor = Color.DarkOrange;
}
