/*
 * Host and port pair with value equality, trimming the host whenever it is assigned.
 */
using System;

namespace Zaltelio.Parameters.Network
{
    public class MdtEndPoint : IEquatable<MdtEndPoint>
    {
        #region Fields

        private String iHost;
        private Int32 iPort;

        #endregion Fields

        #region Properties

        public String Host
        {
            get { return iHost; }
            // Trimming makes " host " and "host" compare equal; a null value throws
            // NullReferenceException from Trim.
            set { iHost = value.Trim(); }
        }

        public Int32 Port
        {
            get { return iPort; }
            set { iPort = value; }
        }

        #endregion Properties

        #region Methods

        public override String ToString()
        {
            return iHost + ":" + iPort.ToString();
        }

        #endregion Methods

        #region IEquatable<MdtEndPoint> Members

        bool IEquatable<MdtEndPoint>.Equals(MdtEndPoint aOther)
        {
            // Reached only through IEquatable<MdtEndPoint>, for example via
            // EqualityComparer<MdtEndPoint>.Default; the host comparison is ordinal and
            // case-sensitive.
            return iHost == aOther.iHost && iPort == aOther.iPort;
        }

        #endregion IEquatable<MdtEndPoint> Members
    }
}
