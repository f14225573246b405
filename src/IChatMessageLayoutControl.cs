/*
 * Contract exposing the settable content padding of a message control.
 */
using System.Windows.Forms;

namespace TinyChat;

public interface IChatMessageLayoutControl
{
    Padding ContentPadding { get; set; }
}
