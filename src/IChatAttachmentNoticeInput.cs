/*
 * Internal contract for an input that hosts attachment notice controls and clears them by file
 * name.
 */
using System.Windows.Forms;

namespace TinyChat;

internal interface IChatAttachmentNoticeInput
{
    bool HasAttachmentNotices { get; }

    void AddAttachmentNotice(Control notice);
    void ClearAttachmentNotices(string fileName);
}
