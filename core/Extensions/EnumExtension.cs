/*
 * Turns an enum value into its Description text.
 */
using System.ComponentModel;
using System.Reflection;

namespace ELROLIN.Core.Extensions
{
    public static class EnumExtension
    {
        /// <summary>
        /// 返回枚举值的Description，没有时返回其名称
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            var name = value.ToString();
            // Example: EnumStateCode.OK gives "成功"; (EnumStateCode)404 has no matching field, so
            // GetField returns null and "404" comes back.
            return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
