using System;
using System.Security.Cryptography;

namespace FFNHRLayer
{
    /// <summary>
    /// Time-based GUIDs whose text sorts in the order they were made: the 60-bit timestamp
    /// (100 ns units since 1582-10-15) comes first, most significant part first.
    /// </summary>
    public static class GuidGenerator
    {
        private static readonly long gregorianCalendarStart = new DateTime(1582, 10, 15, 0, 0, 0, DateTimeKind.Utc).Ticks;
        private static readonly string node = randomHex(6);
        private static readonly object timestampLock = new object();
        private static long lastTimestamp;

        public static string getSortedTimeBasedGUID()
        {
            long timestamp;
            lock (timestampLock)
            {
                // Two GUIDs made in the same tick still get distinct, increasing timestamps.
                timestamp = Math.Max(DateTime.UtcNow.Ticks - gregorianCalendarStart, lastTimestamp + 1);
                lastTimestamp = timestamp;
            }
            string time = timestamp.ToString("x15");
            byte[] clockSequence = RandomNumberGenerator.GetBytes(2);
            clockSequence[0] = (byte)((clockSequence[0] & 0x3F) | 0x80);
            return time.Substring(0, 8) + "-" + time.Substring(8, 4) + "-" + ((int)GuidVersion.TimeBased).ToString("x") + time.Substring(12, 3)
                   + "-" + Convert.ToHexString(clockSequence).ToLowerInvariant() + "-" + node;
        }

        private static string randomHex(int byteCount)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(byteCount)).ToLowerInvariant();
        }
    }
}
