// Stand-in for the repository client's time-of-day value shared with the server.
namespace Obnevio.RepositoryAccess.Common
{
    using System;
    using System.Globalization;

    [Serializable]
    public struct TimeOfDay
    {
        private readonly TimeSpan time;

        public TimeOfDay(int hour, int minute, int second) : this(new TimeSpan(hour, minute, second)) { }

        /// <summary>Keeps the time within one day.</summary>
        public TimeOfDay(TimeSpan time)
        {
            this.time = new TimeSpan(time.Ticks % TimeSpan.TicksPerDay);
        }

        public int Hour => time.Hours;
        public int Minute => time.Minutes;
        public int Second => time.Seconds;
        public int Millisecond => time.Milliseconds;

        /// <summary>The given date at this time.</summary>
        public DateTime ToDateTime(DateTime date) => date.Date + time;

        /// <summary>Takes this time as machine-local today and gives it in UTC.</summary>
        public TimeOfDay ToUniversalTime() => new TimeOfDay(ToDateTime(DateTime.Today).ToUniversalTime().TimeOfDay);

        public override string ToString() => ToDateTime(DateTime.MinValue).ToString("HH':'mm':'ss", CultureInfo.InvariantCulture);
    }
}
