namespace NorneVex.Common.DataExtraction
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// A node of an experiment file.
    /// </summary>
    internal class ExperimentFileNode : IExperimentFileNode
    {
        #region ctor + factory methods

        /// <summary>
        /// Factory method that creates a node from an XElement.
        /// </summary>
        /// <param name="identifier">The node identifier.</param>
        /// <param name="nodeType">The probable node type?</param>
        internal static ExperimentFileNode CreateXmlTextNode(string identifier, XElement xmlElement, NodeTypes nodeType)
        {
            // Analyze runs here and reads the Guid, CreatingVersion and Representation children.
            // Malformed Guid or version text throws out of this factory and out of the load that
            // called it.
            ExperimentFileNode node = new ExperimentFileNode();
            node.Name = identifier;
            node.XmlNode = xmlElement;
            node.isSerialized = true;
            node.NodeType = nodeType;
            node.Children = new List<IExperimentFileNode>();
            node.Analyze();
            return node;
        }

        /// <summary>
        /// Factory method that creates a node wrapping an xml object.
        /// </summary>
        /// <param name="identifier">the identifier.</param>
        /// <param name="xmlObject">The xml object which has already the encoding as well as the object object type info in it.</param>
        internal static ExperimentFileNode CreateObjectNode(string identifier, object xmlObject)
        {
            // The node has no XmlNode and Analyze is not run, so Guid stays empty and Version
            // null. It counts as already deserialized.
            return new ExperimentFileNode()
            {
                Name = identifier,
                isSerialized = false,
                DecodedObject = xmlObject,
                NodeType = NodeTypes.Data,
                Children = new List<IExperimentFileNode>()
            };
        }

        public static ExperimentFileNode GenerateContainerObjectNode(string identifier, XElement xmlObject, Object objectInside)
        {
            

            XElement serialized = new XElement("SerializedObject");
            XElement containerRoot = new XElement(XName.Get("Containers"));
            // objectInside must not be null. Its runtime type's assembly-qualified name becomes
            // the TypeDesc, which Deserialize uses as-is because it contains a comma.
            XElement typeNode = new XElement(XName.Get("TypeDesc"), objectInside.GetType().AssemblyQualifiedName);

            // Each AddFirst prepends, so TypeDesc ends up before SerializedObject:
            // <Containers><TypeDesc/><SerializedObject>xmlObject</SerializedObject></Containers>.
            containerRoot.AddFirst(serialized);
            containerRoot.AddFirst(typeNode);
            serialized.AddFirst(xmlObject);

            // No Representation element is written. Analyze therefore inspects xsi:type on
            // SerializedObject, finds none, and treats the node as uncompressed.
            return CreateXmlTextNode(identifier, containerRoot, NodeTypes.Data);
        }

        /// <summary>
        /// Generates an empty node. 
        /// </summary>
        internal static ExperimentFileNode CreateEmptyNode(string identifier, NodeTypes nodeType)
        {
            // No XmlNode is set here. Callers that assign one later do not rerun Analyze, so Guid,
            // Version and compression keep their defaults, with Version null.
            return new ExperimentFileNode()
            {
                Name = identifier,
                isSerialized = true,
                NodeType = nodeType,
                Children = new List<IExperimentFileNode>()
            };
        }

        #endregion

        #region properties and fields
        
        /// <summary>
        /// Indicator whether the information in this node is still serialized or whether the serailization process already took place.
        /// </summary>
        private bool isSerialized;

        /// <summary>
        /// The node type.
        /// </summary>
        /// <value>The node type.</value>
        public NodeTypes NodeType { get; set; }

        /// <summary>
        /// The parent object.
        /// </summary>
        /// <value>The parent/</value>
        public IExperimentFileNode Parent { get; set; }

        /// <summary>
        /// Gets or sets the node name.
        /// </summary>
        /// <value>The name of the node.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Guid of the node.
        /// </summary>
        /// <value>The Guid of the node.</value>
        public Guid Guid { get; set; }

        /// <summary>
        /// The compression state of the node content.
        /// </summary>
        private bool isCompressed;

        /// <summary>
        /// The compression state of the node content.
        /// </summary>
        private bool isInCompressedState;

        /// <summary>
        /// The Version of the nodes content.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Bock containging the xml representation of the object.
        /// </summary>
        /// <value>The xml node.</value>
        public XElement XmlNode { get; set; }

        /// <summary>
        /// The deserialized object.
        /// </summary>
        public object DecodedObject { get; set; }

        /// <summary>
        /// Gets or sets the children belonging to this node.
        /// </summary>
        /// <value>The children.</value>
        public List<IExperimentFileNode> Children { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is root.
        /// </summary>
        /// <value><c>true</c> if this instance is root; otherwise, <c>false</c>.</value>
        public bool IsRoot
        {
            get
            {
                // Nodes count as root until a parent is assigned, as ScanElement does for every
                // scanned child.
                return Parent == null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is leaf.
        /// </summary>
        /// <value><c>true</c> if this instance is leaf; otherwise, <c>false</c>.</value>
        public bool IsLeaf
        {
            get
            {
                // Children must be set: nodes built with the bare constructor, such as RawData
                // wrappers, throw here.
                return Children.Count == 0;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Gets the type identifier.
        /// </summary>
        /// <value>The type identifier.</value>
        public string TypeIdentifier
        {
            get
            {
                // Null when the XML has neither AssemblyDescription/RequiredType nor a legacy
                // TypeDesc.
                var requiredType = RequiredTypeNode;
                if (requiredType == null)
                {
                    return null;
                }

                return requiredType.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is serialized.
        /// </summary>
        /// <value><c>true</c> if this instance is serialized; otherwise, <c>false</c>.</value>
        public bool IsSerialized
        {
            get
            {
                return isSerialized;
            }
        }



        /// <summary>
        /// Gets the serialized object node (can be the xmlnode of this node or a sub node)
        /// </summary>
        /// <value>The serialized object node.</value>
        private XElement SerializedObjectNode
        {
            get
            {
                if (XmlNode == null)
                {
                    return null;
                }
                // Without a SerializedObject child the whole XmlNode is the payload, so packing,
                // unpacking and DeserializeAs then act on the node itself.
                XElement element = this.XmlNode.Element("SerializedObject");
                if (element == null)
                {
                    // new formats have not serialized object node
                    return XmlNode;
                }
                return element;
            }
        }

        /// <summary>
        /// Determines the compression state by investigating the datatype of the serialized object node.
        /// </summary>
        private void DetermineCompressionState()
        {
            XElement soNode = SerializedObjectNode;
            isCompressed = false;
            if (soNode != null)
            {
                // The xsi:type value is compared as text, prefix included and case ignored. Only
                // "xsd:string" marks Base64 content; "xs:string" would not.
                XName xname = XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance");
                XAttribute stateAttribute = soNode.Attribute(xname);
                if (stateAttribute != null)
                {
                    String attval = stateAttribute.Value.ToString();
                    if (attval.ToUpperInvariant() == "XSD:STRING")
                    {
                        isCompressed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the compression state of the node content.
        /// </summary>
        /// <value><c>true</c> if this instance is compressed; otherwise, <c>false</c>.</value>
        public bool IsCompressed
        {
            get { return this.isCompressed; }
            set { this.isCompressed = value; }
        }

        /// <summary>
        /// Gets a list of all nodes underneath this node that have a name that is included in the list.
        /// </summary>
        /// <param name="searchName">Name of the search.</param>
        /// <returns>IExperimentFileNode;</returns>
        public List<IExperimentFileNode> GetContainers(string searchName)
        {
            List<IExperimentFileNode> nodes = new List<IExperimentFileNode>();
            if (searchName == this.Name)
            {
                nodes.Add(this);
            }

            // Only nodes whose type includes the Container flag are descended. A Data node can
            // match itself, but its children are not searched.
            if ((this.NodeType & NodeTypes.Container) == NodeTypes.Container)
            {
                // Each child is cast to ExperimentFileNode, so Children must hold only this class
                // for these two overloads.
                foreach (ExperimentFileNode node in this.Children)
                {
                    nodes.AddRange(node.GetContainers(searchName));
                }
            }

            return nodes;
        }

        /// <summary>
        /// Gets a list of all nodes underneath this note that have a name that is included in the list.
        /// </summary>
        /// <param name="searchNames">The search names.</param>
        /// <returns>IExperimentFileNode;</returns>
        public List<IExperimentFileNode> GetContainers(List<string> searchNames)
        {
            List<IExperimentFileNode> nodes = new List<IExperimentFileNode>();
            if (searchNames.Contains(this.Name))
            {
                nodes.Add(this);
            }

            if ((this.NodeType & NodeTypes.Container) == NodeTypes.Container)
            {
                foreach (ExperimentFileNode node in this.Children)
                {
                    nodes.AddRange(node.GetContainers(searchNames));
                }
            }

            return nodes;
        }

        /// <summary>
        /// Gets a list of all nodes underneath this node that have a name that is included in the list.
        /// </summary>
        /// <param name="criteria">The search criteria.</param>
        /// <returns>IExperimentFileNode;</returns>
        public List<IExperimentFileNode> GetSpecificContainers(Predicate<IExperimentFileNode> criteria)
        {
            List<IExperimentFileNode> nodes = new List<IExperimentFileNode>();
            // The node is tested before its children, so results come in pre-order, with a parent
            // ahead of its descendants.
            if (criteria(this))
            {
                nodes.Add(this);
            }

            if ((this.NodeType & NodeTypes.Container) == NodeTypes.Container)
            {
                foreach (IExperimentFileNode node in this.Children)
                {
                    nodes.AddRange(node.GetSpecificContainers(criteria));
                }
            }
            return nodes;
        }

        /// <summary>
        /// Analyzes the information in the XmlNode and extracts guid and version.
        /// </summary>
        private void Analyze()
        {
            // detect guid
            var guidNode = GuidNode;
            if (guidNode != null)
            {
                // Guid text must parse, or construction throws FormatException.
                this.Guid = new Guid(guidNode.Value);
            }

            // detect Version
            Version = new Version();
            // Without a CreatingVersion element the version stays 0.0; text that does not parse as
            // a version throws.
            if (VersionNode != null)
            {
                Version = new Version(VersionNode.Value);
            }

            // detect compression state
            if (CompressionNode != null)
            {
                // Any Representation value other than these three leaves isCompressed at its
                // initial false.
                switch (CompressionNode.Value)
                {
                    case "Unknown":
                        DetermineCompressionState();
                        break;
                    case "Serialized":
                        isCompressed = false;
                        break;
                    case "Base64":
                        isCompressed = true;
                        break;
                }
            }
            else
            {
                // this is the case for exchange format 3.0 with unknown compression
                DetermineCompressionState();
            }


            // isCompressed records how the file stored the content. isInCompressedState tracks the
            // current XML and is flipped by Pack and Unpack, so Save repacks exactly the nodes
            // that were read packed.
            isInCompressedState = isCompressed;
        }

        /// <summary>
        /// Deserializes the node content of the node.
        /// </summary>
        public void Deserialize()
        {
            // get the string entry required type
            String typestring = null;
            // A type name without a comma gets the assembly FullName appended, e.g. "Ns.Foo" with
            // "MyAsm" becomes "Ns.Foo, MyAsm". If no assembly name exists, the method returns and
            // the node stays serialized.
            var reqtypeElement = RequiredTypeNode;
            if (reqtypeElement != null)
            {
                typestring = reqtypeElement.Value;
            }

            // get the string entry assembly description and assembly
            var assemblyNode = AssemblyElementNode;

            String assemblyDescription = String.Empty;
            if (assemblyNode != null)
            {
                var namenode = AssemblyNameNode;
                if (namenode != null)
                {
                    assemblyDescription = namenode.Value;
                }
            }

            // build typestring incl assembly
            if (typestring != null && !typestring.Contains(","))
            {
                if (String.IsNullOrEmpty(assemblyDescription))
                {
                    return;
                }

                typestring += ", " + assemblyDescription;
            }

            // test wether typestring exists and is valid
            if (String.IsNullOrEmpty(typestring))
            {
                return;
            }

            // test wether type exists
            Type type = null;
            // Load errors are swallowed, and an unresolved type leaves the node serialized without
            // any error.
            try
            {
                type = Type.GetType(typestring);
            }
            catch
            {
            }
            if (type == null)
            {
                return;
            }

            // prepare the deserialization
            XElement serializedObjectInitializerNode = null;
            // ForeignObject takes priority over SerializedObject. First() throws if the chosen
            // wrapper has no descendants, as happens while it still holds only Base64 text.
            XElement foreignNode = XmlNode.Element("ForeignObject");
            if (foreignNode == null)
            {
                foreignNode = XmlNode.Element("SerializedObject");
            }
            if (foreignNode == null)
            {
                return;
            }
            serializedObjectInitializerNode = foreignNode.Descendants().First();

            // deserialize the object and store it in the decodedObjectField
            if (!String.IsNullOrEmpty(typestring) && serializedObjectInitializerNode != null)
            {
                XmlReader reader = serializedObjectInitializerNode.CreateReader();
                XmlSerializer xms = new XmlSerializer(type);
                DecodedObject = xms.Deserialize(reader);
                // The flag is cleared only after success. An XmlSerializer exception propagates
                // and leaves the node marked serialized.
                this.isSerialized = false;
            }
        }

        /// <summary>
        /// Unpacks (decompresses) the node content of the node.
        /// </summary>
        public void Unpack()
        {
            // avoid repetitive unpacking
            if (!this.isInCompressedState)
            {
                // Guarded by the current state, so repeated calls do not decode twice.
                return;
            }

            // get the serialized object node and determine the packing state
            var serializedObjectNode = SerializedObjectNode;
            if (serializedObjectNode == null)
            {
                return;
            }

            // take the base64 and decompress
            string serializedObjectNodeValue = serializedObjectNode.Value;
            // Value concatenates all text under the node. It must decode to a single XML element,
            // which then becomes the node's only child.
            string decompressedSerializedObject = Compression.DecompressStringFromBase64(serializedObjectNodeValue);

            // remove the compressed stuff
            serializedObjectNode.Value = String.Empty;

            // insert the uncompressed content
            XElement decompressedSerializedObjectXml = XElement.Parse(decompressedSerializedObject);
            serializedObjectNode.Add(decompressedSerializedObjectXml);

            isInCompressedState = false;
        }

        /// <summary>
        /// Packs (compresses) the node content of the node.
        /// </summary>
        public void Pack()
        {
            // avoid repetitive packing
            if (this.isInCompressedState)
            {
                return;
            }

            // Get the serialized object node
            var serializedObjectNode = SerializedObjectNode;
            if (serializedObjectNode == null)
            {
                return;
            }

            // transform the content into a string
            string serializedObjectNodeString = serializedObjectNode.Elements().First().ToString();

            // compress the content
            String compressed = Compression.CompressStringToBase64(serializedObjectNodeString);

            // replace the node content with the compressed content
            serializedObjectNode.Value = compressed;

            // Setting Value removed every child, so only the first child element survives, as
            // Base64 text.
            isInCompressedState = true;
        }

        /// <summary>
        /// Deserializes the node content as type.
        /// </summary>
        /// <typeparam name="T">Type of the return.</typeparam>
        /// <returns>node content as T. Null if type failed</returns>
        public T DeserializeAs<T>() where T : class
        {
            // This unpacks the tree in place, so a later Save repacks the node if it was read
            // compressed.
            var serializedObjectNode = SerializedObjectNode;
            if (serializedObjectNode == null)
            {
                return null;
            }

            // unpack in case this node is in compressed state
            if (isInCompressedState)
            {
                Unpack();
            }

            // actual code
            String valueContent = serializedObjectNode.ToString();
            if (!String.IsNullOrEmpty(valueContent))
            {
                XmlReader reader = null;
                // For originally compressed content, the unpacked first child is the object root.
                // Otherwise a root named by xsi:type, or by the wrapper's own name, is built
                // around copies of the wrapper's child elements, e.g. <SerializedObject
                // xsi:type="Foo"><A/></SerializedObject> becomes <Foo><A/></Foo>.
                if (this.isCompressed)
                {
                    reader = serializedObjectNode.Elements().First().CreateReader();
                }
                else
                {
                    XName xname = XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance");
                    string content = (serializedObjectNode.Attribute(xname) != null) ? serializedObjectNode.Attribute(xname).Value : serializedObjectNode.Name.LocalName;
                    XElement objelem = new XElement(XName.Get(content));
                    objelem.Add(serializedObjectNode.Elements());
                    reader = objelem.CreateReader();
                }

                XmlSerializer xms = new XmlSerializer(typeof(T));
                // Only deserialization errors map to null. Errors while building the reader or
                // serializer propagate.
                try
                {
                    object tobj = xms.Deserialize(reader);
                    return tobj as T;
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the assembly element node.
        /// </summary>
        /// <value>The assembly element node.</value>
        private XElement AssemblyElementNode
        {
            get
            {
                if (XmlNode == null)
                {
                    return null;
                }
                return XmlNode.Element("AssemblyDescription");
            }
        }

        /// <summary>
        /// Gets the required type node.
        /// </summary>
        /// <value>The required type node.</value>
        private XElement RequiredTypeNode
        {
            get
            {
                // When AssemblyDescription exists, only its RequiredType counts, even if absent.
                // TypeDesc is consulted only without AssemblyDescription, and a missing XmlNode
                // yields null through the catch.
                try
                {
                    // default
                    var assemblyElement = AssemblyElementNode;
                    if (assemblyElement != null)
                    {
                        return assemblyElement.Element("RequiredType");
                    }

                    // try legacy support
                    var typeDesc = XmlNode.Element("TypeDesc");
                    if (typeDesc != null)
                    {
                        return typeDesc;
                    }

                    // give up
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the assembly name node.
        /// </summary>
        /// <value>The assembly name node.</value>
        private XElement AssemblyNameNode
        {
            get
            {
                var ae = AssemblyElementNode;
                if (ae == null)
                {
                    return null;
                }
                return ae.Element("FullName");
            }
        }

        /// <summary>
        /// Gets the compression node.
        /// </summary>
        /// <value>The compression node.</value>
        private XElement CompressionNode
        {
            get
            {
                if (XmlNode == null)
                {
                    return null;
                }
                return XmlNode.Element("Representation");
            }
        }

        /// <summary>
        /// Gets the GUID node.
        /// </summary>
        /// <value>The GUID node.</value>
        private XElement GuidNode
        {
            get
            {
                if (XmlNode == null)
                {
                    return null;
                }
                return XmlNode.Element("Guid");
            }
        }

        /// <summary>
        /// Gets the version node.
        /// </summary>
        /// <value>The version node.</value>
        private XElement VersionNode
        {
            get
            {
                if (XmlNode == null)
                {
                    return null;
                }
                return XmlNode.Element("CreatingVersion");
            }
        }


        /// <summary>
        /// Gets the Serialized String of the SerializedObjectNode
        /// </summary>
        public string SerializedString
        {
            get
            {
                // These members are not supported on this class and always throw.
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public Version NodeVersion
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsAutomaticSerializationPossible
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}
