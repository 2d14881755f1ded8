/*
 * Posts a device activation request as a form-encoded body that carries the device's security
 * unique ID, the activation code and the replace flag. The body is built once in the constructor
 * and sent by CreateHttpRequest as UTF-8.
 */
using System.Text;
using Zaltelio.Data.Web;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.Data.Parameters
{
    internal class ActivateCloudMobileRequest : ZaltelioWebRequest
    {
        private string iUrl;
        private string iData;

        public ActivateCloudMobileRequest(ZaltelioWebRequest.ResponseDelegate aReponseHandler, string aActivationCode, bool aReplaceExisting)
            : base(aReponseHandler, false)
        {
            iUrl = "https://registration.service.example/service/MdtUpdateService.asmx/ActivateCloudMobile";
            // string.Format writes the bool flag as True or False.
            iData = string.Format("aMdtUniqueId={0}&aActivationCode={1}&aReplaceExisting={2}", Device.Current.GetSecurityUniqueIdString(), aActivationCode, aReplaceExisting);
        }

        protected override void CreateHttpRequest()
        {
            base.CreatePostRequest(iUrl, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(iData));
        }
    }
}
