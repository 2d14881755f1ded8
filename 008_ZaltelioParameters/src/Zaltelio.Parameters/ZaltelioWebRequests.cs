/*
 * Request whose CreateHttpRequest override builds a UTF-8 form POST to the registration service's
 * GetChannelEndPoints method, carrying this device's UniqueId version string as aMdtUniqueId.
 */
using System.Text;
using Zaltelio.Data.Web;
using Zaltelio.Devices;

namespace Zaltelio.Parameters.Registration
{
  public class ChannelEndPointsRequest : ZaltelioWebRequest
  {
    public ChannelEndPointsRequest(ResponseDelegate aReponseHandler) :
      base(aReponseHandler, false)
    {
    }

    protected override void CreateHttpRequest()
    {
      string url = @"https://registration.example/service/MdtChannelService.asmx/GetChannelEndPoints";
      string parameters = "aMdtUniqueId=" + Device.Current.GetVersionString("UniqueId");
      CreatePostRequest(url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(parameters));
    }
  }
}
