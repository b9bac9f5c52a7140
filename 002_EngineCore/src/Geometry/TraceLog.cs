/*
 * Keeps a static in-memory log. Log stamps each message with the time elapsed since startTime was
 * captured at type initialization and appends it to a shared list, and Contents joins the stored
 * lines one per line. The Trace, Debug and Warn overloads that take arguments format the text with
 * string.Format and pass it to their single-string counterparts.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Geometry
{
    public sealed class TraceLog
    {
        static DateTime startTime = DateTime.Now;

        static List<string> messages = new List<string>();

        public static void Log(string a)
        {
            TimeSpan timespan = DateTime.Now - startTime;
            // TimeSpan.ToString gives [d.]hh:mm:ss.fffffff, so a line reads like "00:00:01.5000000
            // : started".
            string message = timespan.ToString() + " : " + a;
            messages.Add(message);
        }

        public static string Contents()
        {
            StringBuilder buffer = new StringBuilder();
            foreach (string message in messages)
            {
                buffer.AppendLine(message);
            }

            return buffer.ToString();
        }

        public static void Trace(string a)
        {
        }

        public static void Trace(string a, params object[] b)
        {
            // string.Format throws FormatException when a placeholder index is not within b.
            string text = string.Format(a, b);
            Trace(text);
        }

        public static void Debug(string a)
        {
        }

        public static void Debug(string a, params object[] b)
        {
            string text = string.Format(a, b);
            Debug(text);
        }

        public static void Warn(string a)
        {
        }

        public static void Warn(string a, params object[] b)
        {
            string text = string.Format(a, b);
            Warn(text);
        }

    }
}
