/*
 * Writes each item as one line of formatter output to a text file. Open requires OutputFileName,
 * creates its directory if needed and creates the file, replacing any existing one. WriteResxData
 * adds lines, and Close flushes and closes the stream. Errors in Open or a write are wrapped in
 * ApplicationException naming the file.
 */
using System;
using System.Data.SqlClient;
using System.IO;

namespace Installer.InstallTools.Internationalization
{
    public class FileResxWriter : IResxWriter
    {
        private IResxDataFormatter m_Formatter;
        private StreamWriter m_streamWriter;

        public string OutputFileName { get; set; }

        /// <summary>
        /// Leaves OutputFileName empty, so it must be set before Open.
        /// </summary>
        public FileResxWriter(IResxDataFormatter formatter) : this(formatter, string.Empty)
        {
        }

        public FileResxWriter(IResxDataFormatter formatter, string outputFileName)
        {
            m_Formatter = formatter;
            OutputFileName = outputFileName;
        }

        public void Open()
        {
            try
            {
                CheckParameters();

                FileInfo fi = new FileInfo(OutputFileName);

                fi.Directory.Create(); // If the directory already exists, this method does nothing. 

                m_streamWriter = File.CreateText(OutputFileName);
            }
            catch (Exception x)
            {
                throw new ApplicationException(string.Format("Error opening file '{0}'", OutputFileName), x);
            }
        }

        public void WriteResxData(ResxData resxData)
        {
            // Without a formatter, or when Open has not created the stream, the item is skipped
            // silently rather than raising an error.
            if (m_Formatter != null && m_streamWriter != null)
            {
                try
                {
                    string dataItem = m_Formatter.FormatResxData(resxData);

                    m_streamWriter.WriteLine(dataItem);
                }
                catch (Exception x)
                {
                    throw new ApplicationException(string.Format("Error writing resx data to file '{0}'", OutputFileName), x);
                }
            }
        }

        public void Close()
        {
            // Closing the StreamWriter flushes buffered lines to the file; nothing happens when
            // Open never created the stream.
            if (m_streamWriter != null)
            {
                m_streamWriter.Close();
            }
        }

        private void CheckParameters()
        {
            if (string.IsNullOrEmpty(OutputFileName))
            {
                throw new ApplicationException("Output file name must be supplied");
            }
        }


    }
}
