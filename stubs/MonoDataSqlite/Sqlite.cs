// Stand-in for Mono.Data.Sqlite: the names the code uses, handed on to Microsoft.Data.Sqlite.
// Mono's "URI=file:PATH" connection string becomes "Data Source=PATH".
namespace Mono.Data.Sqlite
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection(string connectionString) : base(Translate(connectionString))
        {
        }

        static string Translate(string connectionString)
        {
            const string prefix = "URI=file:";
            return connectionString.StartsWith(prefix) ? "Data Source=" + connectionString.Substring(prefix.Length) : connectionString;
        }
    }
}
