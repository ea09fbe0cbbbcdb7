using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace NorneVex.Common.DataExtraction
{
    /// <summary>
    /// Data is 0, so NodeType.HasFlag(NodeTypes.Data) is true for every value. Test for data by
    /// checking that the Container bit is clear.
    /// </summary>
    [Flags]
    public enum NodeTypes
    {
        Data = 0x0000,
        Container = 0x0001
    }
    
    /// <summary>
    /// Children is exposed as a mutable List, so the tree can also be changed directly without
    /// going through IExperimentFileManager.
    /// </summary>
    public interface IExperimentFileNode
    {
        /// <summary>
        /// The Node's name
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// The Node's type identifier
        /// </summary>
        string TypeIdentifier { get; }
        /// <summary>
        /// The Node's GUID
        /// </summary>
        Guid Guid { get; set; }
        /// <summary>
        /// The Node's version identifier
        /// </summary>
        Version NodeVersion { get; }
        /// <summary>
        /// True if node's content is zipped
        /// </summary>
        bool IsCompressed { set; get; }
        /// <summary>
        /// True, if node's content is xml serialized
        /// </summary>
        bool IsSerialized { get; }
        /// <summary>
        /// True, if automatic serialization (e.g. from content by DataContract attribute) is possible
        /// </summary>
        bool IsAutomaticSerializationPossible { get; }
        /// <summary>
        /// Type of node: container or data
        /// </summary>
        NodeTypes NodeType { set; get; }
        /// <summary>
        /// True, if node is a leaf. It doesn't have children and thus is the deepest in tree
        /// </summary>
        bool IsLeaf { get; }
        /// <summary>
        /// True, if node is root node. It doesn't have a parent and thus is the most foremost in tree
        /// </summary>
        bool IsRoot { get; }
        /// <summary>
        /// List of children nodes
        /// </summary>
        List<IExperimentFileNode> Children { get; }

        /// <summary>
        /// Retrieve specific containers 
        /// </summary>
        /// <param name="criteria">search criteria</param>
        /// <returns>list of matching nodes</returns>
        List<IExperimentFileNode> GetSpecificContainers(Predicate<IExperimentFileNode> criteria);

        /// <summary>
        /// Read-only here; per IsRoot, a root node has no parent.
        /// </summary>
        IExperimentFileNode Parent { get; }
        /// <summary>
        /// String containing serialized object when object is serialized
        /// </summary>
        string SerializedString { get; set; }
        /// <summary>
        /// Xml node element
        /// </summary>
        XElement XmlNode { get; set; }

        void Deserialize();

        /// <summary>
        /// T is limited to reference types.
        /// </summary>
        T DeserializeAs<T>() where T : class;

        /// <summary>
        /// Decoded Object after deserialization
        /// </summary>
        object DecodedObject { get; set; }

        /// <summary>
        /// Pack and Unpack are a pair; IsCompressed is also settable on its own.
        /// </summary>
        void Pack();
        void Unpack();

    }
}
