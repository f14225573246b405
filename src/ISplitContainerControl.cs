/*
 * Contract for a split container that exposes history and input panels and a settable splitter
 * position.
 */
using System.Windows.Forms;

namespace TinyChat;

public interface ISplitContainerControl
{
    Control HistoryPanel { get; }
    Control ChatInputPanel { get; }

    int SplitterPosition { get; set; }
}
