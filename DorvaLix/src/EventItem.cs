/*
 * Holds one scripted game event (its type, side, turn, arguments, spy ship, text and parent link)
 * and lets it be reset, copied, logged and round-tripped through XML text or files. Every
 * constructor goes through either Reset or one of the Set overloads, so defaults and copying are
 * defined in one place. ToXML and FromXML use XmlSerializer, which builds instances with the
 * parameterless constructor, so elements missing from the XML keep the Reset defaults. WriteFile
 * and ReadFile wrap those two methods and report failure as false; ReadFile copies the
 * deserialized instance into this one through Set.
 */
using System;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;

using NLog;

using WpfGameLib;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
    /// <summary>
    /// This attribute marks the type for runtime serialization; the XML methods below use
    /// XmlSerializer and do not depend on it.
    /// </summary>
    [Serializable()]
    public class EventItem
    {
        // CLASS_NAME
        public static string CLASS_NAME = typeof(EventItem).ToString();

        // logger
        private static Logger logger = LogManager.GetCurrentClassLogger();

        // EType - Event Type
        public enum EType
        {
            /// <summary>
            /// UNKNOWN is the value Reset assigns, so it marks an item whose type was never set.
            /// </summary>
            ADDUNIT, ADDCONDITIONAL, ADDOBJECTIVE, REMOVE_OBJECTIVE, MESSAGE,
            REPLACE_OTHER, UNKNOWN
        };

        public enum SpecEvent
        {
            /// <summary>
            /// There is no unset member here; Reset falls back to RIOT.
            /// </summary>
            PLAGUE, FOOD, RIOT, EVAC, BLACKHOLE, NEBULA, GRAVEYARD, SRESCUE,
            FALL
        };


        ////////////////////////////////////////////////////////////////////
        // FIELDS
        ////////////////////////////////////////////////////////////////////
        #region fields

        // EType
        private EType mEType;

        public EType ETypeValue
        {
            get { return mEType; }
            set { mEType = value; }
        }

        // Side
        private Utility.Side mESide;

        public Utility.Side ESideValue
        {
            get { return mESide; }
            set { mESide = value; }
        }

        // Completed
        private bool mCompleted;

        public bool CompletedValue
        {
            get { return mCompleted; }
            set { mCompleted = value; }
        }

        // ParentEvent - except when the string is blank, which means that we are the (root) parent.
        private string mParentEvent;

        /// <summary>
        /// Reset sets this to the empty string, so a freshly constructed item counts as a root
        /// event.
        /// </summary>
        public string ParentEventValue
        {
            get { return mParentEvent; }
            set { mParentEvent = value; }
        }

        // EventId
        public SpecEvent EventId { get; set; }

        // Turn
        private int mTurn;

        public int TurnValue
        {
            get { return mTurn; }
            set { mTurn = value; }
        }

        // StringArg1
        private string mStringArg1;

        public string StringArg1Value
        {
            get { return mStringArg1; }
            set { mStringArg1 = value; }
        }

        // StringArg2
        private string mStringArg2;

        public string StringArg2Value
        {
            get { return mStringArg2; }
            set { mStringArg2 = value; }
        }

        // IntArg2
        private int mIntArg2;

        public int IntArg2Value
        {
            get { return mIntArg2; }
            set { mIntArg2 = value; }
        }

        // Spy
        private LocShipItem mSpy;

        /// <summary>
        /// The getter hands out the stored reference, while both Set overloads store a new
        /// LocShipItem built from the argument.
        /// </summary>
        public LocShipItem SpyValue
        {
            get { return mSpy; }
            set { mSpy = value; }
        }

        // Text
        private string mText;

        public string TextValue
        {
            get { return mText; }
            set { mText = value; }
        }

        #endregion fields

        ////////////////////////////////////////////////////////////////////
        // CTOR
        ////////////////////////////////////////////////////////////////////
        #region CTOR
        public EventItem()
        {
            // XmlSerializer also calls this constructor during FromXML before it assigns the
            // elements present in the XML.
            Reset();
        }

        public EventItem(EType aEType, Utility.Side aESide, bool aCompleted, int aTurn,
            string aStringArg1, string aStringArg2, int aIntArg2, LocShipItem aSpy,
            string aText, string aParentEvent, SpecEvent aEventId)
        {
            Set(aEType, aESide, aCompleted, aTurn, aStringArg1, aStringArg2, aIntArg2,
                aSpy, aText, aParentEvent, aEventId);
        } // EventItem ctor

        public EventItem(EventItem aItem)
        {
            // aItem must not be null, because Set(EventItem) reads its fields directly.
            Set(aItem);
        }

        #endregion CTOR

        ////////////////////////////////////////////////////////////////////
        // METHODS: ToString()
        ////////////////////////////////////////////////////////////////////
        #region ToString

        public void Reset()
        {
            mEType = EType.UNKNOWN;
            mESide = Utility.Side.UNKNOWN;
            mCompleted = false;
            // Turn and IntArg2 both use -1 as the "not set" value.
            mTurn = -1;
            mStringArg1 = "unused";
            mStringArg2 = "unused";
            mIntArg2 = -1;
            // After a reset the spy is a fresh object rather than null, so code that reads
            // SpyValue on a default item gets an instance.
            mSpy = new LocShipItem();
            mText = "unused";
            mParentEvent = "";
            EventId = SpecEvent.RIOT;
        }

        public void Set(EType aEType, Utility.Side aESide, bool aCompleted, int aTurn,
            string aStringArg1, string aStringArg2, int aIntArg2, LocShipItem aSpy,
            string aText, string aParentEvent, SpecEvent aEventId)
        {
            mEType = aEType;
            mESide = aESide;
            mCompleted = aCompleted;
            mTurn = aTurn;
            mStringArg1 = aStringArg1;
            mStringArg2 = aStringArg2;
            mIntArg2 = aIntArg2;
            // A null spy stays null; a non-null spy is rebuilt through the LocShipItem copy
            // constructor instead of sharing the caller's reference.
            mSpy = aSpy != null ? new LocShipItem(aSpy) : null;
            mText = aText;
            mParentEvent = aParentEvent;
            EventId = aEventId;
        }

        /// <summary>
        /// This overload reads the private fields of aFrom, and a null aFrom throws before any
        /// field is assigned, which leaves this object unchanged.
        /// </summary>
        public void Set(EventItem aFrom)
        {
            mEType = aFrom.mEType;
            mESide = aFrom.mESide;
            mCompleted = aFrom.mCompleted;
            mTurn = aFrom.mTurn;
            mStringArg1 = aFrom.mStringArg1;
            mStringArg2 = aFrom.mStringArg2;
            mIntArg2 = aFrom.mIntArg2;
            // Unlike the argument overload, this line calls the copy constructor without checking
            // for a null spy first.
            mSpy = new LocShipItem(aFrom.mSpy);
            mText = aFrom.mText;
            mParentEvent = aFrom.mParentEvent;
            EventId = aFrom.EventId;
        }

        /// <summary>
        /// This is a null-tolerant wrapper: a null item yields the text "null" instead of throwing.
        /// </summary>
        public static String ToStringP(EventItem aValue)
        {
            String result = "null";
            if (aValue != null)
            {
                result = aValue.ToString();
            }
            return (result);
        }

        public override string ToString()
        {
            // The spy and the parent event are left out of this text.
            return ("mEType=" + mEType + ", mESide=" + mESide + ", mCompleted=" + mCompleted
                + ", mTurn=" + mTurn + ", EventId=" + EventId + ", mStringArg1='" + mStringArg1
                + "', mStringArg2='" + mStringArg2 + "', mIntArg2=" + mIntArg2 + ", mText='" + mText + "'");
        }

        #endregion ToString

        ////////////////////////////////////////////////////////////////////
        // METHODS: Logit
        ////////////////////////////////////////////////////////////////////
        #region Logit


        public void Logit(LogLevel aLevel, String aIndent, String aHeader, LogDocDepth aDepth)
        {
            // When the level is disabled, the detail string is empty and NLog ignores a call at
            // that level.
            string output = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, output);
        } // Logit()

        public string LogitDetailToString(LogLevel aLevel, String aIndent, string aHeader, LogDocDepth aDepth)
        {
            // only bother to construct the string if we are at least that of the logger
            if (WithinLoggerLevel(logger, aLevel) == false)
            {
                return "";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (aDepth == LogDocDepth.THIS_ONLY)
            {
                // THIS_ONLY gives one line with no trailing newline, while the other depths end every
                // line with a newline.
                sb.Append(aIndent + aHeader + " " + ToString());
            }
            else
            {
                // Every depth other than THIS_ONLY produces the same three field lines; aDepth
                // only shows up in this header.
                sb.AppendLine(aIndent + aHeader + " EventItem (" + aDepth + "):");
                sb.AppendLine(aIndent + "    mEType=" + mEType + ", mESide=" + mESide
                    + ", mCompleted=" + mCompleted);
                // IntArg2 is not included in the multi-line form, although ToString prints it.
                sb.AppendLine(aIndent + "    mTurn=" + mTurn + ", EventId=" + EventId + ", mStringArg1='" + mStringArg1
                      + "', mStringArg2='" + mStringArg2 + "', mText='" + mText + "'");
                sb.AppendLine(aIndent + "    End of EventItem");
            }
            return (sb.ToString());
        }

        #endregion Logit

        ////////////////////////////////
        // METHODS Serialization
        ////////////////////////////////
        #region serialize
        /**
         * ToXML - produce XML of this object
         * @return XML string for serialization
         */
        public string ToXML()
        {
            string result;
            try
            {
                // A new serializer is built on each call, using the public read/write members of
                // EventItem.
                XmlSerializer serializer = new XmlSerializer(typeof(EventItem));

                // XmlSerializer takes the encoding named in the XML declaration from the writer's
                // Encoding, which is why a Utf8StringWriter is used instead of a plain
                // StringWriter.
                using (StringWriter textWriter = new Utf8StringWriter())
                {
                    serializer.Serialize(textWriter, this);
                    result = textWriter.ToString();
                }
            } // try
            catch (Exception ex)
            {
                logger.Error("ToXML: Exception '" + ex + "'");
                // The error is logged and then rethrown wrapped in an exception with the message
                // "ToXML" and the original as its inner exception, so callers still see the
                // failure.
                throw new Exception("ToXML", ex);
            }
            return (result);
        } // ToXML

        /**
         * FromXML - create an EventItem from a valid XML string
         * @param xml valid xml
         * @return EventItem, or null
         */
        public EventItem FromXML(string xml)
        {
            // A null or empty string returns null without an exception; ReadFile depends on Set
            // rejecting that null.
            EventItem result = null;

            if ((xml != null) && (xml.Length > 0))
            {
                try
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(EventItem));
                    // This never reads or changes the current instance; it returns a separate
                    // object, and XML that does not match the type throws here and is wrapped
                    // below.
                    result = (EventItem)deserializer.Deserialize(new StringReader(xml));
                } // try
                catch (Exception ex)
                {
                    logger.Error("FromXML: Got exception '" + ex + "'");
                    throw new Exception("FromXML", ex);
                }
            }

            return (result);
        } // FromXML

        /**
         * WriteFile - write out the current state of the object as a valid file.
         * @param fileName the output filename
         * @return whether it successfully wrote the file
         */
        public bool WriteFile(string fileName)
        {
            // open the writer
            try
            {
                // Open file as text for writing.
                using (StreamWriter writer = new StreamWriter(fileName))
                {
                    // Any exception from ToXML or from opening the file is caught below and
                    // becomes a false result, logged only at Info level.
                    writer.Write(ToXML());
                }
            } // try
            catch (Exception ex)
            {
                logger.Info("WriteFile: Got exception '" + ex + "'");
                return (false);
            }
            return (true);
        } // writeFile

        /**
         * ReadFile - read the given file and initialize everything according to the 
         * blocks in the file
         * @return whether it successfully read the file
         */
        public bool ReadFile(string fileName)
        {
            // open the reader
            try
            {
                // Open file as text for reading.
                StreamReader reader = new StreamReader(fileName);
                // The whole file is read into memory before any parsing takes place.
                string allText = reader.ReadToEnd();
                reader.Close();
                // As an example, an empty file gives "" here, so FromXML returns null and
                // Set(null) throws on its first read; the catch returns false and this object
                // keeps its previous values.
                EventItem state = FromXML(allText);
                // The fields are copied from the deserialized instance, so this object takes on
                // the file's state instead of being replaced.
                Set(state);
            } // try
            catch (Exception ex)
            {
                logger.Info("ReadFile: Got exception '" + ex + "'");
                return (false);
            }
            return (true);
        } // readFile

        #endregion serialize
    } // EventItem

} // namespace DorvaLix
