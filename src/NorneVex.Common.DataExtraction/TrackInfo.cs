namespace NorneVex.Common.DataExtraction
{
  /// <summary>
  /// TrackInfo informations.
  /// </summary>
  public class TrackInfo
  {
    /// <summary>Gets the Radius.</summary>
    /// <value>The Radius.</value>
    public double Radius { get; set; }

    /// <summary>Gets or sets the name of the logical track.</summary>
    /// <value>The name of the logical track.</value>
    public string LogicName { get; set; }

    /// <summary>Gets ithe InfoDataReader of the Soller.</summary>
    /// <value>The Soller.</value>
    public InfoDataReaderMountedOptics Soller { get; set; }

    /// <summary>Gets the InfoDataReader of the GoebelMirror.</summary>
    /// <value>The Goebel mirrir.</value>
    public InfoDataReaderMountedOptics GoebelMirror { get; set; }

    /// <summary>Gets the Info Data Reader, containing the information, that belongs to this track.</summary>
    /// <value>The optic info.</value>
    public InfoDataReader OpticInfo { get; internal set; }

    /// <summary>Gets the InfoDataReader of the fixed slit.</summary>
    /// <value>The flixed slit info.</value>
    public InfoDataReaderMountedOptics FlixedSlitInfo { get; internal set; }

    /// <summary>Gets the InfoDataReader of the variable slit.</summary>
    /// <value>The var slit info.</value>
    public InfoDataReaderMountedOptics VarSlitInfo { get; internal set; }

    /// <summary>Gets the InfoDataReader of the absorber.</summary>
    /// <value>The rotary absorber info.</value>
    public InfoDataReaderMountedOptics RotaryAbsorberInfo { get; internal set; }

    /// <summary>Gets the InfoDataReader of the detector silt.</summary>
    /// <value>The detector slit info.</value>
    public InfoDataReader DetectorSlitInfo { get; internal set; }
  }
}
