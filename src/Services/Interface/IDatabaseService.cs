/*
 * Contract for local storage of IObject types: filtered or by-id reads, single and batch saves,
 * deletes, updates and removing a whole load.
 */
using Haulier.Database;
using Haulier.Database.Models;
using System.Linq.Expressions;

namespace Haulier.Services.Interface
{
	public interface IDatabaseService
	{
		Load GetLatestLoad();
		/// <summary>
		/// The filter defaults to null.
		/// </summary>
		List<T> Get<T>(Expression<Func<T, bool>>? filter = null) where T : class, IObject, new();
		T Get<T>(int id) where T : class, IObject, new();
		int Save<T>(T obj) where T : IObject;
		IList<int> Save<T> (IList<T> objs) where T : IObject;
		int Delete<T>(int id) where T : IObject, new();
		int Delete<T>(T obj) where T : IObject, new();
		void DeleteAll<T>();
		int Update<T>(T obj) where T : IObject;
		void DeleteLoadFromDatabase(Load load);
	}
}
