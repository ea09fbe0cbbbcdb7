namespace NorneVex.Common.DataExtraction
{
  using System.Collections.Generic;

  /// <summary>implementig XAxisInformation.</summary>
  public class XAxisInformation
  {
    /// <summary>Gets the XValues.</summary>
    /// <value>The XValues of the <see cref="XAxisInformation" />.</value>
    public List<double> XValues { get; set; }

    /// <summary>Gets the name.</summary>
    /// <value>The name of the <see cref="XAxisInformation" />.</value>
    public string Name { get; set; }
  }
}
