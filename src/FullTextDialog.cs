/*
 * Shows a text in a resizable window as a read-only, word-wrapped, vertically scrolling text box.
 * Escape closes the window and Ctrl+A selects all the text.
 */
namespace TinyChat;

using System.Drawing;
using System.Windows.Forms;

internal sealed class FullTextDialog : Form
{
    private readonly TextBox _textBox;

    internal FullTextDialog(string title, string text, Font? font)
    {
        // Layout values below are in 96-DPI units and scale with the display.
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.AutoScaleDimensions = new SizeF(96F, 96F);

        this.ClientSize = new Size(720, 480);
        // Lets the form's OnKeyDown see keys before the focused text box does, which is what makes
        // Escape and Ctrl+A work.
        this.KeyPreview = true;
        this.MinimumSize = new Size(320, 200);
        this.MinimizeBox = false;
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = title;

        // Line endings are normalized to CRLF because a multiline TextBox breaks lines only on
        // "\r\n".
        _textBox = new TextBox
        {
            AccessibleName = title,
            BackColor = SystemColors.Window,
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Text = text.ReplaceLineEndings("\r\n"),
            WordWrap = true
        };
        if (font is not null)
        {
            _textBox.Font = font;
        }
        this.Controls.Add(_textBox);
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Puts the caret at the start with nothing selected, so the text opens unhighlighted and
        // scrolled to the top.
        _textBox.Select(0, 0);
        _textBox.Focus();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.KeyCode == Keys.Escape)
        {
            e.Handled = true;
            this.Close();
            return;
        }

        // An exact KeyData match, so Ctrl+Shift+A does not trigger it. SuppressKeyPress stops the
        // keystroke from reaching the text box.
        if (e.KeyData == (Keys.Control | Keys.A))
        {
            e.Handled = true;
            e.SuppressKeyPress = true;
            _textBox.SelectAll();
        }
    }
}
