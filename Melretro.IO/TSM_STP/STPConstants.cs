namespace Melretro.IO.TSM_STP
{
    public static class STPConstants
    {
        public const string ERROR_SESSION_WAS_DISPOSED = "The TSM session was disposed or is being reset.";

        /// <summary>
        /// Argument 0 is the path that has no archive object.
        /// </summary>
        public const string ERROR_ARCHIVE_INVALID_PATH = "There is no archive object at the path {0}.";
    }
}
