using System;
using System.Globalization;
using System.Linq;

namespace Zallevia.PayPal.Utilities
{
    internal static class Methods
    {
        /// <summary>
        /// Converts an object to string. If exception occurs returns empty string.
        /// </summary>
        public static string SafeString(object o)
        {
            try
            {
                return Convert.ToString(o);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts an object to boolean. On exception, returns false.
        /// </summary>
        public static bool SafeBool(object o)
        {
            try
            {
                return Convert.ToBoolean(o);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Converts an object to Long. On exception, returns 0.
        /// </summary>
        public static long SafeLong(object o)
        {
            try
            {
                return Convert.ToInt64(o);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Converts an object to Int32. On exception, returns 0.
        /// </summary>
        public static int SafeInt(object o)
        {
            try
            {
                return Convert.ToInt32(o);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Converts an object to Double. On exception, returns 0.0.
        /// </summary>
        public static Double SafeDouble(object o)
        {
            try
            {
                return Convert.ToDouble(o);
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Converts an object to DateTime. On exception, returns DateTime.MinValue.
        /// </summary>
        public static DateTime SafeDateTime(object o)
        {
            try
            {
                return Convert.ToDateTime(o);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Converts an object to Decimal data type. On exception returns Decimal.Zero
        /// </summary>
        public static decimal SafeDecimal(object o)
        {
            try
            {
                return Convert.ToDecimal(o);
            }
            catch (Exception)
            {
                return Decimal.Zero;
            }
        }

        /// <summary>
        /// Tests if an object is numeric.
        /// </summary>
        public static bool IsNumeric(object v)
        {
            long intVal;
            // Only whole numbers in the Int64 range pass; "12.5", "1,000" and an empty string all
            // return false.
            return Int64.TryParse(SafeString(v).Trim(), out intVal);
        }

        /// <summary>
        /// Tests if an object can be read as a date.
        /// </summary>
        public static bool IsDate(object o)
        {
            DateTime dateTime;
            // Parses with the current culture, so the same string can be a date on one server and
            // not on another.
            return DateTime.TryParse(SafeString(o), out dateTime);
        }

        /// <summary>
        /// Gets the formatted month.
        /// </summary>
        public static string GetFormattedMonth(object date)
        {
            // An unparseable input becomes DateTime.MinValue and formats as "01" rather than
            // failing.
            return SafeDateTime(date).ToString("MM");
        }

        /// <summary>
        /// Gets the formatted year.
        /// </summary>
        public static string GetFormattedYear(object date)
        {
            // An unparseable input becomes DateTime.MinValue and formats as "0001".
            return SafeDateTime(date).ToString("yyyy");
        }

        /// <summary>
        /// Gets the formatted date.
        /// </summary>
        public static string GetFormattedDate(object date)
        {
            // Produces the same "yyyy-MM" shape that GetDateFromString reads back, e.g. March 2027
            // gives "2027-03".
            return SafeDateTime(date).ToString("yyyy-MM");
        }

        /// <summary>
        /// Unlike the Safe helpers this throws on null or on any other shape; "2027-03" parses to
        /// the first of March 2027 at midnight.
        /// </summary>
        public static DateTime GetDateFromString(string date)
        {
            return DateTime.ParseExact(date, "yyyy-MM", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets only the digits of the input.
        /// </summary>
        public static string GetNumbers(string input)
        {
            // Throws on null input; "4111-1111 x" yields "41111111".
            return new string(input.Where(c => Char.IsDigit(c)).ToArray());
        }
    }
}
