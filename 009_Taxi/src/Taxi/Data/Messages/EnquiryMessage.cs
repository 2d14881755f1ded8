/*
 * Parses an enquiry packet into read-only fields. Parse moves one running offset through the
 * bytes, and ReadText advances that same offset past each zero-terminated string. This reads the
 * title, the text and the optional response byte in sequence.
 */
using System;

using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Messages
{
	public class EnquiryMessage
	{
		public const Byte kTypeCustom = 0;
		public const Byte kTypeDefault = 1;
		public const Byte kTypeBookingOffer = 2;
		
		private Int32 iSequenceNumber;
		private Int32 iTimeout;
		private Byte iEnquiryType;
		private String iTitle;
		private String iText;
		private Byte iExpectedResponse;
		
		public Int32 SequenceNumber { get { return iSequenceNumber; } }
		public Int32 Timeout { get { return iTimeout; } }
		public Byte EnquiryType { get { return iEnquiryType; } }
		public String Title { get { return iTitle; } }
		public String Text { get { return iText; } }
		public Byte ExpectedResponse { get { return iExpectedResponse; } }
		
		public static EnquiryMessage Parse(Byte[] aData)
		{
			// At least seven bytes are needed to reach the type byte; shorter input returns null.
			if (aData.Length > 6)
			{
				EnquiryMessage _enquiry = new EnquiryMessage();
				// Byte 0 is skipped. Bytes 1-4 hold the sequence number in the platform's byte
				// order, followed by one byte each for timeout and type.
				Int32 _offset = 1;
				_enquiry.iSequenceNumber = BitConverter.ToInt32(aData, _offset);
				_offset += 4;
				_enquiry.iTimeout = aData[_offset++];
				_enquiry.iEnquiryType = aData[_offset++];
				
				// Only custom enquiries carry a title before the text. For example, type 0 with
				// "Hi\0Go\0" then 0x01 gives title "Hi", text "Go" and response 1.
				if (_enquiry.iEnquiryType == EnquiryMessage.kTypeCustom)
				{
					_enquiry.iTitle = ReadText(aData, ref _offset);
				}
				
				_enquiry.iText = ReadText(aData, ref _offset);
				
				if (_offset < aData.Length)
				{
					_enquiry.iExpectedResponse = aData[_offset++];
				}
				
				return _enquiry;
			}
			
			return null;
		}
		
		private static String ReadText(Byte[] aData, ref Int32 aOffset)
		{
			Int32 _start = aOffset;
			
			while (aOffset < aData.Length && aData[aOffset] != 0)
			{
				aOffset++;
			}
			
			Int32 _length = aOffset - _start;
			// Steps past the terminator. If the string ran to the end of the data, the offset
			// passes Length and the response byte stays 0.
			aOffset++;
			
			return Locale.Current.Encoding.GetString(aData, _start, _length);
		}
	}
}
