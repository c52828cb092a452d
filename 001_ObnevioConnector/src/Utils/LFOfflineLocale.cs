using System;
using I18N = Obnevio.I18n;
using System.Globalization;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;  

namespace Obnevio.Connector.Utils 
{
     /// <summary>
    /// Offline Locale implementation using ICU based I18N library
    /// </summary>
    public class LFOfflineLocale : MarshalByRefObject, ILfLocale
    {
        private I18N.Locale locale;
        private I18N.TimeZone timeZone;
        private string calendarType;
        private  string currency;
        private string tokenSpelling;
        
        LfDateTimeFormatInfo formatInfo;

        [NonSerialized]
        private I18N.Calendar calendar;

        #region Constructor

        public LFOfflineLocale() : this(string.Empty, string.Empty) { }

          /// <summary>
        /// Initializes a new instance of the <see cref="LFOfflineLocale"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">localeName or tzo is null</exception>
        /// <exception cref="ArgumentException">The localeName string does not resolve to a locale id known to the system or The tzo is an undefined or unlisted time zone</exception>
        public LFOfflineLocale(string localeName, string tzid) 
        {
            // The flag lets the finally block dispose the locale and time zone only when
            // construction fails part way. On success this instance owns both, and Dispose
            // releases them.
            bool success = false;
            try
            {
                // A null or empty locale name takes the default locale instead of throwing. A null
                // or empty tzid likewise takes the default time zone.
                if (String.IsNullOrEmpty(localeName))
                    this.locale = new Obnevio.I18n.Locale();
                else
                    this.locale = Obnevio.I18n.Locale.CreateFromName(localeName);

                if (String.IsNullOrEmpty(tzid))
                    this.timeZone = Obnevio.I18n.TimeZone.CreateDefault();
                else
                    this.timeZone = Obnevio.I18n.TimeZone.CreateTimeZone(tzid);

                // This must run after both the locale and the time zone are set, because
                // UpdateCalendar builds the calendar from them.
                this.Initialize();
                success = true;
            }
            finally
            {
                if (!success)
                {
                    // Cleanup resource in case of failure
                    if (this.timeZone != null)
                        this.timeZone.Dispose();

                    if (this.locale != null)
                        this.locale.Dispose();
                }
            }
        }


        private void Initialize()
        {
            // A locale name without a calendar keyword falls back to "gregorian", so calendarType
            // is never empty after construction.
            this.calendarType = this.locale.GetKeywordValue("calendar");
            if (string.IsNullOrEmpty(this.calendarType))
                this.calendarType = "gregorian";
            // currency is never null after this, so GetNumberFormat(string) can test its Length
            // directly.
            this.currency = this.locale.GetKeywordValue("currency") ?? String.Empty;
            this.UpdateCalendar();
        }
        #endregion

   
        #region ILfLocale Members
        /// <summary>
        /// Gets the <see cref="I18N::Locale"/>.
        /// </summary>
        public I18N.Locale ObnevioLocale
        {
            get { return locale;}
          }

