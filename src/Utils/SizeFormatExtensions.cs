namespace BelsaRen.Utils
{
    public static class SizeFormatExtensions
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB" };

        /// <summary>
        /// A byte count as a short size text, 1024 to each unit: 1258291 gives "1.2 MB".
        /// </summary>
        public static string ToShortFormatSize(this double bytes)
        {
            var unit = 0;
            while (bytes >= 1024 && unit < Units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }

            return $"{bytes:0.#} {Units[unit]}";
        }
    }
}
