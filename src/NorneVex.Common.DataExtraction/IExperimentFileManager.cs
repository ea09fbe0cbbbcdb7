using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;

namespace NorneVex.Common.DataExtraction
{
    /// <summary>
    /// Covers loading, querying, editing and saving of a tree of IExperimentFileNode objects,
    /// reached from MasterNode.
    /// </summary>
    public interface IExperimentFileManager
    {
        /// <summary>
        /// Returns a collection of all instruction container nodes
        /// </summary>
        IEnumerable<IExperimentFileNode> GetInstructionContainer();

        /// <summary>
        /// Returns a collection of all data container nodes
        /// </summary>
        IEnumerable<IExperimentFileNode> GetDataContainer();
        
        /// <summary>
        /// The stream is only a parameter here; this contract says nothing about whether the stream
        /// is closed afterwards.
        /// </summary>
        void LoadStructureFromStream(Stream stream);

        /// <summary>
        /// Two separate file loaders exist; callers must pick one, since this contract does not say
        /// how they differ.
        /// </summary>
        void LoadFileCompletely(string filename);
        void LoadStructureFromFile(string filename);
        void Save(string filename);
        /// <summary>
        /// Gives access to the ExperimentFileManager's foremost Node
        /// </summary>
        IExperimentFileNode MasterNode { get; }

        /// <summary>
        /// Returns a collection of all Nodes, that match a specific node name.
        /// </summary>
        /// <param name="searchName">The node name to search</param>
        /// <returns>Collection of fitting nodes</returns>
        IEnumerable<IExperimentFileNode> GetContainersFromName(string searchName);
        /// <summary>
        /// Returns a collection of all Nodes, that match a specific type identifier
        /// </summary>
        /// <param name="searchType">The type identifier to search</param>
        /// <returns>Collection of fitting nodes</returns>
        IEnumerable<IExperimentFileNode> GetContainersFromType(string searchType);

        /// <summary>
        /// Returns a collection of all Nodes, that match a specific node names.
        /// </summary>
        /// <param name="searchNames">A list of node names to search for</param>
        /// <returns>Collection of fitting nodes</returns>
        IEnumerable<IExperimentFileNode> GetContainersFromNames(IEnumerable<string> searchNames);

		/// <summary>
		/// Get Raw Data notes from a data node
		/// </summary>
		/// <param name="dataNode">Node containing Raw Data</param>
		/// <returns>Collection of all Raw Data notes in dataNode</returns>
		IEnumerable<IExperimentFileNode> RawDataNotesFromDataNode(IExperimentFileNode dataNode);
        
        /// <summary>
        /// Returns a collection of all Nodes, that match a specific criteria over ExperimentNode type.
        /// </summary>
        /// <param name="criteria">The criteria to search for</param>
        /// <returns>Collection of fitting nodes</returns>
        IEnumerable<IExperimentFileNode> GetSpecificContainers(Predicate<IExperimentFileNode> criteria);

        /// <summary>
        /// Add and Replace both take the parent explicitly. Replace is not told which child to
        /// replace, so the implementation decides that.
        /// </summary>
        void Add(IExperimentFileNode newNode, IExperimentFileNode parentNode);


        void Replace(IExperimentFileNode newNode, IExperimentFileNode parentNode);

        /// <summary>
        /// Unlike Add and Replace, Remove gets no parent argument.
        /// </summary>
        void Remove(IExperimentFileNode deleteNode);

        IExperimentFileNode CreateNodeFromObject(object obj);

        /// <summary>
        /// The two CreateNodeFromString overloads differ only in whether the contents arrive as
        /// text or as an already parsed XElement.
        /// </summary>
        IExperimentFileNode CreateNodeFromString(string typedef, string contents);

        IExperimentFileNode CreateNodeFromString(string typedef, XElement xml);

		
		/// <summary>
		/// Indicates whether loading from file succeeded
		/// </summary>
		bool IsLoadedSuccessfully { get; }

		/// <summary>
		/// The version of the software that created this file
		/// </summary>
		string Version { get; }

		/// <summary>
		/// The master guid of this file
		/// </summary>
		Guid MasterGuid { get; }
    }
}
