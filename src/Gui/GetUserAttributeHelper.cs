/*
 * Reads named attributes from a Widget and converts them to string, Size, int, uint, bool or
 * float. getAsStr is the base read that the int and uint getters parse, and getAsBoolean builds on
 * getAsInt. Every getter logs and returns a fallback value when the attribute is missing. The
 * numeric getters do the same when the text does not convert.
 */
using System;
using System.Xml;
using Common;
using Common.Logger;
using Geom2d;

namespace Gui
{
    public static class GetUserAttributeHelper
    {
        private static readonly Logger _log = Logger.@get(typeof(GetUserAttributeHelper));

        /// <summary>
        /// Returns an empty string when GetAttribute reports failure, so callers can parse the
        /// result without a null check.
        /// </summary>
        public static string getAsStr(Widget widget, string attrName)
        {
            string res = string.Empty;
            if (!widget.GetAttribute(attrName, ref res))
            {
                _log.Error("GetUserAttributeHelper.getAsStr(): Can't get user attribute '{0}'", attrName);
                res = string.Empty;
            }
            return res;
        }

        /// <summary>
        /// A missing attribute yields Size(0, 0). Text that was read goes straight to Size.Parse.
        /// </summary>
        public static Size getAsSize(Widget widget, string attrName)
        {
            string sizeStr = string.Empty;
            Size result = new Size(0, 0);
            if (widget.GetAttribute(attrName, ref sizeStr))
            {
                result = Size.Parse(sizeStr);
            }
            else
            {
                _log.Error("GetUserAttributeHelper.getAsSize(): Can't get user attribute '{0}'", attrName);
            }

            return result;
        }  // getAsSize()

        /// <summary>
        /// A missing attribute makes getAsStr return an empty string, which Convert.ToInt32
        /// rejects, so the result is 0 and two errors are logged.
        /// </summary>
        public static int getAsInt(Widget widget, string attrName)
        {
            int result = 0;
            try
            {
                result = System.Convert.ToInt32(getAsStr(widget, attrName));
            }
            catch (Exception e)
            {
                _log.Error("GetUserAttributeHelper.getAsInt(): {0}", e.Message);
                result = 0;
            }

            return result;
        }  // getAsInt()

        public static uint getAsUInt(Widget widget, string attrName)
        {
            uint result = 0;
            try
            {
                // Text such as "-1", which Convert.ToUInt32 rejects, is caught and yields 0.
                result = System.Convert.ToUInt32(getAsStr(widget, attrName));
            }
            catch (Exception e)
            {
                _log.Error("GetUserAttributeHelper.getAsUInt(): {0}", e.Message);
                result = 0;
            }

            return result;
        }  // getAsUInt()

        /// <summary>
        /// Any nonzero integer is true, so "1" or "5" give true. "0", "true" or a missing attribute
        /// give false, because getAsInt returns 0 for them.
        /// </summary>
        public static bool getAsBoolean(Widget widget, string attrName)
        {
            return (0 != getAsInt(widget, attrName));
        }  // getAsBoolean()
        
        public static float getAsSingle(Widget widget, string attrName)
        {
            float result = float.Epsilon;
            try
            {
                // XmlConvert parses culture-invariantly, so "1.5" reads as 1.5 in any locale. On
                // failure the result is float.Epsilon, not 0.
                result = XmlConvert.ToSingle(getAsStr(widget, attrName));
            }
            catch (Exception e)
            {
                _log.Error("GetUserAttributeHelper.getAsSingle(): {0}", e.Message);
                result = float.Epsilon;
            }

            return result;
        }  // getAsSingle()
    }  // class GetUserAttributeHelper
}
