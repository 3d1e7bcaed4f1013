namespace Common.Statistics.Helpers
{
    public static class VersionInfo
    {
        /// <summary>
        /// Joined with Revision into PlayerStatistics.Versions.
        /// </summary>
        public const int ProtoVersion = 1;

        // Will change with each build
        public static int Revision
        {
            // Read on every access, so it always reflects the running build.
            get { return VersionNumber.build; }
        }
    }
}
