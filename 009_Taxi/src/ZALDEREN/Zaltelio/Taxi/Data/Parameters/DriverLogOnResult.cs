/*
 * Carries the outcome of a driver log-on on top of the MdtUpdateStatus data: a status, an account
 * identifier and a flag word. A new instance starts as Failed with an empty account and no flags.
 * The copy constructor copies all three after the base copy.
 */
using System;


namespace Zaltelio.Taxi.Data.Parameters
{
    [Serializable]
    public class DriverLogOnResult : MdtUpdateStatus
    {
        public DriverLogOnResult()
        {
            iStatus = DriverLogOnError.Failed;
            iAccountID = Guid.Empty;
            iFlags = 0;
        }

        public DriverLogOnResult(DriverLogOnResult aOther)
            : base(aOther)
        {
            iStatus = aOther.iStatus;
            iAccountID = aOther.iAccountID;
            iFlags = aOther.iFlags;
        }

        public DriverLogOnError Status
        {
            get { return iStatus; }
            set { iStatus = value; }
        }

        public Guid AccountID
        {
            get { return iAccountID; }
            set { iAccountID = value; }
        }

        public int Flags
        {
            get { return iFlags; }
            set { iFlags = value; }
        }

        /// <summary>
        /// Bit value tested against Flags.
        /// </summary>
        public const int KFlagMustChangePassword = 1;

        DriverLogOnError iStatus;
        Guid iAccountID;
        int iFlags;
    }
}
