// Stand-in for the SQLiteNetExtensions package (not served here): reading rows together with
// their relationships, written from the caller SqliteRepository.GetItemsAsync. The relationship
// properties are not columns; they are filled from the foreign keys that are: a one-to-one or
// many-to-one property from this row's key column (or the other row's key pointing back), a
// one-to-many property from the other rows whose key points at this row. Rows of the same table
// are the very objects returned; another table is read only when it exists. Many-to-many
// relationships are left as read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static async Task<List<T>> GetAllWithRelationshipsAsync<T>(this SQLiteAsyncConnection connection) where T : new()
        {
            var rows = await connection.Table<T>().ToListAsync().ConfigureAwait(false);
            var tables = new Dictionary<Type, List<object>> { [typeof(T)] = rows.Cast<object>().ToList() };
            var ownMapping = await connection.GetMappingAsync(typeof(T)).ConfigureAwait(false);

            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                var relation = property.GetCustomAttribute<RelationshipAttribute>();
                var many = relation is OneToManyAttribute;
                var otherType = many ? ElementType(property.PropertyType) : property.PropertyType;
                if (relation == null || relation is ManyToManyAttribute || otherType == null)
                {
                    continue;
                }

                var others = await RowsAsync(connection, otherType, tables).ConfigureAwait(false);
                var otherMapping = await connection.GetMappingAsync(otherType).ConfigureAwait(false);
                var ownKey = many ? null : ForeignKey(typeof(T), relation.ForeignKey, otherType);
                var otherKey = ownKey == null ? ForeignKey(otherType, relation.ForeignKey, typeof(T)) : null;
                if (others == null || (ownKey == null && (otherKey == null || ownMapping.PK == null)) || (ownKey != null && otherMapping.PK == null))
                {
                    continue;
                }

                foreach (var row in rows)
                {
                    if (ownKey != null)
                    {
                        var key = ownKey.GetValue(row);
                        property.SetValue(row, key == null ? null : others.FirstOrDefault(o => Equals(otherMapping.PK.GetValue(o), key)));
                    }
                    else
                    {
                        var matches = others.Where(o => Equals(otherKey.GetValue(o), ownMapping.PK.GetValue(row))).ToList();
                        property.SetValue(row, many ? Collection(property.PropertyType, otherType, matches) : matches.FirstOrDefault());
                    }
                }
            }

            return rows;
        }

        /// <summary>The named key property of the type, else its property marked as a foreign key to the target.</summary>
        private static PropertyInfo ForeignKey(Type type, string name, Type target) => name != null
            ? type.GetProperty(name)
            : type.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == target);

        private static async Task<List<object>> RowsAsync(SQLiteAsyncConnection connection, Type type, Dictionary<Type, List<object>> tables)
        {
            if (!tables.TryGetValue(type, out var rows))
            {
                var mapping = await connection.GetMappingAsync(type).ConfigureAwait(false);
                var exists = (await connection.GetTableInfoAsync(mapping.TableName).ConfigureAwait(false)).Count > 0;
                rows = tables[type] = exists ? await connection.QueryAsync(mapping, $"select * from \"{mapping.TableName}\"").ConfigureAwait(false) : null;
            }

            return rows;
        }

        private static Type ElementType(Type collectionType) => collectionType.IsGenericType ? collectionType.GetGenericArguments()[0] : null;

        private static object Collection(Type propertyType, Type elementType, List<object> items)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            items.ForEach(item => list.Add(item));
            return propertyType.IsAssignableFrom(list.GetType())
                ? list
                : Activator.CreateInstance(typeof(ObservableCollection<>).MakeGenericType(elementType), list);
        }
    }
}
