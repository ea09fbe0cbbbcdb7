using System;
using System.Xml.Serialization;
using NorneVex.Common.DataExtraction;
using NorneVex.Common.ExperimentV5.Experiment.ScanTypes;

namespace NorneVex.Common.ExperimentV5.Experiment.Data
{
    /// <summary>
    /// A raw data of the older layout, which holds its scan and its Datum rows directly.
    /// </summary>
    public class RawData : IRawData
    {
        public CScanInformation ScanInformation { get; set; }

        [XmlElement("Datum")]
        public String[] Datum { get; set; }

        public string[] ExtLocations { get; set; }

        [XmlIgnore]
        public ResolvedResults SplitDatum { get; set; }
    }
}
