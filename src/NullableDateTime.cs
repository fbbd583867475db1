/*
 * Date/time that can also be null, kept as a DateTime plus a separate null flag. Every constructor
 * except the copy constructor goes through the Value setter. That setter accepts a DateTime or a
 * parsable string and leaves the instance null for anything else, including an unparsable string.
 * Reading DateTime throws while the instance is null, whereas Value returns null and the ToString
 * overloads return "". XmlIgnore on IsNull and DateTime leaves only Value for the XML serializer.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Beldavia
{
    public class NullableDateTime : IFormattable
    {
        private bool _isNull;
        private System.DateTime _dateTime;

        public NullableDateTime()
        {
            Value = null;
        }

        public NullableDateTime(System.DateTime dateTime)
        {
            Value = dateTime;
        }

        public NullableDateTime(string date)
        {
            Value = date;
        }

        public NullableDateTime(NullableDateTime nullableDateTime)
        {
            _isNull = nullableDateTime._isNull;
            _dateTime = nullableDateTime._dateTime;
        }

        public NullableDateTime(object date)
        {
            Value = date;
        }

        /// <summary>
        /// Serialization goes through Value only, so a null instance round-trips as an absent value
        /// instead of a default DateTime.
        /// </summary>
        [XmlIgnore]
        public bool IsNull
        {
            get { return _isNull; }
        }

        [XmlIgnore]
        public System.DateTime DateTime
        {
            get
            {
                if (IsNull)
                {
                    throw new ApplicationException("The Nullable DateTime object is null, can't retrieve DateTime property");
                }
                return _dateTime;
            }
            set
            {
                // Writing DateTime is the only way to clear the null flag; the Value setter relies
                // on this after marking the instance null first.
                _dateTime = value;
                _isNull = false;
            }
        }

        public object Value
        {
            get
            {
                if (IsNull)
                {
                    return null;
                }
                return DateTime;
            }
            set
            {
                // Starts as null so that any input other than a DateTime or a parsable string,
                // including null itself, leaves the instance null.
                _isNull = true;
                if (value is System.DateTime)
                {
                    DateTime = (System.DateTime)value;
                    return;
                }

                string text = value as string;
                if (text != null)
                {
                    try
                    {
                        DateTime = System.DateTime.Parse(text);
                    }
                    catch
                    {
                        // An unparsable string does not throw here; it just leaves the instance
                        // null.
                        _isNull = true;
                    }
                }
            }
        }

        public static NullableDateTime Now
        {
            get { return new NullableDateTime(System.DateTime.Now); }
        }

        public override string ToString()
        {
            if (IsNull)
            {
                return "";
            }
            return DateTime.ToString();
        }

        /// <summary>
        /// Uses the invariant culture, so output does not depend on the current thread's culture,
        /// whereas the parameterless ToString uses DateTime's default formatting.
        /// </summary>
        public string ToString(string format)
        {
            return ToString(format, DateTimeFormatInfo.InvariantInfo);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            if (IsNull)
            {
                return "";
            }
            return DateTime.ToString(format, provider);
        }

        public static NullableDateTime Parse(object val)
        {
            return new NullableDateTime(val);
        }

        public static NullableDateTime Parse(string val, string format, IFormatProvider formatProvider)
        {
            // Null, empty or whitespace-only input gives a null instance instead of an exception.
            if (val == null || val.Trim().Length == 0)
            {
                return new NullableDateTime();
            }
            // Unlike the Value setter, a non-empty string that does not match the format throws a
            // FormatException from ParseExact.
            System.DateTime dateTime = System.DateTime.ParseExact(val, format, formatProvider);
            return new NullableDateTime(dateTime);
        }
    }
}
