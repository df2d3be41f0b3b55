namespace Melretro.IO {
    public sealed class Constants {
        /// <summary>
        /// Default sector size in bytes, the common disk sector size.
        /// </summary>
        public const int BytesPerSectorDefault = 512;
        /// <summary>
        /// Base sleep time in milliseconds for each successive TSM mount attempt.
        /// </summary>
        public const int TSMAttemptSleep = 2000;
    }
}
