using System;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using NLog;
using WpfGameLib;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
    /// <summary>
    /// This implements one item in the xml log entry list
    /// </summary>
    [Serializable()]
    public class ShipLogEntryItem
    {
        // There is no clone or clone test because the underlyling class is used for FromXML and those must be tested and work.

        public static string CLASS_NAME = (typeof(ShipLogEntryItem)).ToString();
        private static Logger logger = LogManager.GetCurrentClassLogger();            // Set up NLog

        // These definitions must correspond exactly in name and type to both the constructors and the actual storage.
        // NOTE - For Serialize and ReadFile to be successful, all of these fields must have accessors (x and X versions)
        private string mContent;
        /// <summary>
        /// Foreground is held as plain text; Reset and BuildSample use "Black".
        /// </summary>
        private string mForeground;

        /// <summary>
        /// These public read/write properties are all XmlSerializer saves; renaming one changes its
        /// element name, and older files then leave that value at its Reset default.
        /// </summary>
        public string ContentValue { get => mContent; set => mContent = value; }
        public string ForegroundValue { get => mForeground; set => mForeground = value; }

        // Explicit default constructor needed for XmlSerializer
        // Construct an empty item with invalid settings ready for Set to be called.
        public ShipLogEntryItem()
        {
            // XmlSerializer runs this first, so elements missing from the XML keep "unused" and
            // "Black".
            Reset();
        }

        // Straightforward constructor that takes one value for each element.
        public ShipLogEntryItem(string aContent, string aForeground)
        {
            Set(aContent, aForeground);
        }

        // Copy constructor that takes an original object and makes a deep copy of it.
        public ShipLogEntryItem(ShipLogEntryItem aItem)
        {      // Copy constructor
            Set(aItem);
        }

        // Reset this instance to an empty/unused value
        public void Reset()
        {
            mContent = "unused";
            mForeground = "Black";
        }

        // Primary Set function
        public void Set(string aContent, string aForeground)
        {
            // Values are stored as given; a null prints as empty text in ToString.
            mContent = aContent;
            mForeground = aForeground;
        }

        // Set this instance to a copy of aFrom.
        public void Set(ShipLogEntryItem aFrom)
        {
            // Strings are immutable, so copying the references gives an independent copy; a null
            // aFrom throws here.
            mContent = aFrom.mContent;
            mForeground = aFrom.mForeground;
        }


        // Print an item in such a way as to not hit a null pointer exception no matter what
        public static string ToStringP(ShipLogEntryItem aValue)
        {
            if (aValue == null)
            {
                return ("null");
            }
            return (aValue.ToString());
        }

        // Override the ToString method to view the content and status of this instance on one line (not all inclusive)
        public override string ToString()
        {
            return ("mContent='" + mContent + "', mForeground=" + mForeground);
        }

        // Provide a common routine for dumping this item into the log file (no internal CRLFs), called externally
        public void Logit(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            string tmpStg = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, tmpStg);
        }

        // Provide a common routine for dumping this item into the log file (with internal CRLFs) called internally
        public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            // Skips building the text when aLevel is disabled; Logit then hands the empty string
            // to a level the logger does not write.
            if (!(IdLibrary.WithinLoggerLevel(logger, aLevel)))
            {
                return ("");   // Make sure this message is even wanted before doing all of this work
            }

            StringBuilder sb = new StringBuilder();   // Storage for intermediate text as the log line is developed
            // THIS_ONLY gives one line with no trailing newline; every other depth, LIST_CONTENTS included,
            // gives the three-line form ending in a newline.
            if (aDepth == LogDocDepth.THIS_ONLY)
            {
                sb.Append(aIndent + aHeader + " " + ToString());
                return (sb.ToString());
            }

            sb.AppendLine(aIndent + aHeader + " ShipLogEntryItem (" + aDepth + "):");
            sb.AppendLine(aIndent + "    mContent='" + mContent + "', mForeground=" + mForeground);
            sb.AppendLine(aIndent + "    End of ShipLogEntryItem");

            return (sb.ToString());
        }

        // Write this instance out as an XML string
        public string ToXML()
        {
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(ShipLogEntryItem));
                using (var str = new Utf8StringWriter())
                {
                    xml.Serialize(str, this);
                    return (str.ToString());
                }
            }
            catch (Exception ex)
            {
                logger.Error("ToXML: Exception '" + ex + "'");
                // The original exception is logged and then wrapped, so callers receive it as the
                // InnerException of a plain Exception.
                throw new Exception("ToXML", ex);
            }
        }

        // Read a XML string to generate a copy of this class
        public ShipLogEntryItem FromXML(string xml)
        {
            ShipLogEntryItem item = null;
            // Null or empty input returns null without using the serializer; this instance is not
            // changed, the caller gets a new one.
            if ((xml != null) && (xml.Length > 0))
            {
                try
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(ShipLogEntryItem));
                    item = (ShipLogEntryItem)mySerializer.Deserialize(new StringReader(xml));
                }
                catch (Exception ex)
                {
                    logger.Error("FromXML: Got exception '" + ex + "'");
                    throw new Exception("FromXML", ex);
                }
            }
            return (item);
        }

        // Write this instance out as an XML string to a file
        public bool WriteFile(string fileName)
        {
            try
            {
                // A relative fileName resolves against the process's current directory; an
                // existing file is overwritten.
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    sw.Write(ToXML());
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the exception rethrown by ToXML, is logged and reported
                // as false.
                logger.Info("WriteFile: Got exception '" + ex + "'");
                return (false);
            }
            return (true);
        }

        // Set this instance using the XML from a file
        public bool ReadFile(string fileName)
        {
            try
            {
                StreamReader sr = new StreamReader(fileName);
                string xmlStg = sr.ReadToEnd();
                sr.Close();
                // An empty file makes FromXML return null and Set throws on it before changing
                // anything, so ReadFile returns false with this instance as it was.
                ShipLogEntryItem item = FromXML(xmlStg);
                Set(item);
            }
            catch (Exception ex)
            {
                logger.Info("ReadFile: Got exception '" + ex + "'");
                return (false);
            }
            return (true);
        }

        // Define a test generator to create this class, log it, serialize write & read it back, then re-log it.
        // Return true for pass (working) or false for fail.
        // Note that this is used from TrekTest and TrekIo
        public static bool Tester()
        {
            string outFileName = "testShipLogEntry.xml";
            logger.Info("");
            logger.Info("Tester:1:");
            ShipLogEntryItem fi1, fi2, fi2b;

            // Construct two different instances, one normal the other to be changed later.
            try
            {
                fi1 = new ShipLogEntryItem();
                fi2 = BuildSample(1);
                // Copy, so setting fi2b's content to "bbb" leaves fi2 at "aaa".
                fi2b = new ShipLogEntryItem(fi2);
                fi2b.ContentValue = "bbb";
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Constructor test got ex: " + ex);
                return (false);
            }

            // Log these instances
            try
            {
                logger.Info("Tester: ToStringP(fi2)=[" + ToStringP(fi2) + "]");
                logger.Info("");
                // LIST_CONTENTS and THIS_ONLY exercise the multi-line and the single-line log forms.
                fi2.Logit(LogLevel.Info, "", "Tester: Logit without indent:", LogDocDepth.LIST_CONTENTS);
                fi2b.Logit(LogLevel.Info, "   ", "Tester: Logit with indent:", LogDocDepth.THIS_ONLY);
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Logit test got ex: " + ex);
                return (false);
            }

            // Write a first file, read it back and store it
            try
            {
                logger.Info("");
                if (!(fi2.WriteFile(outFileName)))
                {
                    logger.Info("Tester: WriteFile(" + outFileName + ") failed, returning false");
                    return (false);
                }
                // fi1 starts at the Reset values, so a good read leaves it with fi2's "aaa" and
                // "Black".
                if (!(fi1.ReadFile(outFileName)))
                {
                    logger.Info("Tester: Read " + outFileName + " failed, returning false");
                    return (false);
                }
                fi1.Logit(LogLevel.Info, "", "Tester: Read " + outFileName + ":", LogDocDepth.LIST_CONTENTS);
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Read/Write test got ex: " + ex);
                return (false);
            }

            logger.Info("Tester: tests completed successfully");
            return (true);
        }

        // Build a sample instance.
        public static ShipLogEntryItem BuildSample(int aValue)
        {
            logger.Info("BuildSample: aValue='" + aValue + "'");
            string fg = "Black";
            // 1, 2 and 3 give "aaa", "bbb" and "ccc"; any other value gives the Reset values
            // "unused" and "Black".
            if (aValue == 1)
            {
                ShipLogEntryItem fi2 = new ShipLogEntryItem("aaa", fg);
                return (fi2);
            }
            else if (aValue == 2)
            {
                ShipLogEntryItem fi2 = new ShipLogEntryItem("bbb", fg);
                return (fi2);
            }
            else if (aValue == 3)
            {
                ShipLogEntryItem fi2 = new ShipLogEntryItem("ccc", fg);
                return (fi2);
            }
            else
            {
                ShipLogEntryItem fi2 = new ShipLogEntryItem();
                return (fi2);
            }
        }

        // Set this instance's string to a test value for serialization.
        // Return true if this worked ok otherwise false.
        public bool UpdateSample()
        {
            logger.Info("UpdateSample:1: mContent = bbb");
            // Always reports success; only the content changes and the foreground is kept.
            mContent = "bbb";
            return true;
        }
    }
}
