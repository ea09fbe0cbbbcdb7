using System;
using NorneVex.Common.ExperimentV5.Experiment.ScanTypes;

namespace NorneVex.Common.DataExtraction
{
    /// <summary>
    /// Indicates the route of intensity, in the transformation intensity(reso) corrected to intensity(rest) corrected to possibly intensity(wolf).
    /// </summary>
    public enum RouteType
    {
        /// <summary>
        /// Not transformed yet
        /// </summary>
        measured = 0,
        /// <summary>
        /// projected in resolution
        /// </summary>
        final = 1,
        /// <summary>
        /// Every member has an explicit number, so reordering them does not change their values.
        /// </summary>
        unknown = 2    
    };


    public interface IRawData
    {
        CScanInformation ScanInformation { get; set; }
        /// <summary>
        /// Array properties: a setter replaces the whole array rather than its contents.
        /// </summary>
        String[] Datum { get; set; }
        string[] ExtLocations { get; set; }
        ResolvedResults SplitDatum { get; set; }

    }


 
}
