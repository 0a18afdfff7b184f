/*
 * Converts a DateTime to Unix seconds; Unspecified or Local values are read in local time.
 */
namespace quavoza.top0CameraTool.TOP0ServerTools
{
    public static class TimeHelper
    {
        /// <summary>
        /// Unix time in seconds
        /// </summary>
        public static long GetUnixTimeByDateTime(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }
    }
}
