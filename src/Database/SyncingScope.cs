/*
 * Flags an object as syncing and saves it when the scope is created, then clears the flag and
 * saves again when disposed.
 */
using Haulier.Services.Interface;

namespace Haulier.Database;

public class SyncingScope : IDisposable
{
    private readonly IDatabaseService _database = App.GetService<IDatabaseService>();
    private readonly IObject _object;

    public SyncingScope(IObject @object)
    {
        _object = @object;
        _object.Syncing = true;
        // Saves right away so the flag is stored before the scope's work begins.
        _database.Save<IObject>(_object);
    }

    public void Dispose()
    {
        _object.Syncing = false;
        _database.Save<IObject>(_object);
    }
}
