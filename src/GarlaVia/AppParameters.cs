namespace GarlaVia
{
    public static class AppParameters
    {
        // various wait delays in miliseconds used in the UI
        public const int ShortDelay = 50;
        public const int MediumDelay = 1500;
        public const int LongDelay = 3000;
        /// <summary>
        /// All values are milliseconds, so this is 12 seconds.
        /// </summary>
        public const int RemotePingDelay = 12000;
    }
}
