using System.Windows.Forms;

namespace TinyChat;

/// <summary>
/// Small hover tooltip used by the attachment UI (input chips and message bubbles).
/// </summary>
internal interface IAttachmentToolTip : IDisposable
{
    /// <summary>
    /// Shows the tooltip for <paramref name="control"/> with the given title and text.
    /// </summary>
    void Set(Control control, string title, string text);
}
