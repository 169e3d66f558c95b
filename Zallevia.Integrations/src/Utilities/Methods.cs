/*
 * Extension methods on object that run one Convert call and turn any exception into a fixed
 * fallback, so callers reading DataRow and scalar values get a default instead of a conversion
 * error.
 */
using System;
using Zallevia.Framework.DataServices;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using System.Xml.Serialization;

using Zallevia.Framework.Application;




namespace Zallevia.Integrations.Utilities
{
  public static class Methods
  {     
    #region Methods

        public static string SafeString(this object o)
        {
            try
            {
                // Convert.ToString returns an empty string for null, so null and a failed
                // conversion both end up empty.
                return Convert.ToString(o);
            }
            catch
            {
                return string.Empty;
            }
        }

        public static float SafeFloat(this object o)
        {
            try
            {
                return Convert.ToSingle(o);
            }
            catch
            {
                return 0;
            }
        }

        public static decimal SafeDecimal(this object o)
        {
            try
            {
                return Convert.ToDecimal(o);
            }
            catch
            {
                return 0;
            }
        }
        public static DateTime SafeDate(this object o)
        {
            try
            {
                // A value of 1900-01-01 is mapped to DateTime.MinValue, the same result as an
                // unreadable value, so callers test a single sentinel.
                DateTime dt = Convert.ToDateTime(o);
                if (dt == new DateTime(1900, 1, 1))
                    return DateTime.MinValue;

                return dt;
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Same rules as SafeDate, but null stands for both 1900-01-01 and a failed conversion.
        /// </summary>
        public static DateTime? SafeNullableDate(this object o) {
            try {
                DateTime dt = Convert.ToDateTime(o);
                if (dt == new DateTime(1900, 1, 1))
                    return null;

                return dt;
            } catch {
                return null;
            }
        }

        public static bool SafeBool(this object o)
        {
            try
            {
                return Convert.ToBoolean(o);
            }
            catch
            {
                return false;
            }
        }

    public static long SafeLong(this object o)
    {
      try
      {
        // Convert.ToInt64(null) returns 0, while DBNull.Value throws and yields -1, so a null and
        // a database null read differently.
        return Convert.ToInt64(o);
      }
      catch
      {
        return -1;
      }
    }

    public static int SafeInt(this object o)
    {
      try
      {
        return Convert.ToInt32(o);
      }
      catch
      {
        // The -1 fallback matches the not-found value that GetIntegrationLogTypeID returns in
        // IntegrationSystemBase.
        return -1;
      }
    }

    public static double SafeDouble(this object o)
    {
      try
      {
        return Convert.ToDouble(o);
      }
      catch
      {
        // SafeFloat and SafeDecimal fall back to 0, but a failed double reads as -1.
        return -1;
      }
    }

    #endregion
  }
}
