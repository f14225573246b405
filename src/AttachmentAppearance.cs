/*
 * Holds the width and colors used for attachment cards and raises the internal Changed event after
 * each property set, even when the value is unchanged. The expandable converter shows these
 * settings as nested rows in a property grid.
 */
using System.ComponentModel;

namespace TinyChat;

[TypeConverter(typeof(ExpandableObjectConverter))]
public sealed class AttachmentAppearance
{
    internal event EventHandler? Changed;

    private int _cardWidth = 48;
    private Color _backColor = Color.Empty;
    private Color _foreColor = Color.Empty;

    [DefaultValue(48)]
    public int CardWidth
    {
        get => _cardWidth;
        set
        {
            // Values below 40 throw before the field changes or Changed fires, so 39 is rejected
            // and 40 is accepted.
            ArgumentOutOfRangeException.ThrowIfLessThan(value, 40);
            _cardWidth = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    [DefaultValue(typeof(Color), "")]
    public Color BackColor
    {
        get => _backColor;
        set
        {
            _backColor = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    [DefaultValue(typeof(Color), "")]
    public Color ForeColor
    {
        get => _foreColor;
        set
        {
            _foreColor = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Returning empty text leaves the collapsed row without a type name.
    /// </summary>
    public override string ToString() => string.Empty;
}
