using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using NorneVex.Common.ExperimentV5.Experiment.ScanTypes;

namespace NorneVex.Common.DataExtraction
{
    /// <summary>
    /// Reads the scans to measure from an instruction container.
    /// </summary>
    internal class InstructionsReader
    {
        private readonly IExperimentFileNode instruction;

        public InstructionsReader(IExperimentFileNode instruction)
        {
            this.instruction = instruction;
        }

        /// <summary>
        /// Creates one <see cref="ScanInfo"/> per ScanInformation of the instruction container.
        /// </summary>
        public List<ScanInfo> CreateScanInfos()
        {
            if (instruction.IsCompressed)
                instruction.Unpack();

            var serializer = new XmlSerializer(typeof(CScanInformation));
            return instruction.XmlNode.Descendants("ScanInformation")
                .Select(el => DataExtraction.ScanInfoFromRawScanInformation((CScanInformation)serializer.Deserialize(el.CreateReader())))
                .Where(info => info != null)
                .ToList();
        }
    }
}
