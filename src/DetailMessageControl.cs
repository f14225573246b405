/*
 * Base for collapsible message controls: it holds whether details may open and the length and line
 * limits their text is cut to, starting from DetailTextTruncation's defaults. Each setter stores
 * the value and calls RefreshMessageDisplay, so the subclass's UpdateDisplay applies it at once,
 * inside the layout events.
 */
namespace TinyChat;

/// <summary>
/// A message control whose details open under its header, cut by the truncation limits.
/// </summary>
internal abstract class DetailMessageControl(IChatMessage message) : ChatMessageControlBase(message), IChatMessageTruncationControl
{
    private bool _allowExpand = true;
    private int _maximumDetailTextLength = DetailTextTruncation.DEFAULT_MAXIMUM_LENGTH;
    private int _maximumDetailTextLines = DetailTextTruncation.DEFAULT_MAXIMUM_LINES;

    public bool AllowExpand
    {
        get => _allowExpand;
        set
        {
            _allowExpand = value;
            RefreshMessageDisplay();
        }
    }

    public int MaximumDetailTextLength
    {
        get => _maximumDetailTextLength;
        set
        {
            _maximumDetailTextLength = value;
            RefreshMessageDisplay();
        }
    }

    public int MaximumDetailTextLines
    {
        get => _maximumDetailTextLines;
        set
        {
            _maximumDetailTextLines = value;
            RefreshMessageDisplay();
        }
    }
}
