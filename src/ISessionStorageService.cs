public interface ISessionStorageService
{
    /// <summary>
    /// Values are keyed by string, and each read or write picks its own type T.
    /// </summary>
    Task<T> GetItem<T>(string key);
    Task SetItem<T>(string key, T value);
    Task RemoveItem(string key);
    Task Clear();
}
