namespace NorneVex.Common.DataExtraction
{
  using System.Xml.Linq;

  /// <summary>InfoDataReader for Info Data, which contain MountedOptics.</summary>
  public class InfoDataReaderMountedOptics : InfoDataReader
  {
    /// <summary>Factory method, to create object.</summary>
    /// <param name="parent">The parent.</param>
    /// <returns>InfoDataReader</returns>
    public static new InfoDataReaderMountedOptics InitFromNode(XElement parent)
    {
      // This is declared with "new", so it hides the base InitFromNode. A call made through an
      // InfoDataReader reference gets the base version and the base type.
      InfoDataReaderMountedOptics idr = new InfoDataReaderMountedOptics();
      idr.Init(parent);
      return idr;
    }

    /// <summary>Gets the absolute position, of the <see cref="InfoDataReaderMountedOptics" />.</summary>
    /// <value>The Parameter for AbsolutePosition.</value>
    public double AbsolutePosition
    {
      get
      {
        // A missing "AbsolutePosition" parameter gives 0, which cannot be told apart from a stored
        // 0.
        InfoDataReader.InfoDataParameter parameter = this.Parameter("AbsolutePosition");
        if (parameter != null)
        {
          return parameter.ValueAsDouble;
        }
        return 0;
      }
    }

    /// <summary>Gets the relative position of the <see cref="InfoDataReaderMountedOptics" />.</summary>
    /// <value>The Parameter for RelativePosition</value>
    public double RelativePosition
    {
      get
      {
        // Same rule as AbsolutePosition: a missing parameter gives 0.
        double value = 0;
        InfoDataReader.InfoDataParameter parameter = this.Parameter("RelativePosition");
        if (parameter != null)
        {
          value = parameter.ValueAsDouble;
        }

        return value;
      }
    }
  }
}
