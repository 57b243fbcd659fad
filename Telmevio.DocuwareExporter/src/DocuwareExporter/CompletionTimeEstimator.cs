/*
 * Estimates how long a batch still needs by projecting the average time per finished item onto the
 * items left, and turns a TimeSpan into short text.
 */
using System;

namespace Telmevio.DocuwareExporter
{
    public static class CompletionTimeEstimator
    {
        public static TimeSpan EstimateCompletionTime(TimeSpan elapsedTime, int processedItems, int totalItems)
        {
            // Zero processed items would divide by zero below, so at least one item must be
            // finished before an estimate is possible.
            if (processedItems <= 0)
            {
                throw new ArgumentException("Processed items must be greater than zero.");
            }

            // Calculate average time per item processed
            TimeSpan averageTimePerItem = TimeSpan.FromTicks(elapsedTime.Ticks / processedItems);

            // Calculate remaining items
            int remainingItems = totalItems - processedItems;

            // Estimate completion time
            TimeSpan estimatedCompletionTime = TimeSpan.FromTicks(averageTimePerItem.Ticks * remainingItems);

            // Example: 10 minutes elapsed for 20 of 100 items gives 30 seconds per item, times 80
            // remaining, which is 40 minutes.
            return estimatedCompletionTime;
        }

        public static string ToReadableString(this TimeSpan timeSpan)
        {
            // Examples: 65 minutes gives "1:05 hours", 90 seconds gives "1:30 minutes", and 45.8
            // seconds gives "45 seconds".
            if (timeSpan.TotalHours >= 1)
            {
                return $"{(int)timeSpan.TotalHours}:{timeSpan.Minutes:00} hours";
            }
            else if (timeSpan.TotalMinutes >= 1)
            {
                return $"{(int)timeSpan.TotalMinutes}:{timeSpan.Seconds:00} minutes";
            }
            else
            {
                return $"{timeSpan.Seconds} seconds";
            }
        }
    }
}
