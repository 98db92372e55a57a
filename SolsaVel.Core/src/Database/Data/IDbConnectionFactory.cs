/*
 * Contract that supplies the sqlite-net SQLiteAsyncConnection for database access.
 */
using SQLite;

namespace SolsaVel.Core.Database.Data
{
    public interface IDbConnectionFactory
    {
        SQLiteAsyncConnection GetDbConection ();
    }
}
