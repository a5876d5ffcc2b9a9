// Stand-in for SQLiteNetExtensions: relationship attributes and the read, write and delete operations that follow them
// (OneToMany through the child's ForeignKey, ManyToOne, OneToOne, the inverse side set, cascade as CascadeOperations says).
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation { None = 0, CascadeRead = 1, CascadeInsert = 2, CascadeDelete = 4, All = CascadeRead | CascadeInsert | CascadeDelete }

    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)] public class OneToManyAttribute : RelationshipAttribute { }
    [AttributeUsage(AttributeTargets.Property)] public class ManyToOneAttribute : RelationshipAttribute { }
    [AttributeUsage(AttributeTargets.Property)] public class OneToOneAttribute : RelationshipAttribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute(Type foreignType) : IndexedAttribute
    {
        public Type ForeignType { get; } = foreignType;
    }
}

namespace SQLiteNetExtensions.Extensions
{
    public static class RelationExtensions
    {
        sealed record Relation(PropertyInfo Property, RelationshipAttribute Kind, Type Other, PropertyInfo? OwnKey, PropertyInfo? OtherKey, PropertyInfo? Inverse)
        {
            public bool Many => Kind is OneToManyAttribute;
            public bool Has(CascadeOperation op) => (Kind.CascadeOperations & op) != 0;
        }

        /// <summary>
        /// The foreign key and inverse property are found by type alone, taking the first match,
        /// while the library's attributes can also name them, which tells apart two relations to
        /// the same type.
        /// </summary>
        static IEnumerable<Relation> Relations(Type type) => type.GetProperties()
            .Select(p => (p, a: p.GetCustomAttribute<RelationshipAttribute>()))
            .Where(x => x.a != null)
            .Select(x =>
            {
                var other = x.a is OneToManyAttribute ? x.p.PropertyType.GetGenericArguments()[0] : x.p.PropertyType;
                var ownKey = x.a is OneToManyAttribute ? null : ForeignKey(type, other);
                var otherKey = ownKey == null ? ForeignKey(other, type) : null;
                var inverse = other.GetProperties().FirstOrDefault(q => q.PropertyType == type && q.GetCustomAttribute<RelationshipAttribute>() is ManyToOneAttribute or OneToOneAttribute);
                return new Relation(x.p, x.a!, other, ownKey, otherKey, inverse);
            });

        static PropertyInfo? ForeignKey(Type owner, Type target)
            => owner.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == target);

        static object Key(SQLiteConnection c, object o) => c.GetMapping(o.GetType()).PK.GetValue(o)!;
        static bool IsNew(object? key) => key == null || key.Equals(0);

        static List<object> Query(SQLiteConnection c, Type type, PropertyInfo key, object value)
        {
            var map = c.GetMapping(type);
            return c.Query(map, $"select * from \"{map.TableName}\" where \"{map.FindColumnWithPropertyName(key.Name).Name}\" = ?", value);
        }

        public static T GetWithChildren<T>(this SQLiteConnection c, object pk, bool recursive = false) where T : new()
        {
            // A missing key gives null here because Find is used, whereas the library's
            // GetWithChildren goes through Get and throws.
            var item = c.Find<T>(pk);
            if (item != null) Fill(c, item, recursive, new());
            return item;
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnection c, Expression<Func<T, bool>>? filter = null, bool recursive = false) where T : new()
        {
            var items = (filter == null ? c.Table<T>() : c.Table<T>().Where(filter)).ToList();
            var cache = new Dictionary<(Type, object), object>();
            foreach (var item in items) Fill(c, item!, recursive, cache);
            return items;
        }

        /// <summary>Reads every relation of the object; goes deeper through those marked CascadeRead when recursive.</summary>
        static void Fill(SQLiteConnection c, object item, bool recursive, Dictionary<(Type, object), object> cache)
        {
            cache[(item.GetType(), Key(c, item))] = item;
            foreach (var r in Relations(item.GetType()))
            {
                var found = new List<object>();
                if (r.OwnKey != null)
                {
                    var fk = r.OwnKey.GetValue(item);
                    if (!IsNew(fk))
                        found.Add(cache.GetValueOrDefault((r.Other, fk!)) ?? c.Find(fk, c.GetMapping(r.Other)));
                }
                else
                    found.AddRange(Query(c, r.Other, r.OtherKey!, Key(c, item)).Select(o => cache.GetValueOrDefault((r.Other, Key(c, o))) ?? o));
                found.RemoveAll(o => o == null);

                if (r.Many)
                {
                    // The collection is made with Activator from the property's own type, so it
                    // must be a concrete list; the library also accepts arrays for one-to-many
                    // properties.
                    var list = (IList)Activator.CreateInstance(r.Property.PropertyType)!;
                    foreach (var o in found) list.Add(o);
                    r.Property.SetValue(item, list);
                }
                else r.Property.SetValue(item, found.FirstOrDefault());

                foreach (var o in found)
                {
                    if (r.OtherKey != null) r.Inverse?.SetValue(o, item);
                    if (recursive && r.Has(CascadeOperation.CascadeRead) && !cache.ContainsKey((r.Other, Key(c, o)))) Fill(c, o, recursive, cache);
                    cache.TryAdd((r.Other, Key(c, o)), o);
                }
            }
        }

        /// <summary>Writes the object and its foreign keys; inserts or replaces related objects marked CascadeInsert when recursive.</summary>
        public static void InsertOrReplaceWithChildren(this SQLiteConnection c, object item, bool recursive = false)
            => Write(c, item, recursive, new(ReferenceEqualityComparer.Instance));

        static void Write(SQLiteConnection c, object item, bool recursive, HashSet<object> done)
        {
            if (!done.Add(item)) return;
            var relations = Relations(item.GetType()).ToList();
            foreach (var r in relations.Where(r => r.OwnKey != null))
            {
                if (r.Property.GetValue(item) is not { } other) continue;
                if (recursive && r.Has(CascadeOperation.CascadeInsert)) Write(c, other, recursive, done);
                if (!IsNew(Key(c, other))) r.OwnKey!.SetValue(item, Key(c, other));
            }

            if (IsNew(Key(c, item))) c.Insert(item); else c.InsertOrReplace(item);

            foreach (var r in relations.Where(r => r.OtherKey != null))
            {
                var value = r.Property.GetValue(item);
                foreach (var other in r.Many ? ((IEnumerable?)value)?.Cast<object>().ToList() ?? [] : value == null ? [] : [value])
                {
                    r.OtherKey!.SetValue(other, Key(c, item));
                    r.Inverse?.SetValue(other, item);
                    if (recursive && r.Has(CascadeOperation.CascadeInsert)) Write(c, other, recursive, done);
                    else if (!IsNew(Key(c, other)))
                    {
                        var map = c.GetMapping(r.Other);
                        c.Execute($"update \"{map.TableName}\" set \"{map.FindColumnWithPropertyName(r.OtherKey.Name).Name}\" = ? where \"{map.PK.Name}\" = ?", Key(c, item), Key(c, other));
                    }
                }
            }
        }

        /// <summary>Deletes the object; with recursive, first what hangs from it through relations marked CascadeDelete.</summary>
        public static void Delete(this SQLiteConnection c, object item, bool recursive)
        {
            if (recursive)
                foreach (var r in Relations(item.GetType()).Where(r => r.OtherKey != null && r.Has(CascadeOperation.CascadeDelete)))
                    foreach (var other in Query(c, r.Other, r.OtherKey!, Key(c, item)))
                        c.Delete(other, recursive);
            c.Delete(item);
        }
    }
}
