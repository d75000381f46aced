using System;
using System.Linq;

namespace ExtLib.TypeExt
{
    /// <summary>
    /// Type 的擴充方法
    /// </summary>
    public static class TypeExtension
    {
        /// <summary>
        /// 取得型別上第一個 T 屬性(Attribute), 沒有則回傳 null.
        /// inherit 為 true 時也查找基底類別.
        /// </summary>
        public static T GetAttribute<T>(this Type type, bool inherit) where T : Attribute
        {
            return type.GetCustomAttributes(typeof(T), inherit).OfType<T>().FirstOrDefault();
        }
    }
}
