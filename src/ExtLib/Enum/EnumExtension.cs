using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ExtLib.Enum
{
    /// <summary>
    /// Enum 的擴充方法. (在此命名空間內 Enum 指的是命名空間本身, 故型別一律寫 System.Enum)
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// 取得列舉值的 [Description] 文字; 沒有 Description 時回傳列舉名稱.
        /// 未定義的值(或旗標組合)找不到欄位, 會丟出 ArgumentException, 呼叫端以 try/catch 處理.
        /// </summary>
        public static string GetEnumDescription(this System.Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
                throw new ArgumentException(string.Format("{0} 未定義於 {1}", name, value.GetType().Name), nameof(value));

            var desc = field.GetCustomAttributes(typeof(DescriptionAttribute), false)
                            .OfType<DescriptionAttribute>()
                            .FirstOrDefault();
            return (desc != null) ? desc.Description : name;
        }

        /// <summary>
        /// 旗標列舉是否包含 flag 的所有位元 (同 HasFlag, 兩者須為同一列舉型別).
        /// </summary>
        public static bool IsContain(this System.Enum value, System.Enum flag)
        {
            return value.HasFlag(flag);
        }
    }
}
