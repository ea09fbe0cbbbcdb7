/*
 * Loads an experiment file from a path or a stream and exposes its container elements as a tree of
 * IExperimentFileNode objects. Zip input goes to a ZippedExperimentFileManager, and from then on
 * the lookup methods forward to it. Plain XML is parsed into an XElement tree, which
 * InitializeStructure and ScanElement turn into nodes under masterNode. In the XML case, lookups
 * by name, type or predicate all end in GetSpecificContainers on that tree, and they return an
 * empty list until a root element has been accepted. DeserializeAll and Save act on the containers
 * named in AcceptedContainerNames: the first unpacks and deserializes them, the second packs them
 * and writes the XML back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using Ionic.Zip;

namespace NorneVex.Common.DataExtraction
{
    internal class ExperimentFileManager : IExperimentFileManager
    {
        /// <summary>
        /// Root of the node tree built from plain XML; null when nothing is loaded or the root
        /// element was rejected, and left untouched by a zip load.
        /// </summary>
        private IExperimentFileNode masterNode;

        /// <summary>
        /// Set only when the last load found a zip; while it is set, every lookup goes to the
        /// zipped manager and Save throws.
        /// </summary>
        private ZippedExperimentFileManager zippedManager;

        /// <summary>
        /// Root element name that InitializeStructure accepts; null or empty accepts any root.
        /// </summary>
        public string AcceptedRootNode { get; set; }
        /// <summary>
        /// Element names that ScanElement treats as containers and descends into.
        /// </summary>
        public List<string> AcceptedContainerListNames { get; set; }
        /// <summary>
        /// Element names built with CreateXmlTextNode rather than as empty nodes, and the names
        /// that DeserializeAll and Save select.
        /// </summary>
        public List<string> AcceptedContainerNames { get; set; }

        private ExperimentFileManager()
        {
            
        }
        
        /// <summary>
        /// The constructor is private, so instances come only from here, with
        /// "ExperimentCollection" as the accepted root and "Containers" in both name lists.
        /// </summary>
        public static ExperimentFileManager CreateExperimentFileManager()
        {
            var efm = new ExperimentFileManager
            {
                AcceptedRootNode = "ExperimentCollection",
                AcceptedContainerListNames = new List<string>()
                    {
                        "SerializedObject",
                        "Containers"
                    },
                AcceptedContainerNames = new List<string>()
                    {
                        "Containers"
                    }
            };
            return efm;
        }
        
        public IExperimentFileNode MasterNode { get { return masterNode; } }

        private void InitializeStructure(XElement xmlElement)
        {
            // The root's node type is chosen from the two lists; the default root
            // "ExperimentCollection" is in neither list, so it falls through to Container.
            if (string.IsNullOrEmpty(AcceptedRootNode) || xmlElement.Name.LocalName == AcceptedRootNode)
            {
                var root = ExperimentFileNode.CreateEmptyNode(xmlElement.Name.LocalName,
                                                              AcceptedContainerListNames.Contains(
                                                                  xmlElement.Name.LocalName)
                                                                  ? NodeTypes.Container
                                                                  : AcceptedContainerNames.Contains(
                                                                      xmlElement.Name.LocalName)
                                                                        ? NodeTypes.Data
                                                                        : NodeTypes.Container);
                root.XmlNode = xmlElement;
                ScanElement(xmlElement, root);
                masterNode = root;

                // Get more data
                if (string.IsNullOrEmpty(Version))
                {
                    var xmlVersion = xmlElement.Element("CreatingVersion");
                    if (xmlVersion != null)
                        Version = xmlVersion.Value;
                }

                if (MasterGuid == Guid.Empty)
                {
                    var identifier = xmlElement.Element("Identifier");
                    if (identifier != null)
                    {
                        // A Guid element that Guid.Parse rejects is ignored, which leaves
                        // MasterGuid as Guid.Empty.
                        try
                        {
                            var elGuid = identifier.Element("Guid");
                            if (elGuid != null)
                                MasterGuid = Guid.Parse(elGuid.Value);
                        } catch
                        {
                            
                        }
                    }
                }

                IsLoadedSuccessfully = true;
            }
            else
            {
                // A rejected root clears the tree and the success flag but keeps any Version and
                // MasterGuid set earlier.
                masterNode = null;
                IsLoadedSuccessfully = false;
            }
        }

        public void LoadStructureFromFile(string filename)
        {
            bool isZip = false;
            
            // experiment reader is able to load zips and xmls
            try
            {
                // If the zip check itself throws, only the message is traced and the file is then
                // read as plain XML.
                isZip = ZipFile.IsZipFile(filename);
            } catch(Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            if (isZip)
            {
                // For a zip, only Version and the success flag are copied across; MasterGuid and
                // masterNode keep their earlier values.
                zippedManager = new ZippedExperimentFileManager();
                zippedManager.LoadStructureFromFile(filename);
                Version = zippedManager.Version;
                IsLoadedSuccessfully = zippedManager.IsLoadedSuccessfully;
                
                return;
            }

            // plain xml file, load it...
            zippedManager = null;

            // DTDs are prohibited, so XmlReader throws on a file that declares one; no external
            // resources are resolved, and whitespace-only text is skipped.
            var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,
                    IgnoreWhitespace = true
                };
            XElement xmlInst;
            using (var xmlReader = XmlReader.Create(filename, settings))
                xmlInst = XElement.Load(xmlReader);
            InitializeStructure(xmlInst);

        }

        public void LoadFileCompletely(string filename)
        {
            LoadStructureFromFile(filename);
            // After a zip load, DeserializeAll works on the containers the zipped manager returns,
            // since GetContainersFromNames forwards to it.
            DeserializeAll();
        }
        public void Save(string filename)
        {
            // Saving is unsupported after a zip load, and it does nothing when no XML tree was
            // accepted.
            if (UseZip)
                throw new NotSupportedException();
            if (masterNode == null)
                return;

            var containers = GetContainersFromNames(AcceptedContainerNames);

            // Packing runs before the root element is written, so any change it makes is part of
            // the saved file.
            foreach(var node in containers)
            {
                if (node.IsCompressed)
                    node.Pack();
            }



            masterNode.XmlNode.Save(filename);




        }

        private bool UseZip
        {
            get { return zippedManager != null; }
        }
        public IEnumerable<IExperimentFileNode> GetDataContainer()
        {
            if (UseZip)
                return zippedManager.GetDataContainer();
            // Matches on TypeIdentifier against the full type name, not on the element name.
            const string searchName = "NorneVex.Common.ExperimentV5.Experiment.Data.DataContainer";
            
            return GetContainersFromType(searchName);
           
        }

        public IEnumerable<IExperimentFileNode> GetInstructionContainer()
        {
            if (UseZip)
                return zippedManager.GetInstructionContainer();
            const string searchName = "NorneVex.Common.ExperimentV5.Experiment.InstructionContainer";
            
            return GetContainersFromType(searchName);
        }

        public IEnumerable<IExperimentFileNode> GetContainersFromName(string searchName)
        {
            if (zippedManager != null)
                return zippedManager.GetContainersFromName(searchName);

            // The match is exact and case-sensitive against node.Name, which ScanElement sets from
            // the local element name.
            return GetSpecificContainers(node => (searchName == node.Name));
        }

        public IEnumerable<IExperimentFileNode> GetContainersFromNames(IEnumerable<string> searchNames)
        {
            if (zippedManager != null)
                return zippedManager.GetContainersFromNames(searchNames);

            // searchNames is enumerated again for every node tested, so a lazy query, such as the
            // one in RawDataNotesFromDataNode, is re-run per node.
            return GetSpecificContainers(node => (searchNames.Contains(node.Name)));
        }

        public IEnumerable<IExperimentFileNode> GetContainersFromType(string searchType)
        {
            if (zippedManager != null)
                return zippedManager.GetContainersFromType(searchType);

            return GetSpecificContainers(node => (searchType == node.TypeIdentifier));
        }

        public IEnumerable<IExperimentFileNode> GetSpecificContainers(Predicate<IExperimentFileNode> criteria)
        {
            if (zippedManager != null)
                return zippedManager.GetSpecificContainers(criteria);

            // With no tree there is nothing to search, so an empty list is returned rather than
            // null.
            if (masterNode == null)
                return new List<IExperimentFileNode>();
            return masterNode.GetSpecificContainers(criteria);
        }

        public void Add(IExperimentFileNode fileNode)
        {
            if (masterNode == null)
                return;

            // The new element is placed right after the last child's element, or as the root's
            // last content when there are no children yet. It is then appended to Children, so
            // nodes and their elements stay in the same order.
            if (masterNode.Children.Count == 0)
                masterNode.XmlNode.Add(fileNode.XmlNode);
            else
                masterNode.Children.Last().XmlNode.AddAfterSelf(fileNode.XmlNode);
            masterNode.Children.Add(fileNode);
        }
        
        internal void DeserializeAll()
        {
            var containerNodes = GetContainersFromNames(AcceptedContainerNames);

            foreach (var node in containerNodes)
            {
                // Unpack comes before the IsSerialized test, so a compressed container is expanded
                // before it is checked and deserialized.
                if (node.IsCompressed)
                    node.Unpack();
                if (node.IsSerialized)
                    node.Deserialize();
            }
        }


        private void ScanElement(XElement xmlElement, IExperimentFileNode node)
        {
            // Only direct children are walked; an element named in neither list is skipped
            // together with its whole subtree.
            foreach(var el in xmlElement.Elements()) {
                // Names are compared with XName.ToString(), which puts the namespace in braces, so
                // only elements without a namespace match the lists.
                if (AcceptedContainerListNames.Contains(el.Name.ToString())) 
                {
                    // With the defaults, "Containers" is in both lists and always takes this
                    // branch as a Container built by CreateXmlTextNode. "SerializedObject" becomes
                    // an empty Container. Both are recursed into.
                    var containerNode = AcceptedContainerNames.Contains(el.Name.ToString())
                                            ? ExperimentFileNode.CreateXmlTextNode(el.Name.LocalName, el,
                                                                                   NodeTypes.Container)
                                            : ExperimentFileNode.CreateEmptyNode(el.Name.LocalName,
                                                                                 NodeTypes.Container);
                    containerNode.Parent = node;
                    containerNode.XmlNode = el;
                    node.Children.Add(containerNode);
                    ScanElement(el, containerNode);
                }
                else if (AcceptedContainerNames.Contains(el.Name.ToString()))
                {
                    var dataNode = ExperimentFileNode.CreateXmlTextNode(el.Name.LocalName, el, NodeTypes.Data);
                    dataNode.Parent = node;
                    node.Children.Add(dataNode);
                }
            }

            
        }

        public IEnumerable<IExperimentFileNode> RawDataNotesFromDataNode(IExperimentFileNode dataNode)
        {
            // RawData elements anywhere under the data node take precedence; the reference list is
            // read only when there are none.
            var rawDataNotes = dataNode.XmlNode.Descendants("RawData");
            if (rawDataNotes.Count() == 0)
            {
                var refList = dataNode.XmlNode.Descendants("RawDataReferenceList").FirstOrDefault();
                if (refList != null)
                {
                    // Each string child names a container to look up across the whole file; for
                    // example, <string>A</string><string>B</string> returns the nodes named A or
                    // B.
                    var refNames = from el in refList.Elements("string") select el.Value;
                    var rawData = GetContainersFromNames(refNames);

                    var rawDataList = new List<IExperimentFileNode>();
                    foreach (var node in rawData)
                        rawDataList.Add(node);


                    return rawDataList;
                }
            }

            // Also reached when there are neither RawData elements nor a reference list, and an
            // empty list is then returned; each RawData element is wrapped in a fresh node with
            // only XmlNode set.
            var containerList = new List<IExperimentFileNode>();
            foreach (var dataElement in rawDataNotes)
            {
                var container = new ExperimentFileNode();
                container.XmlNode = dataElement;
                containerList.Add(container);
            }
            return containerList;
        }
        
        /// <summary>
        /// This member and the five below all throw NotSupportedException; only the one-argument
        /// Add changes the tree.
        /// </summary>
        public void Add(IExperimentFileNode newNode, IExperimentFileNode parentNode)
        {
            throw new NotSupportedException();
        }

        public void Replace(IExperimentFileNode newNode, IExperimentFileNode parentNode)
        {
            throw new NotSupportedException();
        }

        public void Remove(IExperimentFileNode deleteNode)
        {
            throw new NotSupportedException();
        }

		public IExperimentFileNode CreateNodeFromObject(object obj)
		{
			throw new NotSupportedException();
		}

		public IExperimentFileNode CreateNodeFromString(string typedef, string contents)
		{
			throw new NotSupportedException();
		}

		public IExperimentFileNode CreateNodeFromString(string typedef, XElement xml)
		{
			throw new NotSupportedException();
		}


        public void LoadStructureFromStream(Stream stream)
        {
            // check whether stream is zip...
            if (ZipFile.IsZipFile(stream, false))
            {
                // Zip streams go to the zipped manager, which supplies Version and the success
                // flag, as in LoadStructureFromFile.
                zippedManager = new ZippedExperimentFileManager();
                zippedManager.LoadStructureFromStream(stream);
                Version = zippedManager.Version;
                IsLoadedSuccessfully = zippedManager.IsLoadedSuccessfully;
                return;
                
            }
            
            zippedManager = null;
            // Unlike the file path, this reader is created with default XmlReaderSettings.
            var xmlReader = XmlReader.Create(stream);
            var xmlInst = XElement.Load(xmlReader);
            InitializeStructure(xmlInst);
        }


		
	/// <summary>
	/// Indicates whether loading from file succeeded
	/// </summary>
		public bool IsLoadedSuccessfully { get; private set; }

		/// <summary>
		/// The version of the software that created this file
		/// </summary>
		public string Version { get; private set; }

		/// <summary>
		/// The master guid of this file
		/// </summary>
		public Guid MasterGuid { get; private set; }

    }
    
}
