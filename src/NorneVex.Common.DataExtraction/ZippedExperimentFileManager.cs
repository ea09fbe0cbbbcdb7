/*
 * Loads a zipped experiment archive into one node per XML entry and answers queries over those
 * nodes. Each load reads every entry whose name ends in .xml, parses it whole into an XElement and
 * wraps it as a data node named by its archive path, such as "Experiment0/RawData0.xml". The first
 * entry whose root holds a CreatingVersion child sets Version, and the load counts as successful
 * when at least one XML entry was read. All queries, whether by name, by type or by predicate, end
 * in one FindAll over the same node list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;

namespace NorneVex.Common.DataExtraction
{
    /// <summary>
    /// Reads a zipped experiment file (.brml): one node per xml entry, named by its path in the archive.
    /// </summary>
    internal class ZippedExperimentFileManager
    {
        private readonly List<IExperimentFileNode> nodes = new List<IExperimentFileNode>();

        public void LoadStructureFromFile(string filename)
        {
            using (var zip = ZipFile.Read(filename))
                ReadEntries(zip);
        }

        /// <summary>
        /// The stream must support seeking, because the archive is read again from its start.
        /// </summary>
        public void LoadStructureFromStream(Stream stream)
        {
            // ZipFile.IsZipFile has read the stream to its end
            stream.Seek(0, SeekOrigin.Begin);
            using (var zip = ZipFile.Read(stream))
                ReadEntries(zip);
        }

        private void ReadEntries(ZipFile zip)
        {
            // The suffix test ignores case, so an entry ending in ".XML" is read as well; entries
            // of any other kind are skipped.
            foreach (var entry in zip.Entries.Where(e => e.FileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)))
            {
                XElement root;
                // The entry stream is fully read into the XElement and disposed before the next
                // entry is opened.
                using (var entryStream = entry.OpenReader())
                using (var xmlReader = XmlReader.Create(entryStream))
                    root = XElement.Load(xmlReader);

                nodes.Add(ExperimentFileNode.CreateXmlTextNode(entry.FileName, root, NodeTypes.Data));

                var xmlVersion = root.Element("CreatingVersion");
                // Only the first version found is kept; a CreatingVersion in a later entry is
                // ignored once Version is set.
                if (Version == null && xmlVersion != null)
                    Version = xmlVersion.Value;
            }

            IsLoadedSuccessfully = nodes.Count > 0;
        }

        public IEnumerable<IExperimentFileNode> GetDataContainer()
        {
            return GetContainersFromType("NorneVex.Common.ExperimentV5.Experiment.Data.DataContainer");
        }

        public IEnumerable<IExperimentFileNode> GetInstructionContainer()
        {
            return GetContainersFromType("NorneVex.Common.ExperimentV5.Experiment.InstructionContainer");
        }

        public IEnumerable<IExperimentFileNode> GetContainersFromName(string searchName)
        {
            return GetSpecificContainers(node => searchName == node.Name);
        }

        public IEnumerable<IExperimentFileNode> GetContainersFromNames(IEnumerable<string> searchNames)
        {
            // Names are compared exactly and case-sensitively, and searchNames is enumerated again
            // for each node.
            return GetSpecificContainers(node => searchNames.Contains(node.Name));
        }

        /// <summary>
        /// Nodes whose root element is named as the last part of the type, e.g. MeasurementContainer.
        /// </summary>
        public IEnumerable<IExperimentFileNode> GetContainersFromType(string searchType)
        {
            // Only the part after the last dot is used, so
            // "NorneVex.Common.ExperimentV5.Experiment.Data.DataContainer" becomes
            // "DataContainer", and a name with no dot, such as "MeasurementContainer", is used as
            // it is.
            var rootName = searchType.Split('.').Last();
            // The root's local name is compared, so any XML namespace on the root does not affect
            // the match.
            return GetSpecificContainers(node => node.XmlNode.Name.LocalName == rootName);
        }

        public IEnumerable<IExperimentFileNode> GetSpecificContainers(Predicate<IExperimentFileNode> criteria)
        {
            // FindAll returns a new list, so a caller iterating the result does not see later
            // changes to the node list.
            return nodes.FindAll(criteria);
        }

        public bool IsLoadedSuccessfully { get; private set; }

        public string Version { get; private set; }
    }
}
