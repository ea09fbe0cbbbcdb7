/*
 * Loads one experiment file given on the command line, then prints its version, sample name and
 * comment. It then prints each scan of each raw data, with one line per measured value and the
 * matching x values of every axis.
 */
using System;
using System.Globalization;
using System.Linq;
using NorneVex.Common.DataExtraction;

namespace ExtractScans
{
    /// <summary>
    /// Prints what NorneVex.Common.DataExtraction extracts from an experiment file (.xml or .brml).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ExtractScans <experiment file>");
                // Exit code 2 marks a usage error, kept apart from code 1 for a file that failed
                // to load.
                return 2;
            }

            DataExtraction extraction = DataExtraction.ExtractDataFromFile(args[0]);
            IExperimentFileManager manager = extraction.ExperimentFileManager;
            if (!manager.IsLoadedSuccessfully)
            {
                Console.Error.WriteLine("not an experiment file: " + args[0]);
                return 1;
            }

            // Switching to the invariant culture before any number is printed makes doubles print
            // with a dot as the decimal separator, whatever the machine's locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Console.WriteLine("Version: " + manager.Version);
            Console.WriteLine("Sample: " + extraction.SampleName);
            Console.WriteLine("Comment: " + extraction.SampleComment);

            foreach (RawDataInformation rawData in extraction.RetrieveScanInformation())
            {
                Console.WriteLine("Raw data: " + rawData.MeasurementStatus);
                foreach (ScanInfo scan in rawData.ScanInfos)
                {
                    Console.WriteLine("  Scan {0} ({1}): {2} to {3} by {4} {5}, {6} s per step",
                        scan.Name, scan.ScanType, scan.Start, scan.Stop, scan.Increment, scan.XUnit, scan.TimePerStep);
                    // Rows follow the intensity values, and x values are read at the same index.
                    for (int i = 0; i < scan.Values.Count; i++)
                    {
                        // Axes with fewer x values than the current index are left out, so the
                        // code never indexes past their end; with axes of 3 and 2 values, row 2
                        // prints only the first axis.
                        string xs = string.Join(" ", scan.XAxisInfo.Where(ax => i < ax.XValues.Count).Select(ax => ax.Name + "=" + ax.XValues[i]));
                        Console.WriteLine("    {0} {1}", xs, scan.Values[i]);
                    }
                }
            }

            return 0;
        }
    }
}
