/*
 * Checks that CombineDateTimeDouble adds a fraction of a day to a date: 0.375 × 24 hours gives
 * 09:00, and 0 leaves the date unchanged.
 */
using System;
using Xunit;

namespace ClassLibraryMSDasboard.Tests
{
    public class ClassUtilsTests
    {
        [Fact]
        public void CombineDateTimeDoubleAddsFractionOfDay()
        {
            DateTime date = new DateTime(2026, 3, 2);

            Assert.Equal(new DateTime(2026, 3, 2, 9, 0, 0), ClassUtils.CombineDateTimeDouble(date, 0.375));
            Assert.Equal(date, ClassUtils.CombineDateTimeDouble(date, 0));
        }
    }
}
