using System.Drawing;
using System.Windows.Forms;

namespace TinyChat;

/// <summary>
/// Implemented by composite input controls that own multiple child editors.
/// </summary>
public interface IChatInputAppearanceControl
{
    /// <summary>
    /// These apply to every child editor, not just the outer control.
    /// </summary>
    Color EditorBackColor { get; set; }
    Color EditorForeColor { get; set; }
    BorderStyle EditorBorderStyle { get; set; }
    string PlaceholderText { get; set; }
}
