/*
 * Computes medians two ways. GetMedianSlow sorts a copy and averages the two middle values for
 * even counts. The generic GetMedian overloads use quickselect instead: NthOrderStatistic
 * repeatedly calls Partition, which uses Swap, until the pivot lands on the wanted index, and an
 * optional Random picks each pivot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Analysis.DSMath
{
    public static class Median
    {
        public static double GetMedianSlow(double[] sourceNumbers)
        {

            if (sourceNumbers == null || sourceNumbers.Length == 0)
                throw new Exception("Median of empty array not defined.");

            //make sure the list is sorted, but use a new array
            double[] sortedPNumbers = (double[])sourceNumbers.Clone();
            Array.Sort(sortedPNumbers);

            //get the median
            int size = sortedPNumbers.Length;
            int mid = size / 2;
            // For 4 values sorted as 1,2,3,4, mid is 2 and the result is (3 + 2) / 2 = 2.5; for 3
            // values mid is 1 and the single middle value is returned.
            double median = size % 2 != 0 ? (double)sortedPNumbers[mid] : ((double)sortedPNumbers[mid] + (double)sortedPNumbers[mid - 1]) / 2;
            return median;

        }

        /// <summary>
        /// Lomuto scheme: every element not greater than the pivot is moved to the front, then the
        /// pivot is swapped just after them and that final index is returned.
        /// </summary>
        private static int Partition<T>(this IList<T> list, int start, int end, Random rnd = null) where T : IComparable<T>
        {
            if (rnd != null)
                list.Swap(end, rnd.Next(start, end + 1));

            var pivot = list[end];
            var lastLow = start - 1;

            for (var i = start; i < end; i++)
            {
                if (list[i].CompareTo(pivot) <= 0)
                    list.Swap(i, ++lastLow);
            }

            list.Swap(end, ++lastLow);
            return lastLow;
        }

        public static T NthOrderStatistic<T>(this IList<T> list, int n, Random rnd = null) where T : IComparable<T>
        {
            return NthOrderStatistic(list, n, 0, list.Count - 1, rnd);
        }

        /// <summary>
        /// Narrows start or end to the side holding index n until a pivot lands on it, reordering
        /// the list in place, so callers see their list shuffled.
        /// </summary>
        private static T NthOrderStatistic<T>(this IList<T> list, int n, int start, int end, Random rnd) where T : IComparable<T>
        {
            while (true)
            {
                var pivotIndex = list.Partition(start, end, rnd);
                if (pivotIndex == n)
                    return list[pivotIndex];

                if (n < pivotIndex)
                    end = pivotIndex - 1;
                else
                    start = pivotIndex + 1;
            }
        }

        public static void Swap<T>(this IList<T> list, int i, int j)
        {
            if (i == j) //This check is not required but Partition function may make many calls so its for perf reason
                return;
            var temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
        /// <summary>
        /// An even count gives index (Count - 1) / 2, the lower middle: 4 items give index 1, the
        /// second smallest, with no averaging.
        /// </summary>
        public static T GetMedian<T>(this IList<T> list) where T : IComparable<T>
        {
            return list.NthOrderStatistic((list.Count - 1) / 2);
        }

        /// <summary>
        /// Values are projected into a new list first, so the source sequence is not reordered.
        /// </summary>
        public static double GetMedian<T>(this IEnumerable<T> sequence, Func<T, double> getValue)
        {
            var list = sequence.Select(getValue).ToList();
            var mid = (list.Count - 1) / 2;
            return list.NthOrderStatistic(mid);
        }
    }
}
