using System;
using System.Globalization;

namespace Updater
{
    /// <summary>
    /// Checks and converts the attribute text of a script. A number is decimal or 0x hex; the
    /// negative UndefinedValues markers stand for values the layout resolves later.
    /// </summary>
    public class XmlPrimitiveParser
    {
        private static XmlPrimitiveParser _instance = new XmlPrimitiveParser();

        public static XmlPrimitiveParser Instance
        {
            get { return _instance; }
        }

        public bool isValidParam(string param)
        {
            return param != null && param.Trim().Length > 0;
        }

        public bool isNumber(string param)
        {
            long value;
            return tryParseNumber(param, out value);
        }

        public long parseNumber(string param)
        {
            long value;
            if (!tryParseNumber(param, out value))
            {
                throw new UpdaterException("Can't parse number: " + param);
            }
            return value;
        }

        /// <summary>
        /// A real start, length or size.
        /// </summary>
        public bool isValidNumber(long value)
        {
            return value >= 0;
        }

        /// <summary>
        /// One of the undefined markers, from UndefinedValue (-1) to UndefinedSectorSizeValue (-6).
        /// </summary>
        public bool isVariableNumber(long value)
        {
            return value <= (long)UndefinedValues.UndefinedValue && value >= (long)UndefinedValues.UndefinedSectorSizeValue;
        }

        private bool tryParseNumber(string param, out long value)
        {
            value = 0;
            if (!isValidParam(param))
            {
                return false;
            }
            string text = param.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return long.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
            }
            return long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }
    }
}
