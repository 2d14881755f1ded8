using System;

namespace Zaltelio.Taxi.Data.CreditCard
{
    public struct CardSwipeInfo
    {
        private string iTrack2Data;
        private string iCardNumber;
        private string iExpiryDate;

        public string Track2Data
        {
            get { return iTrack2Data; }
            set { iTrack2Data = value; }
        }

        public string CardNumber
        {
            get { return iCardNumber; }
            set { iCardNumber = value; }
        }

        public string ExpiryDate
        {
            get { return iExpiryDate; }
            set { iExpiryDate = value; }
        }

        public CardSwipeInfo(string track2Data, string cardNumber, string expiryDate)
        {
            iTrack2Data = track2Data;
            iCardNumber = cardNumber;
            iExpiryDate = expiryDate;
        }
    }

    /// <summary>
    /// Extracts the card number and expiry date from track 2 text.
    /// </summary>
    public class CardSwipeParser
    {
        private const char Track2DataStart = ';';
        private const string CardNumberStart = ";";
        private const string CardNumberEnd = "=";
        private const string EndSentinel = "?";
        private const string ExpiryDateStart = "=";
        private const int ExpiryDateLength = 4;
        
        /// <summary>
        /// The card number is the text after the first ';' up to the next '=', or up to '?' if
        /// there is no '='. The expiry is the 4 characters after the first '=' anywhere in the
        /// string. For ";123456=2512101?" this gives "123456" and "2512". A null input throws, and
        /// empty input returns false with a default info.
        /// </summary>
        public static bool Parse(string aTrack2Data, out CardSwipeInfo aCardSwipeInfo)
        {
            aCardSwipeInfo = new CardSwipeInfo();

            string cardNumber = string.Empty;
            string expiryDate = string.Empty;

            if (aTrack2Data.Length > 0)
            {
                int patternFirstPosition = 0, patternLastPosition = 0;

                // Get Card number
                patternFirstPosition = aTrack2Data.IndexOf(CardNumberStart);
                if (patternFirstPosition != -1)
                {
                    patternFirstPosition += CardNumberStart.Length;

                    // Old swipe track parameters used card number seperators for track 1 as '^'. 
                    // The new swipe track parameters use '='.
                    patternLastPosition = aTrack2Data.IndexOf(CardNumberEnd, patternFirstPosition);
                    if (patternLastPosition == -1)
                    {
                        // For back compatability look for the end sentinel '?'.
                        patternLastPosition = aTrack2Data.IndexOf(EndSentinel, patternFirstPosition);
                    }

                    if (patternLastPosition != -1)
                    {
                        // Don't need to exclude trailing ' ' as they are created by the swipe track
                        cardNumber = aTrack2Data.Substring(patternFirstPosition, (patternLastPosition - patternFirstPosition));
                    }
                }

                // Get Expiry date
                patternFirstPosition = aTrack2Data.IndexOf(ExpiryDateStart);
                if (patternFirstPosition != -1)
                {
                    patternFirstPosition += ExpiryDateStart.Length;
                    
                    // Some card types won't have expiry date
                    if (aTrack2Data.Length >= patternFirstPosition + ExpiryDateLength)
                    {
                        expiryDate = aTrack2Data.Substring(patternFirstPosition, ExpiryDateLength);
                    }
                }

                // Some swipe cards may not have expiry date. So assign a default card and if all the parameters are valid then return 'true'
                if (expiryDate.Length == 0)
                {
                    // A fixed default is used so that cards without an expiry still parse.
                    expiryDate = "9912";
                }

                // The expiry is never empty at this point, so success depends only on finding a
                // card number.
                if ((cardNumber.Length > 0) && (expiryDate.Length > 0))
                {
                    aCardSwipeInfo = new CardSwipeInfo(aTrack2Data, cardNumber, expiryDate);
                    return true;
                }
            }

            return false;
        }
    }
}
