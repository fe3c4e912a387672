using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Zenberex.Mobile.Logging;
using SQLite;
using System.Reflection;

namespace Zenberex.Mobile.Data.Db
{
    /// <summary>
    /// Every operation on the wrapped connection is serialised through one monitor; the async
    /// methods only move the same locked call onto the thread pool.
    /// </summary>
    public class DatabaseConnection : ISQDatabase, ISQDatabaseBasic, ISQDatabaseSynchronous
    {
        private readonly SqlDatabaseConnection db;
        /// <summary>
        /// One lock for reads and writes; the "read lock" helpers below take this same lock.
        /// </summary>
        private readonly object Lock = new object();

        public DatabaseConnection(SqlDatabaseConnection connection) {
            db = connection;
        }

        #region ISqlDatabase implementation
        public ISQDatabaseSynchronous Sync => this;

        public ISQDatabase Async => this;

        #endregion

        #region ISqlDatabaseBasic extensions

        public Task VacuumAsync()
        {
            return Run(() => this.Vacuum());
        }

        public Task<int> InsertAsync<T>(T entity) where T : new() {
            return Run(()=> Insert(entity));
        }

        public Task<int> InsertAllAsync<T>(IEnumerable<T> entities) where T : new() {
            return Run(()=> InsertAll(entities));
        }

        public Task<int> UpsertAsync<T>(T entity, Func<T, object> primaryKeySelector) where T : new() {
            return UpsertAllAsync(new [] {entity}, primaryKeySelector);
        }

        public Task<int> UpsertAllAsync<T>(IEnumerable<T> entities, Func<T, object> primaryKeySelector) where T : new() {
            return Run(()=> UpsertAll(entities, primaryKeySelector));
        }

        public Task<int> UpdateAsync<T>(T entity) where T : new() {
            return Run(()=> Update(entity));
        }

        public Task<int> UpdateAllAsync<T>(IEnumerable<T> entities) where T : new() {
            return Run(()=> UpdateAll(entities));
        }

        public Task<List<T>> AllAsync<T>() where T : new() {
            return Run(()=> All<T>());
        }

        public Task<T> FindByPrimaryKeyAsync<T>(object pk) where T : new() {
            return Run(()=> FindByPrimaryKey<T>(pk));
        }

        public Task<T> FindOneAsync<T>(Expression<Func<T, bool>> predicate) where T : new() {
            // Uses Task.Run directly instead of Run; the effect is the same.
            return Task.Run(()=> FindOne(predicate));
        }

        public Task<List<T>> QueryAsync<T>(string query, params object[] args) where T : new() {
            return Run(()=> Query<T>(query, args));
        }

        public Task<List<T>> QueryAsync<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new() {
            return Run(()=> Query<T>(action));
        }
        public Task ClearTableAsync<T>() where T : new() {
            return Run(()=> ClearTable<T>());
        }

        public Task<int> DeleteAsync<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new() {
            return Run(()=> Delete(action));
        }

        public Task<int> DeleteAsync<T>(T entity) where T : new() {
            return Run(()=> Delete(entity));
        }

        public Task<int> DeleteAsync<T>(IEnumerable<T> entities) where T : new() {
            return Run(()=> Delete(entities));
        }

        public Task ResetAutonumberIfTableIsEmptyAsync<T>() where T : new() {
            return Run(()=> ResetAutonumberIfTableIsEmpty<T>());
        }

        public Task SetAutoVacuumToIncrementalTask()
        {
            return Run(()=> SetAutoVacuumToIncremental());
        }
        #endregion

        #region ISqlDatabaseBasic implementation

        /// <summary>
        /// Sets the mode for vacumming to incremental.
        /// </summary>
        /// <remarks>
        /// Alwawys run prior to any database accesses; else an error may be trown.
        /// </remarks>
        public void SetAutoVacuumToIncremental()
        {
            RunNowWithWriteLock(()=> db.Execute("PRAGMA auto_vacuum = 2"));
        }

        /// <summary>
        /// Sets the mode for vacumming to full.
        /// </summary>
        /// <remarks>
        /// Alwawys run prior to any database accesses; else an error may be trown.
        /// </remarks>
        public void SetAutoVacuumToFull()
        {
            RunNowWithWriteLock(()=> db.Execute("PRAGMA auto_vacuum = 1"));
        }

        /// <summary>
        /// Sets the mode for vacumming to none.
        /// </summary>
        /// <remarks>
        /// Alwawys run prior to any database accesses; else an error may be trown.
        /// </remarks>
        public void SetAutoVacuumToNone()
        {
            RunNowWithWriteLock(()=> db.Execute("PRAGMA auto_vacuum = 0"));
        }

