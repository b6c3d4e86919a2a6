namespace Lanrotec.CShake.Internal
{
    /// <summary>
    /// Holds constant version and notice strings; every read returns the same values and no state
    /// is kept.
    /// </summary>
    public static class VersionInfo
    {
        private const string _version = "1.6.0f1";
        public static string version { get { return _version; } }

        public static string license { get { return "Camera Shake"; } }
        public static string copyright { get { return "(c) 2012-2016 Lanrotec Software, LLC"; } }
    }
}
