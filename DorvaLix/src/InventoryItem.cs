/*
 * Holds one inventory entry as five plain values (id, name, quantity, type, maximum allowed) and
 * moves it between memory, log text, XML strings and files. Writing goes from ToXML into a
 * StreamWriter. Reading takes the file text, passes it to FromXML to build a fresh object, then
 * Set copies that object's values into this one. XmlSerializer works through the public Value
 * properties and the parameterless constructor. Tester runs the constructors, then logging, then a
 * file round trip, and reports the outcome as a bool.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using NLog;
using WpfGameLib;
using static WpfGameLib.IdLibrary;

namespace DorvaLix
{
	[Serializable()]
	public class InventoryItem
	{
		// Class name for logging
		public static string CLASS_NAME = typeof(InventoryItem).ToString();

		// Current instance of logger
		static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		// variables
		protected int mId;
		protected string mName;
		protected int mQuantity;
		protected int mType;
		protected int mMaxAllowed;

		/// <summary>
		/// Each value gets its XML element from its property here; a property without a public
		/// setter would be left out of serialization and out of reading back.
		/// </summary>
		public int IdValue       { get { return mId;} set { mId = value; }}
		public string NameValue  { get { return mName;} set { mName = value; }}
		public int QuantityValue { get { return mQuantity;} set { mQuantity = value; }}
		public int TypeValue     { get { return mType;} set { mType = value; }}
		public int MaxAllowedValue { get { return mMaxAllowed;} set { mMaxAllowed = value; }}

		/// <summary>
		/// XmlSerializer calls this constructor, so deserializing starts from the reset values and
		/// each element present in the XML then overwrites one; an absent element stays -1 or
		/// "unused".
		/// </summary>
		public InventoryItem()
		{
			Reset();
		}
		public InventoryItem( int aId, string aName, int aQuantity, int aType, int aMaxAllowed)
		{
			Set(aId, aName, aQuantity, aType, aMaxAllowed);
		}
		public InventoryItem(InventoryItem aItem)
		{
			Set(aItem);
		}
		/// <summary>
		/// -1 and "unused" mark an empty item; BuildSample's fallback branch builds the same state.
		/// </summary>
		public void Reset()
		{
			mId = -1;
			mName = "unused";
			mQuantity = -1;
			mType = -1;
			mMaxAllowed = -1;
		}
		public void Set( int aId, string aName, int aQuantity, int aType, int aMaxAllowed)
		{
			mId = aId;
			mName = aName;
			mQuantity = aQuantity;
			mType = aType;
			mMaxAllowed = aMaxAllowed;
		}
		/// <summary>
		/// Copies field by field, so the two items are independent afterwards; a null aFrom throws
		/// on the first line.
		/// </summary>
		public void Set( InventoryItem aFrom)
		{
			mId = aFrom.mId;
			mName = aFrom.mName;
			mQuantity = aFrom.mQuantity;
			mType = aFrom.mType;
			mMaxAllowed = aFrom.mMaxAllowed;
		}

		/// <summary>
		/// Gives the text "null" for a null item instead of throwing, for use in log messages.
		/// </summary>
		public static string ToStringP(InventoryItem aValue)
		{
			if (aValue == null) return ("null");
			return aValue.ToString();
		}
		public override string ToString()
		{
			return( "mId="        + mId     + ", mName='" + mName + 
				"', mQuantity=" + mQuantity + ", mType="   + mType + 
				", mMaxAllowed=" + mMaxAllowed
				);
		}

		public void Logit( LogLevel aLevel, string aIndent, 
			string aHeader, LogDocDepth aDepth)
		{
			string str = LogitDetailToString( aLevel, aIndent, aHeader, aDepth);
			logger.Log( aLevel, str);
		}
		public string LogitDetailToString( LogLevel aLevel, string aIndent, 
			string aHeader, LogDocDepth aDepth)
		{
			// When the logger does not emit aLevel, no text is built and an empty string comes
			// back, which Logit still hands to the logger.
			if (!WithinLoggerLevel( logger, aLevel)) return "";
            StringBuilder sb = new StringBuilder();

			// on one line
			if (aDepth == LogDocDepth.THIS_ONLY)
			{
				// THIS_ONLY gives a single line. For example, fi3 in Tester with indent "   "
				// yields "   Tester: Logit with indent: mId=2, mName='aaa', mQuantity=1, mType=1,
				// mMaxAllowed=1". Any other depth takes the multi-line form below.
				sb.Append( aIndent + aHeader + " " + ToString() );
				return sb.ToString();
			}
			// Multi-lines
			sb.AppendLine( aIndent + aHeader + " InventoryItem (" + aDepth + "):");
			sb.AppendLine( aIndent + "    mId=" + mId + ", mName='"
				+ mName + "', mQuantity=" + mQuantity);
			sb.AppendLine( aIndent + "    mType=" + mType
				+ ", mMaxAllowed=" + mMaxAllowed);

			sb.AppendLine( aIndent + "    End of InventoryItem");
			return sb.ToString();
		}

		public string ToXML()
		{
            try
            {
                var ser = new XmlSerializer(typeof(InventoryItem));
                using (StringWriter textWriter = new Utf8StringWriter())
                {
                    ser.Serialize(textWriter, this);
                    return textWriter.ToString();
                }
            }
            catch (Exception e)
            {
                logger.Error("ToXML: Exception '" + e + "'");
                // The failure is logged and rethrown wrapped, so WriteFile sees it as an exception
                // and returns false.
                throw new Exception("ToXML", e);
            }
        }

        /// <summary>
        /// Leaves this instance unchanged and returns a new item; ReadFile copies the result in
        /// with Set.
        /// </summary>
        public InventoryItem FromXML(string xml)
		{
            InventoryItem newObject = null;
            // Null or empty input returns null without throwing; any other text that fails to
            // parse is logged and rethrown.
            if (xml != null && xml.Length > 0)
            {
                try
                {
                    var ser = new XmlSerializer(typeof(InventoryItem));
                    // Input containing a DTD raises an exception instead of being processed, and
                    // no external resources are resolved.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                    {
                        newObject = (InventoryItem)ser.Deserialize(reader);
                    }
                }
                catch (Exception e)
                {
                    logger.Error("FromXML: Got exception '" + e + "'");
                    throw new Exception("FromXML", e);
                }
            }
            return newObject;
        }

        public bool WriteFile(string fileName)
		{
			try
			{
				// Replaces any existing file content; any error, including one from ToXML, is
				// logged at Info and reported as false.
				using( StreamWriter sw = new StreamWriter( fileName))
				{
					sw.Write( ToXML());
				}
			}
			catch( Exception ex)
			{
				logger.Info("WriteFile: Got exception '" + ex + "'");
				return false;
			}
			return true;
		}
		public bool ReadFile(string fileName)
		{
			try
			{
				StreamReader sr = new StreamReader( fileName);
				string readBack = sr.ReadToEnd();
				sr.Close();
				// An empty file makes FromXML return null, so Set throws, this item keeps its old
				// values and the method returns false.
				InventoryItem newInv = FromXML( readBack);
				Set(newInv);
			} 
			catch( Exception ex)
			{
				logger.Info("ReadFile: Got exception '" + ex + "'");
				return false;
			}
			return true;
		}

		public static bool Tester()
		{
			string fname = "testInventory.xml";
			logger.Info("");
			logger.Info("Tester:1:");
			InventoryItem fr1;
			InventoryItem fi2;
			InventoryItem fi3;

			// Test constructors
			try
			{
				// fr1 starts in the reset state, so the later ReadFile visibly replaces it with
				// fi2's values.
				fr1 = new InventoryItem();
				fi2 = BuildSample(1);
				fi3 = new InventoryItem(fi2);
				fi3.IdValue = 2;
			} 
			catch( Exception ex)
			{
				logger.Error("Tester: Constructor test got ex: " + ex);
				return false;
			}

			// test %ToStringP() and logit
			try
			{
				logger.Info("Tester: ToStringP(fi2)=[" +
					ToStringP(fi2) + "]");
				logger.Info("");

				fi2.Logit( LogLevel.Info, "", "Tester: Logit without indent:", LogDocDepth.LIST_CONTENTS);
				fi3.Logit( LogLevel.Info, "   ", 
					"Tester: Logit with indent:", LogDocDepth.THIS_ONLY);
			}
			catch( Exception ex)
			{
				logger.Error("Tester: Logit test got ex: " + ex);
				return false;
			}

			// test read/write files
			try
			{
				logger.Info("");
				if( !fi2.WriteFile( fname))
				{
					logger.Info("Tester: WriteFile(" +
						fname + ") failed, returning false");
					return false;
				}
				// Must follow the write, since it reads back the file fi2 just produced.
				if( !fr1.ReadFile( fname))
				{
					logger.Info("Tester: Read " + fname + 
						" failed, returning false");
					return false;
				}
				fr1.Logit( LogLevel.Info, "", 
					"Tester: Read " + fname + ":", LogDocDepth.LIST_CONTENTS);
			} 
			catch( Exception ex)
			{
				logger.Error("Tester: Read/Write test got ex: " + ex);
				return false;
			}
			logger.Info("Tester: tests completed successfully");
			return true;
		}

		public static InventoryItem BuildSample( int aValue)
		{
			logger.Info("BuildSample: aValue='" + aValue + "'");

			InventoryItem newVal;
			// Values 1 to 3 give an item whose numbers all equal aValue; anything else gives the
			// reset values.
			if( aValue == 1)
			{
				int id = 1;
				string nm = "aaa";
				int quantity = 1;
				int type = 1;
				int maxAllowed = 1;
				newVal = new InventoryItem(id, nm, quantity, 
					type, maxAllowed);

			}
			else
			if( aValue == 2)
			{
				int id = 2;
				string nm = "bbb";
				int quantity = 2;
				int type = 2;
				int maxAllowed = 2;
				newVal = new InventoryItem(id, nm, quantity, 
					type, maxAllowed);

			}
			else
			if( aValue == 3)
			{
				int id = 3;
				string nm = "ccc";
				int quantity = 3;
				int type = 3;
				int maxAllowed = 3;
				newVal = new InventoryItem(id, nm, quantity, 
					type, maxAllowed);

			}
			else
			{
				newVal = new InventoryItem(-1, "unused", -1, -1, -1);
			}
			return newVal;
		}
		public bool UpdateSample()
		{
			// Changes only the id and always returns true.
			logger.Info("UpdateSample:1: mId = 2");
			mId = 2;
			return true;
		}

	}
}
