using System.Xml.Serialization;

namespace NorneVex.Common.ExperimentV5.Experiment.ScanTypes
{
    /// <summary>
    /// The scan of a raw data or of an instruction: time per step, measurement points and scan axes.
    /// </summary>
    [XmlRoot("ScanInformation")]
    public class CScanInformation
    {
        [XmlAttribute]
        public string VisibleName { get; set; }

        public double TimePerStepEffective { get; set; }

        public int MeasurementPoints { get; set; }

        public ScanAxes ScanAxes { get; set; }
    }

    /// <summary>
    /// The axes a scan moves.
    /// </summary>
    public class ScanAxes
    {
        [XmlElement]
        public ScanAxisInformation[] ScanAxisInfo { get; set; }
    }

    /// <summary>
    /// One scan axis: its name, unit, reference, start, stop and increment.
    /// </summary>
    public class ScanAxisInformation
    {
        [XmlAttribute]
        public string AxisName { get; set; }

        public Unit Unit { get; set; }

        public double Reference { get; set; }

        public double Start { get; set; }

        public double Stop { get; set; }

        public double Increment { get; set; }
    }

    /// <summary>
    /// The unit of a scan axis.
    /// </summary>
    public class Unit
    {
        [XmlAttribute]
        public string Base { get; set; }
    }
}
