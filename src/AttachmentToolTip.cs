namespace TinyChat;

/// <summary>
/// The attachment tooltip over a WinForms ToolTip; one instance serves all controls of its owner.
/// </summary>
internal sealed class AttachmentToolTip : IAttachmentToolTip
{
    private readonly ToolTip _toolTip = new();

    public void Set(Control control, string title, string text)
    {
        _toolTip.ToolTipTitle = title;
        _toolTip.SetToolTip(control, text);
    }

    public void Dispose() => _toolTip.Dispose();
}
