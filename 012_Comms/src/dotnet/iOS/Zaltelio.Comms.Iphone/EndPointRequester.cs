/*
 * Decides when to ask the web service for fresh channel end points after the base cannot be
 * reached, and hands the parsed result to the observer. The state moves from Idle to Pending when
 * OnBaseUnreachable finds no base contact since the connection was established and at least ten
 * minutes since the last response. It moves from Pending to InProgress when
 * OnConnectionEstablished enqueues the request, and back to Idle when the response arrives. Base
 * contact while Pending cancels the request. All state and time fields are read and written under
 * iLock, while the response is parsed outside it.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using Zaltelio.Data.Web;
using Zaltelio.Debug;
using Zaltelio.Parameters.Registration;

namespace Comms
{
    /// <summary>
    /// Requests new endpoints when necessary
    /// </summary>
    public class EndPointRequester
    {
        private enum State
        {
            Idle,
            Pending,
            InProgress
        }
        
        #region Constants

        /// <summary>
        /// Milliseconds, compared with differences of Environment.TickCount.
        /// </summary>
        private const int KMinRequestInterval = 600000; // 10 minutes

        #endregion

        #region Fields

        private IBaseConnectionObserver iObserver;
        private DebugLogger iLogger;
        
        // Synchronised fields
        private Object iLock = new Object();
        private State iState;
        private int iLastBaseContactTime;
        private int iLastResponseTime;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aObserver">The object that responds to events raised by EndPointRequester</param>
        public EndPointRequester(IBaseConnectionObserver aObserver, DebugLogger aLogger)
        {
            int now = System.Environment.TickCount;
            iObserver = aObserver;
            iLogger = aLogger;
            iLastBaseContactTime = now;
            // Backdating the last response by the full interval lets the first unreachable report
            // move to Pending at once.
            iLastResponseTime = now - KMinRequestInterval;
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// CanDisconnect
        /// </summary>
        public bool CanDisconnect
        {
            get
            {
                lock (iLock)
                {
                    // Disconnecting is refused only while a request is outstanding.
                    return (State.InProgress != iState);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// OnConnectionEstablished
        /// </summary>
        public void OnConnectionEstablished()
        {
            lock (iLock)
            {
                if (State.Pending == iState)
                {
                    iLogger.Log("Requesting channel end points...");
                    ZaltelioWebRequestProcessor.Instance.EnqueueRequest(new ChannelEndPointsRequest(OnEndPointsResponse));
                    iState = State.InProgress;
                }
            }
        }

        /// <summary>
        /// OnBaseContact
        /// </summary>
        public void OnBaseContact()
        {
            lock (iLock)
            {
                iLastBaseContactTime = Environment.TickCount;

                if (State.Pending == iState)
                {
                    iState = State.Idle;
                }
            }
        }

        /// <summary>
        /// OnBaseUnreachable
        /// </summary>
        public void OnBaseUnreachable(int aConnectionEstablishedTime)
        {
            lock (iLock)
            {
                // A negative difference means the last base contact came before this connection
                // was made; subtracting instead of comparing keeps this correct when TickCount
                // wraps. Example: a connection at 1000 and last contact at 900 give -100, so a
                // request may be scheduled.
                if (State.Idle == iState && iLastBaseContactTime - aConnectionEstablishedTime < 0)
                {
                    int now = Environment.TickCount;
                    int delta = now - iLastResponseTime;
                    // Example: last response at 0 and now 500000 give a delta of 500000, below
                    // 600000, so the state stays Idle.
                    if (delta >= KMinRequestInterval)
                    {
                        iState = State.Pending;
                    }
                }
            }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// OnEndPointsResponse
        /// </summary>
        void OnEndPointsResponse(ZaltelioWebResponse aResponse)
        {
            lock (iLock)
            {
                // The state returns to Idle and the interval restarts before parsing, so even a
                // failed or empty response waits the full interval before another request.
                iLastResponseTime = Environment.TickCount;
                iState = State.Idle;
            }
            
            try
            {
                if (aResponse.Stream != null)
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ChannelEndPoints), "http://tempuri.org/");
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTD processing is prohibited and no resolver is set, so the document cannot
                    // pull in external entities.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(aResponse.Stream, settings))
                    {
                        ChannelEndPoints endPoints = (ChannelEndPoints)xmlSerializer.Deserialize(reader);
                        iLogger.Log("Channel end points: " + endPoints);

                        iObserver.UpdateChannelEndPoints(endPoints);
                    }
                }
                else
                {
                    iLogger.Log("Channel end points HTTP status: " + (int)aResponse.StatusCode);
                }
            }
            catch (Exception x)
            {
                // Errors from deserialising or from the observer are only logged; the state was
                // already reset above.
                iLogger.Log("Channel end points error: " + x.Message);
            }
        }
        
        #endregion
    }
}
