/*
 * Sends resource items to SQL Server one at a time through the
 * Internationalization.WriteLocalizedString stored procedure. Open checks that ConnectionString
 * and Database are set, opens the connection and switches to that database. WriteResxData then
 * runs one call per item on that connection, and Close closes it. Failures in Open or in a write
 * are rethrown as ApplicationException with the original as the inner exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Installer.InstallTools.Internationalization
{
	/// <summary>
	/// Outputs ResxData items to the Database
	/// </summary>
    public class DatabaseResxWriter : IResxWriter
    {
        SqlConnection m_Connection;

        public string ConnectionString { get; set; }
        public string Database { get; set; }

        /// <summary>
        /// With this constructor both properties are empty, so they must be assigned before Open or
        /// CheckParameters throws.
        /// </summary>
        public DatabaseResxWriter() : this(string.Empty, string.Empty)
        {
        }

        public DatabaseResxWriter(string connectionString, string database)
        {
            ConnectionString = connectionString;
            Database = database;
        }

        public void Open()
        {
            try
            {
                CheckParameters();

                m_Connection = new SqlConnection(ConnectionString);
                m_Connection.Open();
                // ChangeDatabase needs an already open connection, which is why it follows Open;
                // it makes Database the current database for every later command.
                m_Connection.ChangeDatabase(Database);
            }
            catch (Exception x)
            {
                throw new ApplicationException("Error opening connection to database", x);
            }    
        }

        public void WriteResxData(ResxData resxData)
        {
            try
            {
                // A new command is built for every item on the shared connection, so Open must
                // have succeeded first; the six parameters are filled from the item's fields.
                SqlCommand dataWriteCommand = new SqlCommand("Internationalization.WriteLocalizedString", m_Connection);

                dataWriteCommand.CommandType = CommandType.StoredProcedure;

                dataWriteCommand.Parameters.Add(new SqlParameter("@LanguageSpecifier", resxData.LanguageSpecifier));
                dataWriteCommand.Parameters.Add(new SqlParameter("@ResourceSetName", resxData.ResourceSetName));
                dataWriteCommand.Parameters.Add(new SqlParameter("@ResourceSetDescription", resxData.ResourceSetDescription));
                dataWriteCommand.Parameters.Add(new SqlParameter("@ResourceKeyName", resxData.ResourceKeyName));
                dataWriteCommand.Parameters.Add(new SqlParameter("@ResourceKeyComment", resxData.ResourceKeyComment));
                dataWriteCommand.Parameters.Add(new SqlParameter("@LocalizedValue", resxData.LocalizedValue));

                dataWriteCommand.ExecuteNonQuery();
            }
            catch (Exception x)
            {
                throw new ApplicationException("Error writing data item to database", x);
            }
        }

        public void Close()
        {
            // The connection is null when Open was never called or failed before creating it, so
            // Close then does nothing.
            if (m_Connection != null)
            {
                m_Connection.Close();
            }
        }


        private void CheckParameters()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                throw new ApplicationException("Connection string must be supplied");
            }

            if (string.IsNullOrEmpty(Database))
            {
                throw new ApplicationException("Database must be supplied");
            }
        }
    }
}
