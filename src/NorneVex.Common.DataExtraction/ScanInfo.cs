namespace NorneVex.Common.DataExtraction
{
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Gathered Info about one scan of a raw data.
  /// </summary>
  public class ScanInfo
  {
    /// <summary>Initializes a new instance of the <see cref="ScanInfo" /> class.</summary>
    public ScanInfo()
    {
      // XAxisInfo can only be set here, so it is never null. Values and TimeValues get no default
      // and may be null.
      this.XAxisInfo = new List<XAxisInformation>();
    }

    /// <summary>Gets or sets the name.</summary>
    /// <value>The logic name of the recording.</value>
    public string Name { get; set; }

    /// <summary>Gets or sets the scan type.</summary>
    /// <value>The visible name of the scan.</value>
    public string ScanType { get; set; }

    /// <summary>Gets or sets the counts.</summary>
    /// <value>The counts, one per point.</value>
    public List<double> Values { get; set; }

    /// <summary>Gets the x axes.</summary>
    /// <value>The x axes of the scan.</value>
    public List<XAxisInformation> XAxisInfo { get; private set; }

    /// <summary>Gets or sets the measured times.</summary>
    /// <value>The measured time of each point.</value>
    public List<double> TimeValues { get; set; }

    /// <summary>Gets or sets the time per step.</summary>
    /// <value>The effective time per step.</value>
    public double TimePerStep { get; set; }

    /// <summary>Gets or sets the number of points.</summary>
    /// <value>The measurement points.</value>
    public int Points { get; set; }

    /// <summary>Gets or sets the start.</summary>
    /// <value>The start, reference added.</value>
    public double Start { get; set; }

    /// <summary>Gets or sets the stop.</summary>
    /// <value>The stop, reference added.</value>
    public double Stop { get; set; }

    /// <summary>Gets or sets the increment.</summary>
    /// <value>The increment.</value>
    public double Increment { get; set; }

    /// <summary>Gets or sets the unit of the x axis.</summary>
    /// <value>The unit of the x axis.</value>
    public string XUnit { get; set; }

    /// <summary>Gets or sets the detector.</summary>
    /// <value>The detector that recorded the scan.</value>
    public InfoDataReader DetectorInfo { get; set; }

    /// <summary>Gets the raw data information.</summary>
    /// <value>The raw data information that holds the scan.</value>
    public RawDataInformation RawDataInformation { get; internal set; }

    /// <summary>Adds an x axis from Start and Increment, where no axis was gathered for the scan.</summary>
    internal void CheckAxisInfo()
    {
      // Returns early if axes are already present, so repeated calls add at most one axis. It also
      // returns early when there are no values.
      if (this.XAxisInfo.Count > 0 || this.Values == null || this.Values.Count == 0)
      {
        return;
      }

      XAxisInformation axis = new XAxisInformation();
      // The generated axis is named after ScanType.
      axis.Name = this.ScanType;
      // This builds one x value per count, using Values.Count rather than Points; Stop is not
      // used. For example, Start 10, Increment 0.02 and 3 values give 10, 10.02 and 10.04.
      axis.XValues = this.Values.Select((value, i) => this.Start + (i * this.Increment)).ToList();
      this.XAxisInfo.Add(axis);
    }
  }
}
