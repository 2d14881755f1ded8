namespace Zaltelio.Versioning
{
    /// <summary>
    /// The program's software version, "major.minor.build", and its number major * 10000 + minor * 100 + build
    /// as the base and the update server compare it.
    /// </summary>
    public static class VersionUtility
    {
        private const string KVersion = "2.3.12";

        public static string GetVersionString()
        {
            return KVersion;
        }

        public static int GetVersionInt()
        {
            return SoftwareVersionFromString(KVersion);
        }

        public static int SoftwareVersionFromString(string aVersion)
        {
            int lVersion = 0;
            string[] lParts = aVersion.Split('.');

            for (int i = 0; i < 3; i++)
            {
                int lPart = 0;
                if (i < lParts.Length)
                {
                    int.TryParse(lParts[i].Trim(), out lPart);
                }
                lVersion = lVersion * 100 + lPart;
            }

            return lVersion;
        }
    }
}
