namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers
{
    /// <summary>
    /// Вспомогательные методы для адресов сервиса КАРМА
    /// </summary>
    internal static class HostUrlHelper
    {
        private static readonly string[] LocalHosts = ["localhost", "127.0.0.1", "::1", "[::1]", "."];

        /// <summary>
        /// Приводит адрес к абсолютному URI; адрес без "://" считается именем канала (pipe://NAME)
        /// </summary>
        public static bool TryEnsureAbsoluteUri(string url, out Uri uri)
        {
            if (!string.IsNullOrEmpty(url) && !url.Contains("://"))
            {
                url = $"pipe://{url}";
            }

            return Uri.TryCreate(url, UriKind.Absolute, out uri!);
        }

        /// <summary>
        /// Проверяет, что узел является локальным компьютером
        /// </summary>
        public static bool IsLocalHost(string host)
        {
            return LocalHosts.Contains(host, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Возвращает адрес в исходном написании (имя канала чувствительно к регистру)
        /// </summary>
        public static string UriToString(Uri uri)
        {
            return uri.OriginalString;
        }
    }
}