        /// <summary>
        /// Gets the <see cref="I18N::TimeZone"/>.
        /// </summary>
        public I18N.TimeZone ObnevioTimeZone
        {
            get
            {
                return timeZone;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [use user override].
        /// </summary>
        /// <value><c>true</c> if [use user override]; otherwise, <c>false</c>.</value>
        public bool UseUserOverride { get; private set; }

        /// <summary>
        /// Gets or sets the name of the locale.
        /// </summary>
        /// <value>The name of the locale.</value>
        /// <exception cref="InvalidOperationException">The locale cannot be changed.</exception>
        public string LocaleName
        {
            get { return locale.BaseName; }
            // The setter always throws. The locale changes only through CalendarType, which
            // rebuilds it with a calendar keyword.
            set { throw new System.InvalidOperationException();}
        }

        /// <summary>
        /// Gets or sets the token spelling.
        /// </summary>
        /// <value>The token spelling.</value>
        /// <exception cref="ArgumentException">token spelling cannot be null or empty</exception>
        public string TokenSpelling
        {
            get { return tokenSpelling; }
            set 
            { 
                if(string.IsNullOrEmpty(value))
                    throw new ArgumentException("CalendarType cannot be null or empty.", "value");
                tokenSpelling = value; 
            }
        }

        /// <summary>
        /// Gets or sets the time zone id.
        /// </summary>
        /// <value>The time zone id.</value>
        /// <exception cref="InvalidOperationException">The time zone cannot be changed.</exception>
        public string TimeZoneId
        {
            get { return timeZone.Id; }
            // The setter always throws, so the time zone is fixed for the life of the instance.
            set { throw new System.InvalidOperationException(); }
        }

        /// <summary>
        /// Overrides the calendar type of the Language locale.
        /// </summary>
        /// <value>CalendarType.</value>
        /// <exception cref="ArgumentException">If the value specified is null or empty</exception>
        public string CalendarType
        {
            get { return calendarType; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("CalendarType cannot be null or empty.", "value");

                // calendarType is stored first because both updates read it. UpdateLocale disposes
                // the old locale, so the calendar must be rebuilt afterwards from the new one.
                this.calendarType = value;
                this.UpdateLocale();
                this.UpdateCalendar();
            }
        }

        /// <summary>
        /// Gets or sets the currency.
        /// </summary>
        /// <value>The currency.</value>
        /// <exception cref="ArgumentException">Currency is invalid</exception>
        public string Currency
        {
            get { return currency; }
            set
            {
                // Only the length is checked, as in a three-letter code such as "EUR". Whether the
                // code exists is not checked.
                if (value == null || value.Length != 3)
                    throw new ArgumentException("Currency is invalid.");
                currency = value;
            }
        }

        /// <summary>
        /// Formats the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="localeFormat">The locale format.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">value is null</exception>
        /// <exception cref="ArgumentException">localeFormat parameter is not a supported format.</exception>
        /// <exception cref="NotSupportedException">value parameter is not supported.</exception>
        public string Format(object value, LocaleFormat localeFormat)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            Type type = value.GetType();
            // Date formats cast the value straight to DateTime. Time formats take a DateTime or a
            // TimeOfDay, and a DateTime is cut to hour, minute and second.
            switch (localeFormat)
            {
                case LocaleFormat.ShortDate:
                case LocaleFormat.LongDate:
                case LocaleFormat.ShortDateTime:
                case LocaleFormat.LongDateTime:
                    return FormatDate(localeFormat, (DateTime)value);

                case LocaleFormat.ShortTime:
                case LocaleFormat.LongTime:                   
                      TimeOfDay tod;
                      if (type == typeof(DateTime))
                      {
                          DateTime date = (DateTime)value;
                          tod = new TimeOfDay(date.Hour, date.Minute, date.Second);
                      }
                      else if (type == typeof(TimeOfDay))
                          tod = (TimeOfDay)value;
                      else
                          throw new NotSupportedException("Unsupported value type");
                      return this.FormatTime(localeFormat, tod);

                case LocaleFormat.SimpleNumber:
                case LocaleFormat.Scientific:
                case LocaleFormat.Percent:
                case LocaleFormat.Currency:
                    // The instance currency applies here, and the format is disposed once the
                    // string is produced.
                    using (I18N.NumberFormat numberFormat = this.GetNumberFormat(localeFormat, currency))
                    {
                        return Format(numberFormat, localeFormat, value);
                    } 
                default:
                    throw new ArgumentException("The specified value of localeFormat is not supported."); 
            }
        }

        /// <summary>
        /// Formats the custom.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="pattern">The pattern.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">value is null</exception>
        /// <exception cref="ArgumentNullException">pattern is null</exception>
        public string FormatCustom(object value, string pattern)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (pattern == null)
                throw new ArgumentNullException("pattern");

            Type type = value.GetType();
            // Dispatch is by runtime type. Any value that is neither DateTime nor TimeOfDay takes
            // the number path as SimpleNumber, so the Percent scaling in Format never applies to
            // custom patterns.
            if (type == typeof(DateTime))
                return this.FormatDate(pattern, (DateTime)value);
            else if (type == typeof(TimeOfDay))
                return this.FormatTime(pattern, (TimeOfDay)value);
            else
            {
                using (I18N.NumberFormat numberFormat = this.GetNumberFormat(pattern))
                {
                    return Format(numberFormat, LocaleFormat.SimpleNumber, value);
                }
            }
        }

