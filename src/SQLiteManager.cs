/*
 * On Start, opens a SQLite database at the inspector-set databasePath and runs one SELECT over the
 * users table. It then logs the first column of every row as an integer. The connection, command
 * and reader each sit in a using block, so they are disposed in reverse order even if reading
 * throws.
 */
using System.Data;
using UnityEngine;
using Mono.Data.Sqlite;

public class SQLiteManager : MonoBehaviour
{
    private string connectionString;
    public string databasePath;

    void Start()
    {

        // Construct the database connection string
        connectionString = "URI=file:" + databasePath;

        string query = "SELECT * FROM users";
        Debug.Log("Connecting to database...");
        // databasePath must be set before Start runs, because the connection string is built from
        // it at that point.
        using (IDbConnection connection = new SqliteConnection(connectionString))
        {
            connection.Open();
            Debug.Log("Database connection opened.");
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = query;
                using (IDataReader reader = command.ExecuteReader())
                {
                    Debug.Log("Executing query...");
                    // Read returns false once rows run out, so an empty table logs nothing between
                    // the two messages.
                    while (reader.Read())
                    {
                        // Read the first column of each row
                        int data = reader.GetInt32(0);
                        Debug.Log("Data: " + data);

                    }
                    Debug.Log("Query executed.");

                }
            }
            // Close runs before the using block's Dispose, so the log line that follows comes
            // after the connection is closed.
            connection.Close();
            Debug.Log("Database connection closed.");
        }
    }

}
