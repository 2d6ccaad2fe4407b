// Replaces the maker's missing WpfGameLib library: IdLibrary, written from its callers in DorvaLix.
using System.IO;
using System.Text;

namespace WpfGameLib
{
    public static class IdLibrary
    {
        /// <summary>
        /// Depth of a Logit dump: one line; items in full; items one level less; items as one line.
        /// </summary>
        public enum LogDocDepth { THIS_ONLY, LIST_CONTENTS, LIST_ITEM_CONTENTS, LIST_ITEMS }

        /// <summary>
        /// True when aLogger writes messages of aLevel, so a caller can skip building the text.
        /// </summary>
        public static bool WithinLoggerLevel(NLog.Logger aLogger, NLog.LogLevel aLevel)
        {
            return aLogger.IsEnabled(aLevel);
        }

        /// <summary>
        /// A StringWriter that reports UTF-8, so XmlSerializer declares encoding="utf-8".
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
