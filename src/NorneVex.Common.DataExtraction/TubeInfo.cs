namespace NorneVex.Common.DataExtraction
{
  using System.Xml.Linq;

  /// <summary>
  /// Tube Info Data.
  /// </summary>
  public class TubeInfo : InfoDataReader
  {
    /// <summary>Factory method, to create object.</summary>
    /// <param name="el"> The element.</param>
    /// <returns>TubeInfo.</returns>
    public static TubeInfo CreateFromNode(XElement el)
    {
      // Init runs on the given element before the object is returned, so callers of this factory
      // get a filled-in TubeInfo.
      TubeInfo tubeInfo = new TubeInfo();
      tubeInfo.Initialize(el);
      return tubeInfo;
    }

    /// <summary>Parent element.</summary>
    private XElement parent;

    /// <summary>Initialize TubeInfo.</summary>
    /// <param name="el"> The <see cref="XElement" />.</param>
    private void Initialize(XElement el)
    {
      this.parent = el;
      this.Init(el);
    }
  }
}
