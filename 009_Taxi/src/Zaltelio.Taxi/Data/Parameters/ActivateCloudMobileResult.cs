/*
 * Adds a cloud activation status to the update status; it starts as Failed until set, and the copy
 * constructor copies it along with the base fields.
 */
using System;

namespace Zaltelio.Taxi.Data.Parameters
{
    [Serializable]
    public class ActivateCloudMobileResult : MdtUpdateStatus
    {
        private CloudActivationStatus iStatus;

        public ActivateCloudMobileResult()
        {
            iStatus = CloudActivationStatus.Failed;
        }

        public ActivateCloudMobileResult(ActivateCloudMobileResult aOther)
            : base(aOther)
        {
            iStatus = aOther.iStatus;
        }

        public CloudActivationStatus Status
        {
            get { return iStatus; }
            set { iStatus = value; }
        }
    }
}
