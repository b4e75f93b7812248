/*
 * Reads all resource items under a directory once, then sends the same list to up to three writers
 * chosen per call. LoadResources stores the output flags in fields for ProcessResxFilesInDirectory
 * to read. It turns any exception into a logged error and a false result. Writers run in the order
 * console, SQL file, database; each one is opened, given every item and closed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Resources;
using Installer.InstallerUtil;
using System.Data.SqlClient;
using System.Data.Common;


namespace Installer.InstallTools.Internationalization
{
    public class ResxLoader
    {
        private bool m_OutputToSqlFile;
        private bool m_OutputToConsole;
        private bool m_OutputToDatabase;

        private IResxFileReader m_FileReader;
        private IResxWriter m_SqlFileResxWriter;
        private IResxWriter m_ConsoleResxWriter;
        private IResxWriter m_DatabaseResxWriter;

        public ResxLoader(IResxFileReader fileReader, IResxWriter databaseResxWriter, IResxWriter sqlFileResxWriter, IResxWriter consoleResxWriter)
        {
            m_FileReader = fileReader;
            m_DatabaseResxWriter = databaseResxWriter;
            m_SqlFileResxWriter = sqlFileResxWriter;
            m_ConsoleResxWriter = consoleResxWriter;
        }

        public bool LoadResources(string resourceDirectory, bool outputToDatabase, bool outputToSqlFile, bool outputToConsole)
        {
            // Stays false unless the whole read and every chosen write finish without throwing; an
            // empty directory tree still returns true after logging.
            bool succeeded = false;

            m_OutputToDatabase = outputToDatabase;
            m_OutputToSqlFile = outputToSqlFile;
            m_OutputToConsole = outputToConsole;
            
            try
            {
                ProcessResxFilesInDirectory(resourceDirectory);
                succeeded = true;

            }
            catch (Exception x)
            {
                GlobalLog.LogError(x, "ResxLoader.LoadResources encountered a problem.");
            }

            return succeeded;
        }

        private void ProcessResxFilesInDirectory(string directoryPath)
        {
            IList<ResxData> resxDataItems = m_FileReader.GetResxDataFromDirectory(directoryPath);

            // With no items no writer is opened, so no header, output file or connection is
            // produced.
            if (resxDataItems.Count > 0)
            {
                if (m_OutputToConsole) WriteResxDataToWriter(m_ConsoleResxWriter, resxDataItems);
                if (m_OutputToSqlFile) WriteResxDataToWriter(m_SqlFileResxWriter, resxDataItems);
                if (m_OutputToDatabase) WriteResxDataToWriter(m_DatabaseResxWriter, resxDataItems);
            }
            else
            {
                GlobalLog.LogError("ResxLoader.ProcessResxFilesInDirectory found no resources in directory '{0}' or its subdirectories", directoryPath);
            }
        }

        private void WriteResxDataToWriter(IResxWriter resxWriter, IList<ResxData> resxDataItems)
        {
            // Close runs in finally so a failed Open or write still closes the writer; the
            // exception then propagates and the later writers in the sequence are not run.
            try
            {
                resxWriter.Open();
                foreach (ResxData resxData in resxDataItems)
                {
                    resxWriter.WriteResxData(resxData);
                }
            }
            finally
            {
                resxWriter.Close();
            }
        }
    }
}