        /// <summary>
        /// Formats the currency.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="currencyCode">The currency code.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">If one of the values is null</exception>
        /// <exception cref="NotSupportedException">If the supplied values for the formatting are not supported</exception>
        public string FormatCurrency(object value, string currencyCode)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            Type type = value.GetType();

                // The given code overrides the instance currency for this call only. A null or
                // empty code keeps the locale's own currency.
                using (I18N.NumberFormat numberFormat = this.GetNumberFormat(LocaleFormat.Currency, currencyCode))
                {
                    return Format(numberFormat, LocaleFormat.Currency, value);
                }
        }

        /// <summary>
        /// Parses the specified string value.
        /// </summary>
        /// <param name="strVal">The string val.</param>
        /// <param name="format">The format.</param>
        /// <returns>Return type equivalent to the format specified. For example a Date time value for <see cref="LocaleFormat.ShortDate"/></returns>
        /// <exception cref="ArgumentException">strVal is null or empty</exception>
        /// <exception cref="NotSupportedException">localeFormat value is not supported, or the strVal cannot be parsed as the localeFormat.</exception>
        public object Parse(string strVal, LocaleFormat format)
        {
            if (string.IsNullOrEmpty(strVal))
                throw new ArgumentException("String value cannot be null or empty.", "strVal");

            // Declared outside the try so the finally block can dispose whatever was created
            // before a failure.
            I18N.ParsePosition posIn = null;
            I18N.Formattable fobj = null;

            try
            {
                posIn = new I18N.ParsePosition();

                switch (format)
                {
                    case LocaleFormat.ShortDate:
                    case LocaleFormat.LongDate:
                    case LocaleFormat.ShortDateTime:
                    case LocaleFormat.LongDateTime:
                        using (I18N.DateFormat dateFormat = GetDateFormat(format))
                        {
                            // The parser writes its result into the shared calendar field, which
                            // is read after the format is disposed.
                            dateFormat.Parse(strVal, this.calendar, posIn);
                        }
                        return this.calendar.GetTime();

                    case LocaleFormat.ShortTime:
                    case LocaleFormat.LongTime:
                        using (I18N.DateFormat dateFormat = GetDateFormat(format))
                        {
                            dateFormat.Parse(strVal, this.calendar, posIn);
                        }
                        // Only hour, minute and second of the parsed value are kept.
                        return new TimeOfDay(calendar.HourOfDay, calendar.Minute, calendar.Second);

                    case LocaleFormat.SimpleNumber:
                    case LocaleFormat.Currency:
                    case LocaleFormat.Percent:
                    case LocaleFormat.Scientific:
                        using (I18N.NumberFormat numberFormat = GetNumberFormat(format, currency))
                        {
                            fobj = numberFormat.Parse(strVal, posIn);
                        }
                        // The boxed result type follows what the parser produced, so callers may
                        // get a double, a long or an int.
                        if (!fobj.IsNumeric) throw new NotSupportedException("strVal");
                        switch (fobj.Type)
                        {
                            case I18N.I18nType.Double: return fobj.Double;
                            case I18N.I18nType.Long: return fobj.Int64;
                            case I18N.I18nType.Integer: return fobj.Int32;
                            default: throw new NotSupportedException("strVal");
                        }

                    default:
                        throw new System.NotSupportedException("format");
                }
            }
            finally
            {
                // Runs on every path, including when the parser or the type checks throw.
                if (posIn != null) posIn.Dispose();
                if (fobj != null) fobj.Dispose();
            }
        }

        /// <summary>
        /// Converts universal time to Locale Time.
        /// </summary>
        /// <param name="dateTime">universal time.</param>
        /// <returns>Converted Locale time</returns>
        public DateTime ToLocalTime(DateTime dateTime)
        {
            DateTime uniTime = dateTime;
            // Only Local values are converted first. Utc and Unspecified values are taken as UTC
            // as they are.
            if (dateTime.Kind == DateTimeKind.Local)
                uniTime = dateTime.ToUniversalTime(); // Convert to Universal, to handle British haves
           
            int rawOffset;
            int dstSavings;
            // Offsets are in milliseconds. For example, a raw offset of -18000000 plus 3600000 of
            // daylight saving gives -4 hours, so 12:00 UTC becomes 08:00.
            this.timeZone.GetOffset(uniTime, false, out rawOffset, out dstSavings);
            // The result is Unspecified because it is wall time in this instance's zone, not the
            // machine's.
            return new DateTime(uniTime.Ticks, DateTimeKind.Unspecified).AddMilliseconds(rawOffset + dstSavings);
        }

