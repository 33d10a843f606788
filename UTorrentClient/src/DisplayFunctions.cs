/*
 * Turns raw counts into short display strings. FormatSize divides a byte count by 1024 until it is
 * 1024 or less and appends the SizeUnit name for the number of divisions. FormatTimeSpan shows the
 * two largest time units, starting from the first nonzero one.
 */
using System;

namespace UTorrentClient
{
    static class DisplayFunctions
    {
        public static string FormatSize(Int64 size)
        {
            string result = string.Empty;
            int j = 0;
            float tempSize = size;
            // The test is strictly greater, so 1024 stays at j = 0 and 1536 becomes 1.5 with j =
            // 1. Negative sizes never enter the loop.
            while (tempSize > 1024)
            {
                tempSize /= 1024;
                j++;
            }

            decimal tempDecimal = (decimal)tempSize;
            if (j > 2) //Larger units keep one decimal, smaller ones none
            {
                tempDecimal = Math.Round(tempDecimal, 1);
            }      
            else
                tempDecimal = Math.Round(tempDecimal, 0);

            result = tempDecimal.ToString() + ((SizeUnit)j).ToString();

            return result;
        }

        /// <summary>
        /// One day, 3 hours and 20 minutes gives "1d 3h", and 45 seconds gives "45s". A negative
        /// span fails every test and shows only its seconds component.
        /// </summary>
        public static string FormatTimeSpan(TimeSpan time)
        {
            string result = string.Empty;

            if (time.Days > 0)
            {
                result = time.Days.ToString() + "d " +
                    time.Hours.ToString() + "h";
            }
            else if (time.Hours > 0)
            {
                result = time.Hours.ToString() + "h " +
                    time.Minutes.ToString() + "m";
            }
            else if (time.Minutes > 0)
            {
                result = time.Minutes.ToString() + "m " +
                    time.Seconds.ToString() + "s";
            }
            else
                result = time.Seconds.ToString() + "s";

            return result;
        }
    }
}
