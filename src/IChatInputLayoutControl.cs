/*
 * Contract exposing the settable content padding of an input control.
 */
using System.Windows.Forms;

namespace TinyChat;

public interface IChatInputLayoutControl
{
    Padding ContentPadding { get; set; }
}
