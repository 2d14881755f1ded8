/*
 * Carries an endpoint lookup result: a status, the data-channel and web-API endpoint lists, and
 * HTTPS and TCP flags. A new instance reports Success with two empty lists until its properties
 * are set. ToString gives a one-line summary in which endpoints appear only for a successful
 * status.
 */
using System;
using System.Collections.Generic;

namespace Zaltelio.Parameters.Network
{
    public enum MdtEndPointsStatus
    {
        /// <summary>
        /// Success is the first member, value 0, so it is also the enum's default value.
        /// </summary>
        Success,
        InvalidUniqueId,
        MdtNotFound,
        TerminalGroupNotFound,
        ProgramNotFound
    }

    public class MdtEndPoints
    {
        #region Fields

        private MdtEndPointsStatus iStatus;
        private List<MdtEndPoint> iDataChannelEndPoints;
        private List<MdtEndPoint> iWebApiEndPoints;
        private Boolean iUseHttps;
        private Boolean iTcpSystemComms;

        #endregion Fields

        #region Constructors

        public MdtEndPoints()
        {
            // A new result starts as Success with empty lists, so ToString works before any
            // property is set.
            Status = MdtEndPointsStatus.Success;
            DataChannelEndPoints = new List<MdtEndPoint>();
            WebApiEndPoints = new List<MdtEndPoint>();
        }

        #endregion Constructors

        #region Properties

        public MdtEndPointsStatus Status
        {
            get { return iStatus; }
            set { iStatus = value; }
        }

        public List<MdtEndPoint> DataChannelEndPoints
        {
            get { return iDataChannelEndPoints; }
            set { iDataChannelEndPoints = value; }
        }

        public List<MdtEndPoint> WebApiEndPoints
        {
            get { return iWebApiEndPoints; }
            set { iWebApiEndPoints = value; }
        }

        public bool UseHttps
        {
            get { return iUseHttps; }
            set { iUseHttps = value; }
        }

        public bool TcpSystemComms
        {
            get { return iTcpSystemComms; }
            set { iTcpSystemComms = value; }
        }
        #endregion Properties

        #region Methods

        public override String ToString()
        {
            // A non-success result shows only the status name, such as "MdtNotFound". For Success,
            // the TCP flag and every endpoint are appended: with TcpSystemComms set, data host a
            // port 1 and web host b port 2, the result is "Success, TCP, Data: a:1, Web: b:2".
            // UseHttps is never included.
            String s = iStatus.ToString();

            if (iStatus == MdtEndPointsStatus.Success)
            {
                if (iTcpSystemComms)
                {
                    s += ", TCP";
                }

                // Both lists are enumerated here, so they must be non-null when Status is Success;
                // the list setters accept null.
                foreach (MdtEndPoint endPoint in iDataChannelEndPoints)
                {
                    s += ", Data: " + endPoint.ToString();
                }

                foreach (MdtEndPoint endPoint in iWebApiEndPoints)
                {
                    s += ", Web: " + endPoint.ToString();
                }
            }
            return s;
        }

        #endregion Methods
    }
}
