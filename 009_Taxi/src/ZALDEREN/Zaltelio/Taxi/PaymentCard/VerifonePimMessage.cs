using System;
using System.Collections.Generic;
using System.Text;
using Zaltelio.Core.Text;
using Zaltelio.Locales;


namespace Zaltelio.Taxi.PaymentCard.Implementation
{
    /// <summary>Message format used by VeriFone Pim Simulator using XML-like strings</summary>
    internal class VerifonePimMessage
    {
        /// <summary>Message start character</summary>
        private const char KStart = '|';
        /// <summary>Message end character</summary>
        private const char KEnd = '\r';
        /// <summary>Command name</summary>
        private string iCommand;
        /// <summary>Current value name</summary>
        private string iName;
        /// <summary>Current value</summary>
        private string iValue;
        /// <summary>Receiver state</summary>
        private ReadState iState;
        /// <summary>list of values</summary>
        private Dictionary<string,string> iValues = new Dictionary<string,string>();

        /// <summary>Construct an empty message</summary>
        public VerifonePimMessage(string aCommand)
        {
            // Messages built for parsing start with a null command, which Read fills in.
            iCommand = aCommand;
        }

        /// <summary>Get the command this message contains</summary>
        public string Command
        {
            get { return iCommand; }
        }

        /// <summary>Add a value to the list of values</summary>
        public void AddValue(string aName, string aValue)
        {
            // A repeated name replaces the earlier value.
            iValues[aName] = aValue;
        }

        /// <summary>Add a Float value to the list of values</summary>
        public void AddFloatValue(
            string aName,
            string aValue,
            int aDecimalPlaces)
        {
            iValues[aName] = Locale.Current.InsertDecimalPoint(aValue, aDecimalPlaces, false);
        }

        /// <summary>Get a string value from the received message</summary>
        public string GetValue(string aName)
        {
            string value = null;
            iValues.TryGetValue(aName, out value);
            return value;
        }

        /// <summary>Get a int value from the received message</summary>
        public int GetIntValue(string aName)
        {
            return StringParser.ToInt32(GetValue(aName));
        }

        /// <summary>Get a uint value from the received message where the aDecimalPlaces parameter
        /// is based on the default local currency.</summary>
        public uint GetCurrencyValue(string aName)
        {
            return GetFloatValue(aName, Locale.Current.MoneyDecimalPlaceCount);
        }


        /// <summary>Get a uint value from the received message</summary>
        public uint GetFloatValue(string aName,
                                     int aDecimalPlaces)
        {
            string value = GetValue(aName);
            // A missing or empty value reads as zero.
            if (String.IsNullOrEmpty(value))
            {
                return  0;
            }

            // the value needs to be converted into integer pence value
            int pointPos = value.IndexOf('.');
            string intValue;
            // The point is removed and the decimals are padded or cut to aDecimalPlaces, with no
            // rounding. With 2 places, "12" gives 1200, "12.5" gives 1250 and "12.345" gives 1234.
            if (pointPos < 0)
            {
                intValue = value;
                if (aDecimalPlaces > 0)
                {
                    intValue += new String('0', aDecimalPlaces);
                }
            }
            else
            {
                intValue = value.Substring(0, pointPos);
                if (aDecimalPlaces > value.Length - pointPos - 1)
                {
                    intValue += value.Substring(pointPos + 1) + new String('0', aDecimalPlaces - (value.Length - pointPos - 1));
                }
                else
                {
                    intValue += value.Substring(pointPos + 1, aDecimalPlaces);
                }
            }

            return StringParser.ToUInt32(intValue);
        }

        /// <summary>Get a cardnumber value from the received message</summary>
        public string GetCardNumber(string aName)
        {
            string value = GetValue(aName);
            if (value != null && value.Length > 5)
            {
                // Keeps the first character and the last four behind a fixed five X's, so a
                // 16-digit number becomes 1 + 5 + 4 characters. A missing value, or one of five
                // characters or fewer, gives an empty string.
                return value.Substring(0, 1) + "XXXXX" + value.Substring(value.Length - 4);
            }
            return String.Empty;
        }

        /// <summary>Process a received character from the evot</summary>
        public bool Read(char aChar)
        {
            // Wire format is '|', the command, then <name>value</name> pairs, ending with '\r'.
            // Characters before the first '|' are ignored because the state starts at Idle.
            switch (aChar)
            {
            case KStart:
                // A start character always restarts, discarding anything half read.
                iCommand = String.Empty;
                iValues.Clear();
                iState = ReadState.Command;
                break;

            case KEnd:
                if (iState != ReadState.Idle)
                {
                    iState = ReadState.Idle;
                    // A complete message needs a command; an end character without one just
                    // resets.
                    return !String.IsNullOrEmpty(iCommand);
                }
                break;

            case '<':
                if (iState!=ReadState.Idle)
                {
                    if (iState == ReadState.Value)
                    {
                        // A value is stored only when the '<' of its closing tag arrives, so a
                        // value followed directly by '\r' is lost.
                        iValues[iName]=iValue;
                    }
                    iName=String.Empty;
                    iState=ReadState.OpenTag;
                }
                break;

            case '>':
                if (iState == ReadState.OpenTag)
                {
                    iValue=String.Empty;
                    iState=ReadState.Value;
                }
                break;

            // Outside a tag opening, '/' and '>' are dropped, so they never appear in values.
            case '/':
                if (iState == ReadState.OpenTag)
                {
                    iState=ReadState.CloseTag;
                }
                break;

            default:
                // Characters in a closing tag name are not collected; the opening name is used as
                // the key.
                if (iState == ReadState.Command)
                {
                    iCommand += aChar.ToString();
                }
                else if (iState==ReadState.OpenTag)
                {
                    iName += aChar.ToString();
                }
                else if (iState==ReadState.Value)
                {
                    iValue+=aChar.ToString();
                }
                break;
            }

            return false;
        }

        /// <summary>Convert the message to a byte array including the start and end characters</summary>
        public byte[] ToArray()
        {
            // Characters outside ASCII become '?' in the output.
            return Encoding.ASCII.GetBytes(ToString(true));
        }

        /// <summary>Convert the message to a string, including the start and end characters if aFull is set</summary>
        public string ToString(bool aFull)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (aFull)
            {
                stringBuilder.Append(KStart);
            }
            stringBuilder.Append(iCommand);
            foreach (KeyValuePair<string,string> kvp in iValues)
            {
                stringBuilder.Append(String.Format("<{0}>{1}</{0}>", kvp.Key, kvp.Value));
            }
            if (aFull)
            {
                stringBuilder.Append(KEnd);
            }

            return stringBuilder.ToString();
        }

        /// <summary>Message receiver state</summary>
        private enum ReadState
        {
            Idle, Command, OpenTag, Value, CloseTag
        }
    }
}
