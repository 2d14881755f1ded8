/*
 * Issues a GET for a program download, with the program ID and version in the query string of a
 * URL built in the constructor.
 */
using Zaltelio.Data.Web;

namespace Zaltelio.Taxi.Data.Parameters
{
    internal class DownloadProgramRequest : ZaltelioWebRequest
    {
        private string iUrl;

        public DownloadProgramRequest(ZaltelioWebRequest.ResponseDelegate aReponseHandler, long aProgramId, int aProgramVersion)
            : base(aReponseHandler, false)
        {
            iUrl = string.Format("{0}/MdtUpdateHandler.ashx?program={1}&version={2}", "https://registration.service.example/service", aProgramId, aProgramVersion);
        }

        protected override void CreateHttpRequest()
        {
            base.CreateGetRequest(iUrl);
        }
    }
}