        /// <summary>
        /// Converts to locale time.       
        /// </summary>
        /// <returns></returns>
        public TimeOfDay ToLocalTime(TimeOfDay time)
        {
            // The time is anchored to today so today's offset applies. Only the time of day is
            // kept, so it wraps past midnight: 23:00 UTC at +2 hours gives 01:00.
            DateTime date = ToLocalTime(time.ToDateTime(DateTime.Now));
            return new TimeOfDay(date.Hour, date.Minute, date.Second);
        }
        

        /// <summary>
        /// Converts a dateTime value in repository time to the UTC (Universal Coordinated) time value 
        /// for the client user locale.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns>The converted value</returns>
        public DateTime ToUniversalTime(DateTime dateTime)
        {
            // Local and Unspecified values are both taken as wall time in this instance's zone,
            // not the machine's.
            if (dateTime.Kind == DateTimeKind.Utc)
                return dateTime;

            int rawOffset;
            int dstSavings;
            this.timeZone.GetOffset(dateTime, true, out rawOffset, out dstSavings);

            // This is the reverse of ToLocalTime: with a -4 hour offset, 08:00 becomes 12:00 UTC.
            return new DateTime(dateTime.Ticks, DateTimeKind.Utc).AddMilliseconds(-(rawOffset + dstSavings));
        }

          /// <summary>
        /// Converts to UTC(Universal Coordinated) time.
        /// </summary>
        /// <returns></returns>
        public TimeOfDay ToUniversalTime(TimeOfDay time)
        {
            DateTime date = ToUniversalTime(time.ToDateTime(DateTime.Now));
            return new TimeOfDay(date.Hour, date.Minute, date.Second);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The calendar goes first because it was built from the time zone and locale. Nulling
            // each field makes a second call do nothing.
            if (this.calendar != null)
            {
                calendar.Dispose();
                calendar = null;
            }

            if (this.timeZone != null)
            {
                timeZone.Dispose();
                timeZone = null;
            }

            if (this.locale != null)
            {
                locale.Dispose();
                locale = null;
            }
        }

        #endregion

        #region Private definitions
        /// <summary>
        /// Matches every "islamic-" variant, including "islamic-saudi".
        /// </summary>
        private bool IsIslamicCalendar { get { return calendarType != null && calendarType.StartsWith("islamic-"); } }

        private bool IsUmmAlQura { get { return calendarType == "islamic-saudi"; } }

        /// <summary>
        /// Updates the calendar.
        /// </summary>
        private void UpdateCalendar()
        {
            // The previous calendar is disposed before it is replaced. This method is the only
            // place the calendar is created.
            if (this.calendar != null)
                this.calendar.Dispose();

            // "islamic-saudi" needs its own factory. Every other type is created by name.
            if (this.IsUmmAlQura)
                this.calendar = I18N.Calendar.CreateUmmAlQura(this.ObnevioTimeZone, this.ObnevioLocale);
            else                           
                this.calendar = I18N.Calendar.CreateInstance(this.calendarType, this.ObnevioTimeZone, this.ObnevioLocale);
        }

        private void UpdateLocale()
        {
            // The base name is read before disposal. Because it carries no keywords, the earlier
            // calendar keyword is replaced rather than stacked.
            string localeName = this.locale.BaseName;
            this.locale.Dispose();

            string newLocaleName;
            // Every Islamic variant puts "islamic-civil" in the locale name, e.g. "en_US" becomes
            // "en_US@calendar=islamic-civil". The calendar itself still uses the exact
            // calendarType.
            if (this.IsIslamicCalendar)
                newLocaleName = localeName + @"@calendar=islamic-civil";
            else
                newLocaleName = localeName + @"@calendar=" + calendarType;

            this.locale = I18N.Locale.CreateFromName(newLocaleName);
        }

