/*
 * Tests two CommonUI helpers. TimePickViewModel switches between a 12-hour and a 24-hour clock
 * according to the thread culture, so each test runs under a chosen culture. EnumerationManager
 * builds enum descriptions, leaving out hidden members and falling back to the text or the value.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.CommonUI.TimePickControl;
using Xunit;

namespace ralvaTra.Patient.CommonUI.Tests
{
    public class TimePickViewModelTests
    {
        // The model reads and parses times in the thread's culture, as the program does in its one culture.
        static void _InCulture(CultureInfo culture, Action test)
        {
            // The culture is restored in finally so that later tests on this thread are
            // unaffected.
            var saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = culture;
            try { test(); }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }

        [Fact]
        public void TwelveHourPick_MapsToTheHalfOfTheDay()
        {
            _InCulture(CultureInfo.GetCultureInfo("en-US"), () =>
            {
                var model = new TimePickViewModel();
                // en-US has AM/PM designators, so the picker offers 12 hours.
                Assert.True(model.Is12HourClock);
                Assert.Equal(12, model.HourList.Length);

                model.TimeOfDay = new DateTime(2020, 1, 1, 15, 30, 0);
                // Picking 03 keeps the afternoon half, so 15:30 becomes 15:30 again, not 3:30.
                model.Hours = "03";
                Assert.Equal(15, model.TimeOfDay.Hour);

                model.SelectedAMPM = "AM";
                Assert.Equal(new DateTime(2020, 1, 1, 3, 30, 0), model.TimeOfDay);

                // In the AM half, 12 is hour 0 (midnight) but is still shown as 12.
                model.Hours = "12";
                Assert.Equal(0, model.TimeOfDay.Hour);
                Assert.Equal("12", model.Hours);
            });
        }

        [Fact]
        public void TwentyFourHourCulture_TakesHoursAsGiven()
        {
            // Cultures from GetCultureInfo are read-only, so a clone is changed instead.
            var culture = (CultureInfo)CultureInfo.GetCultureInfo("en-US").Clone();
            // With empty AM and PM designators the picker uses 24 hours.
            culture.DateTimeFormat.AMDesignator = "";
            culture.DateTimeFormat.PMDesignator = "";
            _InCulture(culture, () =>
            {
                var model = new TimePickViewModel();
                Assert.False(model.Is12HourClock);
                Assert.Equal(24, model.HourList.Length);

                model.TimeOfDay = new DateTime(2020, 1, 1, 9, 5, 0);
                model.Hours = "14";
                model.Minutes = "45";
                // The date part stays the same while hours and minutes are replaced.
                Assert.Equal(new DateTime(2020, 1, 1, 14, 45, 0), model.TimeOfDay);
            });
        }
    }

    public class EnumerationManagerTests
    {
        enum Sample
        {
            [Description("A description that is no resource key")] Described,
            [Browsable(false)] Hidden,
            Plain,
        }

        [Fact]
        public void Descriptions_SkipHiddenMembersAndFallBackToTextOrValue()
        {
            var result = EnumerationManager.GetLocalizedDescriptions(typeof(Sample));
            // Described is given its text because it is no resource key, Hidden is left out for
            // Browsable(false), and Plain, which has no description, is given as the enum value
            // itself.
            Assert.Equal(new object[] { "A description that is no resource key", Sample.Plain }, (object[])result);
        }
    }
}
