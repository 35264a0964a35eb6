/*
 * Combines a date and a fraction-of-a-day time into one DateTime, which the labor-hour averages
 * subtract.
 */
using System;

namespace ClassLibraryMSDasboard
{
    public class ClassUtils
    {
        public static DateTime CombineDateTimeDouble(DateTime date, double time)
        {
            // The day fraction is rounded to whole minutes, e.g. 0.5 * 1440 = 720 minutes, which
            // gives noon.
            int minutes = Convert.ToInt32(time * TimeSpan.MinutesPerDay);
            TimeSpan timeOfDay = new TimeSpan(0, minutes, 0);

            return date.Add(timeOfDay);
        }
    }
}