        /// <summary>
        /// Gets the NumberFormat corresponding to specified custom pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns></returns>
        private I18N.NumberFormat GetNumberFormat(string pattern)
        {
            // The caller owns the returned format and must dispose it.
            I18N.DecimalFormat fmt = new I18N.DecimalFormat(pattern, this.locale);
            if (this.currency.Length != 0)
                fmt.Currency = this.currency;
            return fmt;
        }

        /// <summary>
        /// Gets the number format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="myCurrency">The currency.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">If the value of the LocaleFormat is not any of the number formatting</exception>
        private I18N.NumberFormat GetNumberFormat(LocaleFormat format, string myCurrency)
        {
            // Only the currency format takes myCurrency. When it is empty, the locale's default
            // currency stays.
            switch (format)
            {
                case LocaleFormat.SimpleNumber: 
                    return I18N.NumberFormat.CreateInstance(this.locale);
                case LocaleFormat.Currency:
                    I18N.NumberFormat currencyInstance = I18N.NumberFormat.CreateCurrencyInstance(this.locale);
                    if(!String.IsNullOrEmpty(myCurrency))
                        currencyInstance.Currency = myCurrency;
                       return currencyInstance;
                case LocaleFormat.Percent: 
                    return I18N.NumberFormat.CreatePercentInstance(this.locale); 
                case LocaleFormat.Scientific: 
                    return I18N.NumberFormat.CreateScientificInstance(this.locale);
                default:
                    throw new ArgumentOutOfRangeException("format");
            }
        }

        /// <summary>
        /// Gets the date format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns><see cref="I18N::DateFormat"/> corresponding to the specified LocaleFormat</returns>
        /// <exception cref="ArgumentOutOfRangeException">The value of the LocaleFormat is not any of the formatting options</exception>
        private I18N.DateFormat GetDateFormat(LocaleFormat format)
        {
            // Patterns from formatInfo win when set, otherwise a locale style is used.
            // ShortDateTime pairs a short date with a medium time, and LongTime uses the medium
            // style.
            switch (format)
            {
                case LocaleFormat.ShortDate:
                    if (!string.IsNullOrEmpty(this.formatInfo.ShortDatePattern))
                        return new I18N.SimpleDateFormat(this.formatInfo.ShortDatePattern, this.locale);
                    else
                        return I18N.DateFormat.CreateDateInstance(I18N.DateFormatStyle.Short, this.locale);
                case LocaleFormat.LongDate:
                    if (!string.IsNullOrEmpty(this.formatInfo.LongDatePattern))
                        return new I18N.SimpleDateFormat(this.formatInfo.LongDatePattern, this.locale);
                    else
                        return I18N.DateFormat.CreateDateInstance(I18N.DateFormatStyle.Long, this.locale);
                case LocaleFormat.ShortDateTime:
                    if (!string.IsNullOrEmpty(this.formatInfo.ShortDateTimePattern))
                        return new I18N.SimpleDateFormat(this.formatInfo.ShortDateTimePattern, this.locale);
                    else
                        return I18N.DateFormat.CreateDateTimeInstance(I18N.DateFormatStyle.Short, I18N.DateFormatStyle.Medium, this.locale);
                case LocaleFormat.LongDateTime:
                    if (!string.IsNullOrEmpty(this.formatInfo.LongDateTimePattern))
                        return new I18N.SimpleDateFormat(this.formatInfo.LongDateTimePattern, this.locale);
                    else
                        return I18N.DateFormat.CreateDateTimeInstance(I18N.DateFormatStyle.Long, I18N.DateFormatStyle.Medium, this.locale);
                case LocaleFormat.ShortTime:
                    if (!string.IsNullOrEmpty(this.formatInfo.ShortTimePattern))
                        return new I18N.SimpleDateFormat(this.formatInfo.ShortTimePattern, this.locale);
                    else
                        return I18N.DateFormat.CreateTimeInstance(I18N.DateFormatStyle.Short, this.locale);
                case LocaleFormat.LongTime:
                    if (!string.IsNullOrEmpty(this.formatInfo.LongTimePattern))
                        return new I18N.SimpleDateFormat(this.formatInfo.LongTimePattern, this.locale);
                    else
                        return I18N.DateFormat.CreateTimeInstance(I18N.DateFormatStyle.Medium, this.locale);
                default:
                    throw new ArgumentOutOfRangeException("format");
            }
        }

