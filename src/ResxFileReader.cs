using System;
using System.IO;
using System.Collections;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Resources;
using Installer.InstallTools.Internationalization;

namespace Installer.InstallTools.Internationalization
{
	/// <summary>
	/// Reads a folder or tree of folders containing RESX Files and outputs 
	/// the data as ResxData objects
	/// </summary>
	public class ResxFileReader : IResxFileReader
	{
		private const string c_ResxFileType = "*.resx";

        /// <summary>
        /// Accumulates across calls, so a second GetResxDataFromDirectory on the same instance
        /// returns the earlier items as well.
        /// </summary>
        List<ResxData> m_DataNodes;

		public ResxFileReader()
		{
            m_DataNodes = new List<ResxData>();
		}

        /// <summary>
        /// Retrieves a collection of all ResxData objects in the supplied directory and its subdirectories
        /// </summary>
        /// <param name="path">Starting point directory for traversal</param>
        /// <returns>IList<ResxData> of ResxData objects</returns>
        public IList<ResxData> GetResxDataFromDirectory(string path)
        {
            // Any failure in the tree aborts the whole walk with an ApplicationException naming
            // the directory where it happened.
            CollectAllResxDataNodesInDirectory(path);

            return m_DataNodes;
        }

        /// <summary>
        /// Gets the ResouceSetName and the languageSpecifier from a typical RESX filename     
        /// </summary>
        /// <param name="resxFileName">A typical RESX filename with pattern 'ResourceSetName.[CultureExtension][LanguageSpecifier].resx'</param>
        /// <param name="resourceSetName">Resource Set Name extracted from filename</param> 
        /// <param name="languageSpecifier">Language specifier extracted from filename</param>
        public void ParseFileName(string resxFileName, out string resourceSetName, out string languageSpecifier)
        {
            // Assumes the name contains a dot; with none, lastDotIndex is -1 and the Substring
            // calls throw.
            int lastDotIndex = resxFileName.LastIndexOf('.');
            int dotIndex = lastDotIndex;

            // GlobalResources.<CultureExt><LangSpcfr>.resx
            const int c_MaxDots = 2;
            // Steps back at most one more dot from the extension. "Strings.fr-FR.resx" gives set
            // "Strings" and specifier "fr-FR"; "Strings.resx" gives set "Strings" and an empty
            // specifier.
            for (int i = 1; dotIndex > 0 && i < c_MaxDots; dotIndex = resxFileName.LastIndexOf('.', dotIndex - 1), ++i) { }

            resourceSetName = resxFileName.Substring(0, dotIndex < 0 ? lastDotIndex : dotIndex);

            languageSpecifier = dotIndex < 0 ? string.Empty : resxFileName.Substring(dotIndex + 1, (lastDotIndex - dotIndex - 1));
        }

		/// <summary>
		/// Collects the data from all RESX files in the specified directory and in all subordinate directories 
		/// </summary>
		/// <remarks>
		/// Fills the data node list
		/// </remarks>
		/// <param name="parentDirectory">Root directory of file hierarchy to be processed</param>
		private void CollectAllResxDataNodesInDirectory(string parentDirectory)
		{
            try
            {
                // Files in a folder are read before its subfolders, so items come out in
                // depth-first order.
                foreach (string resxFileName in Directory.GetFiles(parentDirectory, c_ResxFileType))
                {
                    ParseResxFile(resxFileName);
                }

                foreach (string subDirectory in Directory.GetDirectories(parentDirectory))
                {
                    CollectAllResxDataNodesInDirectory(subDirectory);
                }
            }
            catch (Exception x)
            {
                throw new ApplicationException(String.Format("Error collecting resx data from directory '{0}'.", parentDirectory), x);
            }
		}

		/// <summary>
		/// Collects the data from a single RESX file
		/// </summary>
		/// <remarks>
		/// Fills the data node list
		/// </remarks>
		/// <param name="resxFileName">Path of the RESX file to be read</param>
        private void ParseResxFile(string resxFileName)
		{
            ITypeResolutionService typeResolutionService = null; // This parameter is only needed to deserialize binary data; only strings are read here.
            string shortFileName = new FileInfo(resxFileName).Name;
            string resourceSetName = string.Empty;
            string languageSpecifier = string.Empty;

            ParseFileName(shortFileName, out resourceSetName, out languageSpecifier);

            using (ResXResourceReader reader = new ResXResourceReader(resxFileName))
            {
                reader.UseResXDataNodes = true;
                foreach (DictionaryEntry de in reader)
                {
                    ResXDataNode dataNode = (ResXDataNode)de.Value;
                    
                    ResxData resxData = new ResxData();

                    resxData.ResxFileName = resxFileName;
                    resxData.ResourceSetName = resourceSetName;
                    resxData.LanguageSpecifier = languageSpecifier;
                    resxData.ResourceKeyName = dataNode.Name;
                    // Non-string resources are turned into text with ToString, and a null value
                    // would throw here.
                    resxData.LocalizedValue = dataNode.GetValue(typeResolutionService).ToString();
                    resxData.ResourceKeyComment = dataNode.Comment;
                    // All entries of one file get the same description, stamped with today's date.
                    resxData.ResourceSetDescription = string.Format("Imported resources from {0} on {1:d}", shortFileName, DateTime.Today);

                    m_DataNodes.Add(resxData);
                }
            }
		}
	}
}
