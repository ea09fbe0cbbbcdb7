using System.Xml.Serialization;
using NorneVex.Common.DataExtraction;

namespace NorneVex.Common.ExperimentV5.Experiment.Data
{
    /// <summary>
    /// One route of a raw data's intensities, measured or final, holding its scan and Datum rows as a RawData does.
    /// </summary>
    public class DataRoute : RawData
    {
        [XmlAttribute]
        public RouteType RouteType { get; set; }
    }
}
