// Stand-in for the eFacturacionColombia_V2 library's date helper: only the member that FaColCli calls.
using System;

namespace eFacturacionColombia_V2.Util
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The current time in Colombia, which is UTC-5 all year (no daylight saving).
        /// </summary>
        public static DateTime GetColombianDate()
        {
            return DateTime.SpecifyKind(DateTime.UtcNow.AddHours(-5), DateTimeKind.Unspecified);
        }
    }
}
