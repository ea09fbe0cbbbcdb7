namespace NorneVex.Common.DataExtraction
{
  using System.Collections.Generic;
  using System.Xml.Linq;

  /// <summary>Detector Info infos.</summary>
  public class DetectorInfo
  {
    /// <summary>Factory method, to create object.</summary>
    /// <param name="el"> The element.</param>
    /// <returns>DetectorInfo.</returns>
    public static DetectorInfo CreateFromNode(XElement el)
    {
      DetectorInfo detectorInfo = new DetectorInfo();
      detectorInfo.Initialize(el);
      return detectorInfo;
    }

    /// <summary>Gets Detectors.</summary>
    /// <value>Detectors.</value>
    public IEnumerable<InfoDataReader> Detectors { get; private set; }

    /// <summary>Parent element.</summary>
    private XElement parent;

    /// <summary>Initialize DetectorInfo.</summary>
    /// <param name="el"> The <see cref="XElement" />.</param>
    private void Initialize(XElement el)
    {
      this.parent = el;
      List<InfoDataReader> detectors = new List<InfoDataReader>();
      // Detectors refers to the same list the loop fills, so it is never null; with no "InfoData"
      // children it is empty, and if a child fails to parse it keeps the entries read so far.
      this.Detectors = detectors;
      // Only direct children named "InfoData" are read; deeper descendants are ignored.
      IEnumerable<XElement> detectorElements = el.Elements("InfoData");
      foreach (XElement element in detectorElements)
      {
        detectors.Add(InfoDataReader.InitFromNode(element));
      }
    }
  }
}
