namespace TinyChat;

/// <summary>
/// net48's ValueTask has no static FromResult and Polyfill does not add one, so providers can call
/// it as on newer frameworks.
/// </summary>
internal static class ValueTaskPolyfill
{
    extension(ValueTask)
    {
        public static ValueTask<T> FromResult<T>(T result) => new(result);
    }
}
