/*
 * Holds numeric rows parsed from comma-separated text as doubles or floats. The private
 * constructor forces use of CreateDouble or CreateSingle, each setting only its own list; Import
 * fills that list, and the Extract methods read back either the tail of the first row or one
 * column across all rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace NorneVex.Common.DataExtraction
{
    public class ResolvedResults
    {
        private ResolvedResults() { }

        public List<double[]> Doubles { get; set; }
        public List<float[]> Singles { get; set; }

        public static ResolvedResults CreateDouble()
        {
            return new ResolvedResults() { Doubles = new List<double[]>() };
        }

        public static ResolvedResults CreateSingle()
        {
            return new ResolvedResults() { Singles = new List<float[]>() };
        }

        /// <summary>
        /// Singles wins when set; otherwise Doubles must be set. Parsing uses the invariant
        /// culture, so "2.5" reads the same in any locale; an empty field as in "1,,3" throws
        /// FormatException after the row was added, leaving it in the list with its unparsed slots
        /// at 0.
        /// </summary>
        public void Import(IEnumerable<string> numberstrings)
        {
            char[] separators = { ',' };
            foreach (string numberLine in numberstrings)
            {
                var numbers = numberLine.Split(separators);
                if (Singles != null)
                {
                    float[] values = new float[numbers.Length];
                    Singles.Add(values);

                    for (int i = 0; i < numbers.Length; i++)
                    {
                        values[i] = Convert.ToSingle(numbers[i], CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    double[] values = new double[numbers.Length];
                    Doubles.Add(values);

                    for (int i = 0; i < numbers.Length; i++)
                    {
                        values[i] = Convert.ToDouble(numbers[i], CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// A length above 1 reads only the first row from startPosition onward, so rows [[5, 7, 8]]
        /// with startPosition 1 give [7, 8]; a length of 1 or less takes value startPosition from
        /// every row, so [[1, 2], [3, 4]] gives [2, 4]. Values equal to
        /// DataExtraction.blankingValue are dropped either way.
        /// </summary>
        public List<double> ExtractAsDoubles(int startPosition, int length)
        {
            bool isMinLength = length > 1;

            List<double> doubles = new List<double>();
            if (isMinLength)
            {
                int pos = 0;
                foreach (double val in Doubles.First())
                {
                    if ((pos >= startPosition) && (val != DataExtraction.blankingValue))
                    {
                        doubles.Add(val);
                    }
                    pos++;
                }
            }
            else
            {
                foreach (double[] points in Doubles)
                {
                    double val = points[startPosition];
                    if (val != DataExtraction.blankingValue)
                    {
                        doubles.Add(val);
                    }
                }

            }

            return doubles;
        }

        /// <summary>
        /// Float twin of ExtractAsDoubles with the same two modes; it reads Singles, so it needs an
        /// instance from CreateSingle.
        /// </summary>
        public List<float> ExtractAsSingles(int startPosition, int length)
        {
            bool isMinLength = length > 1;

            List<float> singles = new List<float>();
            if (isMinLength)
            {
                int pos = 0;
                foreach (float val in Singles.First())
                {
                    if ((pos >= startPosition) && (val != DataExtraction.blankingValue))
                    {
                        singles.Add(val);
                    }
                    pos++;
                }
            }
            else
            {
                foreach (float[] points in Singles)
                {
                    float val = points[startPosition];
                    if (val != DataExtraction.blankingValue)
                    {
                        singles.Add(val);
                    }
                }
            }

            return singles;
        }

    }
}
