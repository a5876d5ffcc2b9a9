/*
 * Marks an object as syncing in the database for the span of a using block and clears the mark on
 * dispose. Upload passes use this mark to skip images already in flight.
 */
using Haulier.Services.Interface;

namespace Haulier.Database
{
    public class SyncingScope<T>
        : IDisposable
        where T : class, IObject, new()
    {
        private readonly T _object;
        private readonly IDatabaseService _database = App.GetService<IDatabaseService>();

        public SyncingScope(T @object)
        {
            _object = @object;
            _object.Syncing = true;

            _database.Save(_object);
        }

        public void Dispose()
        {
            // Dispose reloads the stored row and changes only its flag. Any other change made to
            // the object during the scope is not saved here and must be saved by the caller.
            var stored = _database.Get<T>(_object.ID);
            stored.Syncing = false;
            _object.Syncing = false;

            _database.Save(stored);
        }
    }
}