        /// <summary>
        /// Creates an index for the specified table
        /// </summary>
        /// <typeparam name="T">The table to create an index for</typeparam>
        /// <param name="property">The field(s) for the index</param>
        /// <param name="unique">Whether to create a unique index or not</param>
        public void CreateIndex<T>(Expression<Func<T, object>> property, bool unique = false)
        {
			RunNowWithWriteLock(() => db.CreateIndex(property, unique));

        }

        public int CreateIndex(string tableName, string[] columnNames, bool unique = false)
        {
            return RunNowWithWriteLock(() => {
                if (columnNames.Length == 1) {
                    return db.CreateIndex(tableName, columnNames[0], unique);
                }
                // A name such as "orders" with columns {"a","b"} gives the index "orders_a_b",
                // created only if it does not already exist.
                var indexName = tableName + "_" + string.Join("_", columnNames.Select(columnName => columnName.Replace("\",\"", "_")));
                // Double quotes inside a name are doubled, so the name stays a single quoted SQL
                // identifier.
                var columnsAsString = string.Join(", ", columnNames.Select(c => "\"" + QuoteIdentifier(c) + "\""));
                var sql = string.Format("create {2} index if not exists \"{3}\" on \"{0}\"({1})",
                    QuoteIdentifier(tableName), columnsAsString, (unique ? "unique" : string.Empty), QuoteIdentifier(indexName));
                return db.Execute(sql);
            });
        }

        private static string QuoteIdentifier(string name)
        {
            return name?.Replace("\"", "\"\"");
        }

        public int CreateMultiColumnIndex<T>(params Expression<Func<T, object>>[] properties)
        {
            return CreateMultiColumnIndexImpl(false, properties);
        }

        public int CreateUniqueMultiColumnIndex<T>(params Expression<Func<T, object>>[] properties)
        {
            return CreateMultiColumnIndexImpl(true, properties);
        }

        /// <summary>
        /// Each lambda may be wrapped in a Convert node when the property is a value type boxed to
        /// object, so the node is unwrapped before the member is read.
        /// </summary>
        private int CreateMultiColumnIndexImpl<T>(bool unique, params Expression<Func<T, object>>[] properties){
            return RunNowWithWriteLock(() => {
                var mapping = db.GetMapping<T>();
                var columnNames = new List<string>();
                foreach (var property in properties)
                {
                    MemberExpression m;
                    if (property.Body.NodeType == ExpressionType.Convert)
                        m = ((UnaryExpression)property.Body).Operand as MemberExpression;
                    else
                        m = property.Body as MemberExpression;
                    // A body that is not a member access leaves m null, which this check reports.
                    var propInfo = m?.Member as PropertyInfo;
                    if (propInfo == null)
                    {
                        throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
                    }

                    var propName = propInfo.Name;
                    // Uses the mapped column name, which can differ from the property name through
                    // a Column attribute.
                    var columnName = mapping.FindColumnWithPropertyName(propName).Name;
                    columnNames.Add(columnName);
                }

                // This calls CreateIndex, which takes the same lock again while it is held;
                // Monitor allows re-entry on the same thread.
                return CreateIndex(mapping.TableName, columnNames.ToArray(), unique);
            });
        }

        public int CreateTable<T>()
        {
            return RunNowWithWriteLock(() => (int)db.CreateTable<T>());
        }

        public int DropTable<T>()
        {
            return RunNowWithWriteLock(() => db.DropTable<T>());
        }

        private Task Run(Action action)
        {
            return Task.Run(action);
        }

        private Task<T> Run<T>(Func<T> action)
        {
            return Task.Run(action);
        }

        private T RunNowWithReadLock<T>(Func<T> action)
        {
            return RunNowWithWriteLock(action);
        }

        private void RunNowWithReadLock(Action action)
        {
            RunNowWithWriteLock(action);
        }

        private T RunNowWithWriteLock<T>(Func<T> action)
        {
            lock (Lock)
            {
                return action();
            }
        }
        private void RunNowWithWriteLock(Action action)
        {
            lock (Lock)
            {
                action();
            }
        }

        /// <summary>
        /// Vacuums the SQLite database.
        /// </summary>
        public void Vacuum()
        {
            RunNowWithWriteLock(() => db.Execute("VACUUM;"));
        }

