namespace Core.Setting
{
    /// <summary>
    /// A setting kept in the registry as one text value: FromString reads what ToSerialize wrote.
    /// </summary>
    public interface ISettingItemSerializable
    {
        void FromString(string str);
        string ToSerialize();
    }
}
