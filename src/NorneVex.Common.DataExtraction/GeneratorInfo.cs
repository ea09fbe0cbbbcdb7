namespace NorneVex.Common.DataExtraction
{
  using System.Xml.Linq;

  /// <summary>
  /// Generator Info Data.
  /// </summary>
  public class GeneratorInfo : InfoDataReader
  {
    /// <summary>Factory method, to create object.</summary>
    /// <param name="el"> The element.</param>
    /// <returns>GeneratorInfo.</returns>
    public static GeneratorInfo CreateFromNode(XElement el)
    {
      // Instances are only built through this factory, so Initialize always runs before a
      // GeneratorInfo is handed out.
      GeneratorInfo generatorInfo = new GeneratorInfo();
      generatorInfo.Initialize(el);
      return generatorInfo;
    }

    /// <summary>Parent element.</summary>
    private XElement parent;

    /// <summary>Initialize GeneratorInfo.</summary>
    /// <param name="el"> The <see cref="XElement" />.</param>
    private void Initialize(XElement el)
    {
      this.parent = el;
      // Init is inherited from InfoDataReader and does the actual reading of the element.
      this.Init(el);
    }
  }
}
