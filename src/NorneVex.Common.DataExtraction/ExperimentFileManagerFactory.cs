namespace NorneVex.Common.DataExtraction
{
  /// <summary>
  /// Creares a exchange experiment file manager.
  /// </summary>
  internal class ExperimentFileManagerFactory
  {
    /// <summary>
    /// Prevents a default instance of the <see cref="ExperimentFileManagerFactory"/> class from being created.
    /// </summary>
    private ExperimentFileManagerFactory()
    {
    }

    /// <summary>
    /// Creates an ExperimentFileManager without initializing it.
    /// </summary>
    /// <returns>The new ExperimentFileManager.</returns>
    public static IExperimentFileManager CreateExperimentFileManager()
    {
        // The returned manager only carries the accepted names. Nothing is loaded until
        // LoadStructureFromFile or LoadStructureFromStream is called.
        return ExperimentFileManager.CreateExperimentFileManager();
    }
  }
}
