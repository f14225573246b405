namespace TinyChat;

/// <summary>
/// Implemented by <see cref="ChatMessageHistoryControl"/>; avoids a direct dependency from
/// <see cref="ChatControl"/> on the concrete history control type.
/// </summary>
public interface IChatMessageHistoryViewport
{
    /// <summary>
    /// Raised when the visible scroll area changes: size, scroll extents, or layout cache.
    /// <see cref="ChatControl"/> subscribes to schedule a refresh of scroll buttons.
    /// </summary>
    event EventHandler? ViewportChanged;
}
