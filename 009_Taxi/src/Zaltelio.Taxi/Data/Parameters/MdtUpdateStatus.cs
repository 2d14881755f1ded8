/*
 * Serializable holder for device update settings: program identity and versions, device and system
 * IDs, the web API endpoint, and country, CSL and logging values. A new instance has ProgramId -1,
 * which Validate rejects, so a status passes validation only after a program ID of zero or more
 * has been set. Every property is a plain get/set with no checks.
 */
using System;

namespace Zaltelio.Taxi.Data.Parameters
{
    [Serializable]
    public class MdtUpdateStatus
    {
        private long iProgramId;
        private int iProgramVersion;
        private int iSoftwareVersion;
        private ushort iMdtId;
        private ushort iSysId;
        private string iWebApiHost;
        private int iWebApiPort;
        private bool iUseHttps;
        private short iCountry;
        private byte iCSL;
        private byte iLogging;

        /// <summary>
        /// ProgramVersion and SoftwareVersion are not set here and keep their default of 0.
        /// </summary>
        public MdtUpdateStatus()
        {
            iProgramId = -1L;
            iMdtId = 0;
            iSysId = 0;
            iWebApiHost = string.Empty;
            iWebApiPort = 0;
            iUseHttps = false;
            iCountry = 0;
            iCSL = 0;
            iLogging = 0;
        }

        /// <summary>
        /// Copies all eleven fields; ActivateCloudMobileResult chains to this through base(aOther).
        /// </summary>
        public MdtUpdateStatus(MdtUpdateStatus aOther)
        {
            iProgramId = aOther.iProgramId;
            iProgramVersion = aOther.iProgramVersion;
            iSoftwareVersion = aOther.iSoftwareVersion;
            iMdtId = aOther.iMdtId;
            iSysId = aOther.iSysId;
            iWebApiHost = aOther.iWebApiHost;
            iWebApiPort = aOther.iWebApiPort;
            iUseHttps = aOther.iUseHttps;
            iCountry = aOther.iCountry;
            iCSL = aOther.iCSL;
            iLogging = aOther.iLogging;
        }

        public long ProgramId
        {
            get { return iProgramId; }
            set { iProgramId = value; }
        }

        public int ProgramVersion
        {
            get { return iProgramVersion; }
            set { iProgramVersion = value; }
        }

        public int SoftwareVersion
        {
            get { return iSoftwareVersion; }
            set { iSoftwareVersion = value; }
        }

        public ushort MdtId
        {
            get { return iMdtId; }
            set { iMdtId = value; }
        }

        public ushort SysId
        {
            get { return iSysId; }
            set { iSysId = value; }
        }

        public string WebApiHost
        {
            get { return iWebApiHost; }
            set { iWebApiHost = value; }
        }

        public int WebApiPort
        {
            get { return iWebApiPort; }
            set { iWebApiPort = value; }
        }

        public bool UseHttps
        {
            get { return iUseHttps; }
            set { iUseHttps = value; }
        }

        public short Country
        {
            get { return iCountry; }
            set { iCountry = value; }
        }

        public byte CSL
        {
            get { return iCSL; }
            set { iCSL = value; }
        }

        public byte Logging
        {
            get { return iLogging; }
            set { iLogging = value; }
        }

        /// <summary>
        /// Only ProgramId is checked, and any negative value, including the default -1, throws.
        /// </summary>
        public void Validate()
        {
            if (iProgramId < 0L)
            {
                throw new Exception("Invalid MdtUpdateStatus");
            }
        }
    }
}
