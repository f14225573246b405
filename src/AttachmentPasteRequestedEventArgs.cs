namespace TinyChat;

/// <summary>
/// Carries the pasted data, which holds files (FileDrop) or a bitmap.
/// </summary>
public class AttachmentPasteRequestedEventArgs(IDataObject data) : EventArgs
{
    public IDataObject Data { get; } = data;
}
