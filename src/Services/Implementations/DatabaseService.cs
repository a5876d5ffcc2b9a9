/*
 * Wraps one SQLite file in the app data folder behind a single lock, creating the seven model
 * tables on construction. Reads and saves go through SQLite-Net Extensions recursively, so objects
 * come back with their related children and saving an object writes its children too.
 */
using Haulier.Database;
using Haulier.Database.Models;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System.Linq.Expressions;

namespace Haulier.Services;

public class DatabaseService : Interface.IDatabaseService
{
    private readonly SQLiteConnection _connection;
    private readonly object _lock = new();

    public DatabaseService()
    {
        // FullMutex serializes calls on the connection. The lock also keeps multi-step operations,
        // such as the load delete, in one piece.
        _connection = new SQLiteConnection(Path.Combine(FileSystem.AppDataDirectory, "haulier.db3"),
            SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);

        _connection.CreateTables(CreateFlags.None, typeof(Load), typeof(Delivery), typeof(Photo), typeof(Signature),
            typeof(GPSLocation), typeof(SiteContact), typeof(Attachment));
    }

    public Load GetLatestLoad()
    {
        lock (_lock)
        {
            // The newest load is the one with the highest ID. It is read flat first, then read
            // again with its children. An empty table gives null.
            var latest = _connection.Table<Load>().OrderByDescending(l => l.ID).FirstOrDefault();
            return latest == null ? null : _connection.GetWithChildren<Load>(latest.ID, recursive: true);
        }
    }

    public List<T> Get<T>(Expression<Func<T, bool>>? filter = null) where T : class, IObject, new()
    {
        lock (_lock) return _connection.GetAllWithChildren(filter, recursive: true);
    }

    public T Get<T>(int id) where T : class, IObject, new()
    {
        lock (_lock) return _connection.GetWithChildren<T>(id, recursive: true);
    }

    public int Save<T>(T obj) where T : IObject
    {
        lock (_lock)
        {
            _connection.InsertOrReplaceWithChildren(obj, recursive: true);
            return obj.ID;
        }
    }

    /// <summary>
    /// Saves the items one by one, each under its own lock, and returns their IDs in list order.
    /// </summary>
    public IList<int> Save<T>(IList<T> objs) where T : IObject => objs.Select(Save).ToList();

    public int Delete<T>(int id) where T : IObject, new()
    {
        lock (_lock) return _connection.Delete<T>(id);
    }

    public int Delete<T>(T obj) where T : IObject, new()
    {
        lock (_lock) return _connection.Delete(obj);
    }

    public void DeleteAll<T>()
    {
        lock (_lock) _connection.DeleteAll<T>();
    }

    /// <summary>
    /// Reports one row whatever the save wrote.
    /// </summary>
    public int Update<T>(T obj) where T : IObject
    {
        Save(obj);
        return 1;
    }

    public void DeleteLoadFromDatabase(Load load)
    {
        lock (_lock)
        {
            // Photos and GPS points are removed by load ID with raw SQL before the recursive
            // delete removes the load and its children.
            _connection.Execute("delete from photo where loadid = ?", load.ID);
            _connection.Execute("delete from gpslocation where loadid = ?", load.ID);
            _connection.Delete(load, recursive: true);
        }
    }
}