        /// <summary>
        /// Inserts a single entity into the database.
        /// </summary>
        /// <remarks>If the primary key is autoincement, the value will be set on the entity</remarks>
        /// <typeparam name="T">The type of entity</typeparam>
        /// <param name="entity">The entity to insert</param>
        /// <returns><see cref="SQLite.SQLiteConnection.Insert(object)"/></returns>
        public int Insert<T>(T entity) where T : new()
        {
            return RunNowWithWriteLock(() => db.Insert(entity));
        }

        /// <summary>
        /// Inserts a list of entities into the database in a single transaction.
        /// </summary>
        /// <remarks>If the primary key is autoincement, the value will be set on the entity</remarks>
        /// <typeparam name="T">The type of entity</typeparam>
        /// <param name="entities">The entities to insert</param>
        /// <returns>The count of insertet rows</returns>
        public int InsertAll<T>(IEnumerable<T> entities) where T : new()
        {
            return RunNowWithWriteLock(() => {
                var res = 0;
                // Each insert runs in one transaction, so a failure rolls back the whole batch and
                // no partial count is returned.
                db.RunInTransaction(() => {
                    foreach (var entity in entities)
                    {
                        res += db.Insert(entity);
                    }
                });
                return res;
            });
        }

        /// <summary>
        /// Upserts a single entity into the database. If an entity already exist; 
        /// then the entity is updated, else it is inserted. This is done using the specified 
        /// primarry key selector.
        /// </summary>
        /// <remarks>If the primary key is autoincement, the value will be set on the entity</remarks>
        /// <typeparam name="T">The type of entity</typeparam>
        /// <param name="entities">The entity to upsert</param>
        /// <param name="primaryKeySelector">The primary key selector</param>
        /// <returns>The count of inserted or updated rows</returns>
        public int Upsert<T>(T entity, Func<T, object> primaryKeySelector) where T : new()
        {
            return UpsertAll(new [] {entity}, primaryKeySelector);
        }

        /// <summary>
        /// Upserts a list of entity into the database. If an entity already exist; 
        /// then the entity is updated, else it is inserted. This is done using the specified 
        /// primarry key selector.
        /// 
        /// The list is updated in a single transaction.
        /// </summary>
        /// <remarks>If the primary key is autoincement, the value will be set on the entity</remarks>
        /// <typeparam name="T">The type of entity</typeparam>
        /// <param name="entities">The entities to upsert</param>
        /// <param name="primaryKeySelector">The primary key selector</param>
        /// <returns>The count of inserted or updated rows</returns>
        public int UpsertAll<T>(IEnumerable<T> entities, Func<T, object> primaryKeySelector) where T : new()
        {
            return RunNowWithWriteLock(() => {
                var res = 0;
                db.RunInTransaction(() => {
                    foreach (var entity in entities)
                    {
                        // Existence is checked row by row inside the transaction; a null key
                        // selector result makes the Find come back empty, so the entity is
                        // inserted.
                        var x = db.Find<T>(primaryKeySelector(entity));
                        if (x != null)
                        { // exist
                            res += db.Update(entity);
                        }
                        else
                        { // else insert
                            res += db.Insert(entity);
                        }
                    }
                });
                return res;
            });
        }

        /// <summary>
        /// Updates a single entity into the database. The specific table must have a primary key.
        /// 
        /// If the entity do not already exist, then no update will happen.
        /// </summary>
        /// <typeparam name="T">The type of entity</typeparam>
        /// <param name="entity">The entity to update</param>
        /// <returns><see cref="SQLite.SQLiteConnection.Update(object)"/></returns>
        public int Update<T>(T entity) where T : new()
        {
            return RunNowWithWriteLock(() => db.Update(entity));
        }

        /// <summary>
        /// Updates a list of entities into the database. The specific table must have a primary key.
        /// 
        /// If one more more entity in the list do not already exist, then no update will happen for that entity.
        /// 
        /// The list is updated in a single transaction.
        /// </summary>
        /// <typeparam name="T">The type of entity</typeparam>
        /// <param name="entities">The entities to update</param>
        /// <returns><see cref="SQLite.SQLiteConnection.UpdateAll(System.Collections.Generic.IEnumerable{object}, bool)"/></returns>
        public int UpdateAll<T>(IEnumerable<T> entities) where T : new()
        {
            return RunNowWithWriteLock(() => {
                var res = 0;
                db.RunInTransaction(() => {
                    res += db.UpdateAll(entities);
                });
                return res;
            });
        }

        /// <summary>
        /// Select all entities from the specified table
        /// </summary>
        /// <typeparam name="T">The type of table to select from</typeparam>
        /// <returns>All entities</returns>
        public List<T> All<T>()where T : new()
        {
            return RunNowWithReadLock(TableToList<T>);
        }

