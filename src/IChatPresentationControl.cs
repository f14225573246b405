namespace TinyChat;

/// <summary>
/// Implemented by controls that derive their appearance from the owner's display texts and
/// attachment appearance when <see cref="ChatControl.ApplyPresentation()"/> is
/// called. Lets <see cref="ChatControl"/> push a new presentation down its entire control tree
/// without naming each control type.
/// </summary>
internal interface IChatPresentationControl
{
    /// <summary>
    /// Receives the owning ChatControl so that settings are read from it, not copied into each
    /// control.
    /// </summary>
    void ApplyPresentation(ChatControl owner);
}
