/*
 * Carries the amounts, auth code, card number and private-card flag reported for a passive
 * transaction. The ExternalCardTransaction constructor that takes one turns it into an authorised
 * transaction.
 */
namespace Zaltelio.Devices
{
   /// <summary>
   /// Transaction details read from the card handler for a passive transaction
   /// Amounts are stored in base units (currency equivalents)
   /// </summary>
   public class PassiveCardTransaction : System.IEquatable<PassiveCardTransaction>
   {
      private uint iTotal;
      private uint iSurcharge;
      private uint iGratuity;
      private string iAuthCode;
      private string iCardNumber;
      private bool iPrivateCard;

      public PassiveCardTransaction(uint aTotal, uint aSurcharge, uint aGratuity, string aAuthCode, string aCardNumber, bool aPrivateCard)
      {
         iTotal = aTotal;
         iSurcharge = aSurcharge;
         iGratuity = aGratuity;
         iAuthCode = aAuthCode;
         iCardNumber = aCardNumber;
         iPrivateCard = aPrivateCard;
      }

      public uint Total
      {
         get { return iTotal; }
      }

      public uint Surcharge
      {
         get { return iSurcharge; }
      }

      public uint Gratuity
      {
         get { return iGratuity; }
      }

      public uint Fare
      {
         // The fare is what remains after surcharge and gratuity, clamped to zero. Total 1000,
         // surcharge 50 and gratuity 100 give 850, while total 100 with the same extras gives 0.
         get { return (iTotal > iSurcharge + iGratuity) ? (iTotal - iSurcharge - iGratuity) : 0; }
      }

      public string AuthCode
      {
         get { return iAuthCode; }
      }

      public string CardNumber
      {
         get { return iCardNumber; }
      }

      public bool PrivateCard
      {
         get { return iPrivateCard; }
      }

      /// <summary>
      /// Compares the amounts, auth code and card number, with ordinal string equality. PrivateCard
      /// is not part of the comparison.
      /// </summary>
      public bool Equals(PassiveCardTransaction aOther)
      {
         return iTotal == aOther.iTotal && iSurcharge == aOther.iSurcharge && iGratuity == aOther.iGratuity &&
            iAuthCode == aOther.iAuthCode && iCardNumber == aOther.iCardNumber;
      }
   }
}
