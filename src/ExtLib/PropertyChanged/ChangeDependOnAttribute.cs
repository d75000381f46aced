using System;

namespace ExtLib.PropertyChanged
{
    /// <summary>
    /// 標記屬性相依於同類別的另一個屬性: 經 InvokeExt 發出 PropertyName 的變更通知時,
    /// 此屬性的變更通知也會一併發出. 一個屬性可標記多個.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public sealed class ChangeDependOnAttribute : Attribute
    {
        /// <summary>
        /// 所相依的屬性名稱
        /// </summary>
        public string PropertyName { get; }

        public ChangeDependOnAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }
    }
}
