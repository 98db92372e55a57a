using SolsaVel.Core.Services;
using SQLite;

namespace SolsaVel.Core.Database.Data
{
    /// <summary>
    /// Opens the app's database file once and hands the same connection to every caller.
    /// </summary>
    public class DbConnectionFactory : IDbConnectionFactory
    {
        private readonly IFileSystem _fileSystem;
        private SQLiteAsyncConnection _connection;

        public DbConnectionFactory(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public SQLiteAsyncConnection GetDbConection()
        {
            if (_connection == null)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_fileSystem.DatabasePath));
                _connection = new SQLiteAsyncConnection(_fileSystem.DatabasePath);
            }
            return _connection;
        }
    }
}