        private List<T> TableToList<T>() where T : new() {
            return db.Table<T>().ToList();
        }

        /// <summary>
        /// Find a single entity by it's primary key
        /// </summary>
        /// <typeparam name="T">The type of the entity</typeparam>
        /// <param name="pk">The primary key</param>
        /// <returns>The entity or null</returns>
        public T FindByPrimaryKey<T>(object pk) where T : new()
        {
            return RunNowWithReadLock(() => db.Find<T>(pk));
        }

        /// <summary>
        /// Find a single entity
        /// </summary>
        /// <typeparam name="T">The type of the entity</typeparam>
        /// <param name="predicate">The predicate the entity must match</param>
        /// <returns>The entity or null</returns>
        public T FindOne<T>(Expression<Func<T, bool>> predicate)where T : new()
        {
            return RunNowWithReadLock(() => db.Find<T>(predicate));
        }

        /// <summary>
        /// Queries the specified table with a custom select
        /// </summary>
        /// <typeparam name="T">The table to query</typeparam>
        /// <param name="query">The select statement.</param>
        /// <param name="args">Arguments for the query</param>
        /// <returns>The results or an empty list if nothing is found</returns>
        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            return RunNowWithReadLock(() => db.Query<T>(query, args));
        }

        /// <summary>
        /// Queries the specified table with a complete select
        /// </summary>
        /// <remarks>
        /// The select must be starts with the from, then the where clasuse. 
        /// </remarks>
        /// <example>
        /// .Query&lt;Customer&gt;(customers => customers.OrderBy(c => c.Name).Skip(30).Take(10))
        /// </example>
        /// <typeparam name="T">The table to query</typeparam>
        /// <param name="action">A full select</param>
        /// <returns>The results or an empty list if nothing is found</returns>
        public List<T> Query<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new()
        {
            // ToList runs the query while the lock is held; a lazy result read later would run
            // outside the lock.
            return RunNowWithReadLock(() => action(db.Table<T>()).ToList());
        }

        /// <summary>
        /// Clears the table.
        /// </summary>
        /// <typeparam name="T">The table to clear</typeparam>
        public void ClearTable<T>() where T : new()
        {
                RunNowWithWriteLock(()=>db.DeleteAll<T>());
        }

        /// <summary>
        /// Deletes entities in the specified table. The delete delegate function recides entities to delete 
        /// based on the entities in the database.
        /// </summary>
        /// <typeparam name="T">The type of table</typeparam>
        /// <param name="action">The delegate for left in the select</param>
        /// <returns>The count of deleted rows</returns>
        public int Delete<T>(Func<TableQuery<T>, IEnumerable<T>> action)where T : new()
        {
            return RunNowWithWriteLock(() => {
                // The selected rows are deleted by primary key, inside the same lock and
                // transaction.
                var entities = action(db.Table<T>());
                return Delete(entities);
            });
        }

        /// <summary>
        /// Deletes specified entity. The table must current have a primary key.
        /// 
        /// If the table do not already exist, then no update will happen.
        /// </summary>
        /// <typeparam name="T">The type of entity</typeparam>
        /// <param name="entity">The entites to delete</param>
        /// <returns>The count of deleted rows</returns>
        public int Delete<T>(T entity) where T : new()
        {
            return RunNowWithWriteLock(() => db.Delete(entity));
        }

        /// <summary>
        /// Deletes specified entities. The table must current have a primary key.
        /// 
        /// If a entity do not already exist, then no update will happen for that entity.
        /// </summary>
        /// <typeparam name="T">The type of entity</typeparam>
        /// <param name="entities">The entity to delete</param>
        /// <returns>The count of deleted rows</returns>
        public int Delete<T>(IEnumerable<T> entities) where T : new()
        {
            return RunNowWithWriteLock(() => {
                var res = 0;
                db.RunInTransaction(() => {
                    foreach (var entity in entities)
                    {
                        res += db.Delete(entity);
                    }
                });
                return res;
            });
        }

        /// <summary>
        /// Resets the autonumber for the provided table if the table doesn't currently hold any entries
        /// </summary>
        public void ResetAutonumberIfTableIsEmpty<T>() where T : new()
        {
            RunNowWithWriteLock(() => {
                // Only the AUTOINCREMENT counter in sqlite_sequence is cleared, and only when the
                // table is empty, so new ids start again from 1.
                var count = db.Table<T>().Count();
                if (count == 0)
                {
                    var tableName = db.GetMapping<T>().TableName;
                    db.Execute("DELETE FROM sqlite_sequence WHERE name=?", tableName);
                }
            });
        }
        #endregion
    }
}
