using System;

namespace ClassLibraryMSDasboard
{
    public class ClassUtils
    {
        public static DateTime CombineDateTimeDouble(DateTime date, double time)
        {
            int temp = Convert.ToInt32(time * 1440);
            TimeSpan represent = new TimeSpan(0, temp, 0);

            return date.Add(represent);
        }
    }
}
