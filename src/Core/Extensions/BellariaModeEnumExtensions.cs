using Briraria.Bellaria.Crypto.Client.Core.Enums;
using System.ComponentModel;

namespace Briraria.Bellaria.Crypto.Client.Core.Extensions
{
    /// <summary>
    /// Статический класс с методами расширения для типа перечисления <see cref="BellariaModeEnum"/>.
    /// </summary>
    internal static class BellariaModeEnumExtensions
    {
        /// <summary>
        /// Получает читаемое описание для значения перечисления <see cref="BellariaModeEnum"/>.
        /// </summary>
        public static string GetDescription(this BellariaModeEnum mode)
        {
            var field = mode.GetType().GetField(mode.ToString());
            var attribute = (DescriptionAttribute?)Attribute.GetCustomAttribute(field!, typeof(DescriptionAttribute));
            return attribute?.Description ?? mode.ToString();
        }
    }
}
