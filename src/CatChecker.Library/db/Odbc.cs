using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;

namespace CatChecker.Library.db.odbc
{
    /// <summary>
    /// Datenbanksysteme, zu denen ODBCConFactory Verbindungen aufbaut
    /// </summary>
    public enum connectionType
    {
        mssql
    }

    /// <summary>
    /// Form des Abfrageergebnisses: hashtableList = List&lt;Hashtable&gt;, eine Hashtable je Zeile mit den Spaltennamen als Schlüssel
    /// </summary>
    public enum queryMode
    {
        hashtableList
    }

    public interface IOdbcConnection
    {
        object query(string sql, queryMode mode, bool keepOpen);
    }

    public class ODBCConFactory
    {
        private const string mssqlDriver = "ODBC Driver 17 for SQL Server";

        /// <summary>
        /// baut die Verbindung auf; null, wenn sie nicht zustande kommt
        /// </summary>
        public static IOdbcConnection createConnection(connectionType type, string database, string host, string user, string password)
        {
            OdbcConnection connection = new OdbcConnection("Driver={" + mssqlDriver + "};Server=" + host + ";Database=" + database + ";Uid=" + user + ";Pwd=" + password + ";");
            try
            {
                connection.Open();
                return new OdbcDbConnection(connection);
            }
            catch (Exception)
            {
                connection.Dispose();
                return null;
            }
        }
    }

    public class OdbcDbConnection : IOdbcConnection
    {
        private OdbcConnection _connection;

        public OdbcDbConnection(OdbcConnection connection)
        {
            _connection = connection;
        }

        /// <param name="keepOpen">false: die Verbindung wird nach der Abfrage geschlossen</param>
        public object query(string sql, queryMode mode, bool keepOpen)
        {
            try
            {
                List<Hashtable> rows = new List<Hashtable>();
                using (OdbcCommand command = new OdbcCommand(sql, _connection))
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Hashtable row = new Hashtable();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
                return rows;
            }
            finally
            {
                if (!keepOpen)
                {
                    _connection.Close();
                }
            }
        }
    }
}
