/*
 * Builds the update status query as a form-encoded UTF-8 POST. It reports the device unique id,
 * MDT id, installed program id and version, software version, hardware id and navigation software
 * as a number, and the reply goes to the caller's delegate.
 */
using System.Text;

using Zaltelio.Data.Web;
using Zaltelio.Devices;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Parameters
{
	internal class UpdateQueryRequest : ZaltelioWebRequest
	{
		public UpdateQueryRequest(ResponseDelegate aReponseHandler)
			: base(aReponseHandler, false)
		{
		}

		protected override void CreateHttpRequest()
		{
			string url = "https://registration.example/service/MdtUpdateService.asmx/UpdateQuery3";
			string postData = string.Format("aMdtUniqueId={0}&aMdtId={1}&aProgramId={2}&aProgramVersion={3}&aSoftwareVersion={4}&aHardwareId={5}&aNavSw={6}",
				Device.Current.GetSecurityUniqueIdString(),
				Configuration.Current.Identity.MdtId,
				DeviceSecurity.Current.CurrentProgramId,
				DeviceSecurity.Current.CurrentProgramVersion,
				Device.Current.GetVersionString("SoftwareVersion"),
				Device.Current.GetHardwareId(),
				(byte)Configuration.Current.Map.NavigationSoftware);
			CreatePostRequest(url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(postData));
		}
	}
}
