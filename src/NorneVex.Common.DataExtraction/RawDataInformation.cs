namespace NorneVex.Common.DataExtraction
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Gathered Info about RawData.
  /// </summary>
  public class RawDataInformation
  {
    /// <summary>The measurement status.</summary>
    public enum MeasStatus
    {
      /// <summary>Unmeasured.</summary>
      Unmeasured = 0, 

      /// <summary>Active.</summary>
      Active = 1, 

      /// <summary>Aborted.</summary>
      Aborted = 2, 

      /// <summary>Suspended.</summary>
      Suspended = 3, 

      /// <summary>Measured.</summary>
      Measured = 4, 

      /// <summary>Unknown.</summary>
      Unknown = 5,
    }

    /// <summary>Initializes a new instance of the <see cref="RawDataInformation" /> class.</summary>
    public RawDataInformation()
    {
      // Both lists start out empty, so they are never null after construction. DescriptionInfo
      // gets no default and stays null until it is set.
      this.ScanInfos = new List<ScanInfo>();
      this.ExtLocations = new List<string>();
    }

    /// <summary>Gets the Scan infos.</summary>
    /// <value>The Scan infos.</value>
    public IEnumerable<ScanInfo> ScanInfos { get; private set; }

    /// <summary>Gets or sets the external locations.</summary>
    /// <value>The paths of the external files.</value>
    public List<string> ExtLocations { get; set; }

    /// <summary>Gets or sets the rawdatanode.</summary>
    /// <value>The rawdatanode.</value>
    internal IExperimentFileNode Rawdatanode { get; set; }

    /// <summary>Sets the Infos.</summary>
    /// <param name="scanInfos">The ScanInfos.</param>
    public void SetInfos(IEnumerable<ScanInfo> scanInfos)
    {
      // The sequence itself is stored, not a copy. If a deferred query that creates new ScanInfo
      // objects is passed in, later enumerations of ScanInfos yield fresh objects without the
      // back-reference set below. Pass a materialized collection.
      this.ScanInfos = scanInfos;
      foreach (var scanInfo in scanInfos)
      {
        // Gives each scan a route back to the information object that holds it.
        scanInfo.RawDataInformation = this;
      }
    }

    /// <summary>Gets the drives.</summary>
    /// <value>The DriveInfos.</value>
    public DriveInfos DriveInfo { get; internal set; }

    /// <summary>Does the DriveInfod Exist..</summary>
    /// <returns>bool.</returns>
    public bool IsDriveInfoIncluded { get { return (this.DriveInfo != null) && (this.DriveInfo.Drives != null) && (this.DriveInfo.Drives.Count > 0); } }

    /// <summary>Gets the Tube info data.</summary>
    /// <value>The TubeInfod ata.</value>
    public TubeInfo TubeInfo { get; internal set; }

    /// <summary>Gets the detector data.</summary>
    /// <value>The detector data.</value>
    public DetectorInfo DetectorInfo { get; internal set; }

    /// <summary>Gets the generator data.</summary>
    /// <value>The generator data.</value>
    public GeneratorInfo GeneratorInfo { get; internal set; }

    /// <summary>Gets the primary track.</summary>
    /// <value>The primary track.</value>
    public TrackInfo PrimaryTrack { get; set; }

    /// <summary>Gets the secondary track.</summary>
    /// <value> The secondary track.</value>
    public TrackInfo SecondaryTrack { get; set; }

    /// <summary>Gets the InfoDataReader, containing the detector slit.</summary>
    /// <value>The detector slit optic info.</value>
    public InfoDataReader DetectorSlitOpticInfoData { get; internal set; }

    /// <summary>Gets the average temperature.</summary>
    /// <value>The average temperature.</value>
    public double? AverageTemperature { get; internal set; }

    /// <summary>Gets or sets the description info.</summary>
    /// <value>The description info.</value>
    public Dictionary<string, string> DescriptionInfo { get; set; }

    /// <summary>Gets or sets the measurement status.</summary>
    /// <value>The measurement status.</value>
    public MeasStatus MeasurementStatus { get; set; }

    /// <summary>Gets or sets the time stamp, measurement started (some NTP time).</summary>
    /// <value>The time stamp started.</value>
    public DateTime TimeStampStarted { get; set; }

    /// <summary>Gets or sets the time stamp, measurement finished (some NTP time).</summary>
    /// <value>The time stamp finished.</value>
    public DateTime TimeStampFinished { get; set; }

    /// <summary>Gets or sets all the ids for the whole method appliation history in the right order seperated with one whitespace (?offset? 10 4 3).</summary>
    /// <value>The meth application type.</value>
    public string MethodApplicationType { get; set; }

    /// <summary>Gets the average humidity.</summary>
    /// <value>The average humidity.</value>
    public double? AverageHumidity { get; internal set; }
  }
}