        /// <summary>
        /// Formats the time.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        private string FormatTime(string pattern, TimeOfDay time)
        {
            // The date part is today, so any date fields in the pattern show today's date.
            return this.FormatDate(pattern, time.ToDateTime(DateTime.Today));
        }

        /// <summary>
        /// Formats the time.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        private string FormatTime(LocaleFormat format, TimeOfDay time)
        {
            return this.FormatDate(format, time.ToDateTime(DateTime.Today));
        }
        
        /// <summary>
        /// Formats the specified value.
        /// </summary>
        /// <param name="pattern">The pattern to use.</param>
        /// <param name="date">The date.</param>
        /// <returns>The Formatted <see cref="System.String"/></returns>
        private string FormatDate(string pattern, DateTime date)
        {
            using (I18N.SimpleDateFormat dateFormat = new I18N.SimpleDateFormat(pattern, this.locale))
            {
                // Only Islamic calendars are attached to the format. The others rely on the
                // calendar the format takes from the locale.
                if (this.IsIslamicCalendar)
                    dateFormat.UseCalendar = this.calendar;

                // The ticks are kept as they are, and only the Kind is cleared before the value
                // goes to the shared calendar.
                DateTime convDate = new DateTime(date.Ticks, DateTimeKind.Unspecified);
                this.calendar.SetTime(convDate);
                using (I18N.FieldPosition posIn = new I18N.FieldPosition())
                {
                    return dateFormat.Format(this.calendar, posIn);
                }
            }
        }

        /// <summary>
        /// Formats the specified value.
        /// </summary>
        /// <param name="format">The <see cref="LocaleFormat"/> to use.</param>
        /// <param name="date">The date.</param>
        /// <returns>The Formatted <see cref="System.String"/></returns>
        private string FormatDate(LocaleFormat format, DateTime date)
        {
            using (I18N.DateFormat dateFormat = this.GetDateFormat(format))
            {
                if (this.IsIslamicCalendar)
                    dateFormat.UseCalendar = this.calendar;

                DateTime convDate = new DateTime(date.Ticks, DateTimeKind.Unspecified);
                this.calendar.SetTime(convDate);
                using (I18N.FieldPosition posIn = new I18N.FieldPosition())
                {
                    return dateFormat.Format(this.calendar, posIn);
                }     
            }
        }

        /// <summary>
        /// Formats the number.
        /// </summary>
        /// <param name="numberFmt">The number FMT.</param>
        /// <param name="format">The format.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException">If an unsupported type is passed for formatting</exception>
        internal static string Format(I18N.NumberFormat numberFmt, LocaleFormat format, object value)
        {
            Type type = value.GetType();
            
            // convert to double upon necessity if format is set to percent
            double percentnum = 0;
            if (type == typeof(int) || type == typeof(uint) || type == typeof(short) || type == typeof(ushort) || type == typeof(sbyte) || type == typeof(byte))
            {
                // A uint above int.MaxValue makes Convert.ToInt32 throw OverflowException.
                int i = Convert.ToInt32(value);
                // Percent input is in whole percent. 25 becomes 0.25, which a percent format shows
                // as 25 percent.
                if (format != LocaleFormat.Percent)
                    return numberFmt.Format(i);
                else
                    percentnum = (double)i / 100;
            }
            else if (type == typeof(double) || type == typeof(decimal) || type == typeof(float))
            {
                // Decimal values are widened to double here, so digits beyond double precision are
                // lost.
                double d = Convert.ToDouble(value);
                if (format != LocaleFormat.Percent)
                    return numberFmt.Format(d);
                else
                    percentnum = d / 100;
            }
            else if (type == typeof(long) || type == typeof(ulong))
            {
                // A ulong above long.MaxValue makes Convert.ToInt64 throw OverflowException.
                long l = Convert.ToInt64(value);
                if (format != LocaleFormat.Percent)
                    return numberFmt.Format(l);
                else
                    percentnum = (double)l / 100;
            }
            else
                throw new NotSupportedException("value");

            // Reached only for Percent, after the value was divided by 100.
            return numberFmt.Format(percentnum);
        }
        #endregion
    }
}
