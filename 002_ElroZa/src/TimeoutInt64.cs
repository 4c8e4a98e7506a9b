/*
 * Holds a number, the mask applied when it is compared, and the time after which it no longer
 * counts.
 */
using System;

namespace ElroZa
{
    public class TimeoutInt64
    {
        public long val;
        /// <summary>
        /// Default keeps the low 32 bits.
        /// </summary>
        public long mask = 0xffffffff;
        public System.DateTime timeout;
        public TimeoutInt64(long val, System.DateTime timeout)
        {
            this.val = val;
            this.timeout = timeout;
        }

        public TimeoutInt64(long val, System.DateTime timeout, long mask)
        {
            this.val = val;
            this.timeout = timeout;
            this.mask = mask;
        }
    }
}
