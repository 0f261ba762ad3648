/*
 * Stores imported files in the SQLite database named by the connection string, one row a file name:
 * the same name imported again replaces its row.
 */
using System;
using Microsoft.Data.Sqlite;
using XmlMapperDirectory;

namespace XmlMapperFatturePa
{
    /// <summary>
    /// Holds one connection that stays open from construction until Dispose, so every Save goes
    /// through that connection.
    /// </summary>
    public class FatturaPaDao : IDisposable
    {
        private readonly SqliteConnection _connection;

        public FatturaPaDao(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
            // The connection is opened here, so a bad connection string throws from the
            // constructor, before the table is checked or created.
            _connection.Open();

            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS FATTUREPA (NOME TEXT PRIMARY KEY, PERCORSO TEXT, GRUPPO TEXT, CONTENUTO BLOB, STATO TEXT)";
                command.ExecuteNonQuery();
            }
        }

        public void Save(string groupId, GroupFile file)
        {
            using (var command = _connection.CreateCommand())
            {
                // NOME is the primary key, so a name that is already stored has its whole row
                // replaced with this call's path, group, content and state.
                command.CommandText = "INSERT OR REPLACE INTO FATTUREPA (NOME, PERCORSO, GRUPPO, CONTENUTO, STATO) VALUES ($nome, $percorso, $gruppo, $contenuto, $stato)";
                command.Parameters.AddWithValue("$nome", file.Name);
                command.Parameters.AddWithValue("$percorso", file.FullPath);
                command.Parameters.AddWithValue("$gruppo", groupId);
                command.Parameters.AddWithValue("$contenuto", file.Content);
                // Attributes must be non-null, because TryGetValue is called on it. If it has no
                // STATO entry, the column is stored as SQL NULL.
                command.Parameters.AddWithValue("$stato", file.Attributes.TryGetValue("STATO", out var stato) ? stato : DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
