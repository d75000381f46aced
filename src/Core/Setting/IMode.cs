namespace Core.Setting
{
    /// <summary>
    /// A list of named modes (模組) that a settings form adds and deletes by name.
    /// </summary>
    public interface IMode
    {
        void Add(string modeName);
        void Delete(string modeName);
    }
}
