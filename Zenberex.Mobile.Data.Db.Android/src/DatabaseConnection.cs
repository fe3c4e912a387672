/*
 * Wraps one sqlite-net connection so that every call goes through a single monitor, which makes
 * all reads and writes run one at a time. Each operation has a synchronous form that takes the
 * lock and an Async form that runs the synchronous form on the thread pool, so async calls take
 * the same lock on a worker thread. Batch inserts, upserts, deletes and updates each run inside
 * one sqlite-net transaction per call and return the summed row counts. Sync and Async both return
 * this same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;

namespace Zenberex.Mobile.Data.Db
{
    public class DatabaseConnection : ISQDatabase, ISQDatabaseSynchronous, ISQDatabaseBasic
    {
        /// <summary>
        /// This is the single monitor for the connection. C# locks are re-entrant, so a locked
        /// method may call another locked method on the same thread, as CreateMultiColumnIndexImpl
        /// and the query form of Delete both do.
        /// </summary>
        private readonly object Lock = new object();
        private readonly SqlDatabaseConnection db;

        /// <summary>
        /// Both views return this object; they only narrow the interface a caller sees.
        /// </summary>
        public ISQDatabaseSynchronous Sync { get { return this; } }
        public ISQDatabase Async { get { return this; } }

        public DatabaseConnection(SqlDatabaseConnection connection)
        {
            this.db = connection;
        }

        #region Locking and Running methods

        public Task VacuumAsync()
        {
            return Run(Vacuum);
        }

        public Task SetAutoVacuumToIncrementalTask()
        {
            return Run(() => SetAutoVacuumToIncremental());
        }

        public void SetAutoVacuumToIncremental()
        {
            // auto_vacuum 2 means incremental; on a database that already has tables, SQLite
            // applies the change only after a VACUUM.
            RunNowWithWriteLock(() => db.Execute("PRAGMA auto_vacuum = 2"));
        }

        public void SetAutoVacuumToFull()
        {
            RunNowWithWriteLock(() => db.Execute("PRAGMA auto_vacuum = 1"));
        }

        public void SetAutoVacuumToNone()
        {
            RunNowWithWriteLock(() => db.Execute("PRAGMA auto_vacuum = 0"));
        }

        public void CreateIndex<T>(Expression<Func<T, object>> property, bool unique = false)
        {
            RunNowWithWriteLock(() => db.CreateIndex(property, unique));
        }

        /// <summary>
        /// A single column goes through sqlite-net's own CreateIndex, while several columns build
        /// the statement here. For example, table "Orders" with columns "A" and "B" and unique true
        /// gives the index "Orders_A_B" and: create unique index if not exists "Orders_A_B" on
        /// "Orders"("A", "B"). Because of "if not exists", a repeated call creates nothing.
        /// </summary>
        public int CreateIndex(string tableName, string[] columnNames, bool unique = false)
        {
            return this.RunNowWithWriteLock(() =>
            {
                if (columnNames.Length == 1)
                {
                    return db.CreateIndex(tableName, columnNames[0], unique);
                }

                var indexName = tableName + "_" + string.Join("_", columnNames.Select(columnName => columnName.Replace("\",\"", "_")));
                var columnSql = string.Join(", ", columnNames.Select(c => '"' + c + '"'));
                var sql = string.Format("create {2} index if not exists \"{3}\" on \"{0}\"({1})", tableName, columnSql, unique ? "unique" : "", indexName);
                return db.Execute(sql);
            });
        }

        public int CreateMultiColumnIndex<T>(params Expression<Func<T, object>>[] properties)
        {
            return this.CreateMultiColumnIndexImpl(false, properties);
        }

        public int CreateUniqueMultiColumnIndex<T>(params Expression<Func<T, object>>[] properties)
        {
            return this.CreateMultiColumnIndexImpl(true, properties);
        }

        /// <summary>
        /// Maps each lambda to its column through the sqlite-net mapping for T, then builds the
        /// index from the table and column names.
        /// </summary>
        private int CreateMultiColumnIndexImpl<T>(bool unique, params Expression<Func<T, object>>[] properties)
        {
            return this.RunNowWithWriteLock(() =>
            {
                var mapping = this.db.GetMapping<T>();

                var columns = new List<string>();

                foreach (var property in properties)
                {
                    MemberExpression body;
                    // A value-type property is boxed to object in the lambda, so its body is a
                    // Convert node wrapping the member access.
                    if (property.Body.NodeType == ExpressionType.Convert)
                    {
                        body = ((UnaryExpression)property.Body).Operand as MemberExpression;
                    }
                    else
                    {
                        body = property.Body as MemberExpression;
                    }

                    // A lambda whose body is not a member access leaves body null, which the
                    // check below reports.
                    var propertyInfo = body?.Member as PropertyInfo;

                    if (propertyInfo == null)
                    {
                        throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
                    }

                    var propertyName = propertyInfo.Name;
                    // Uses the mapped column name, which differs from the property name when a
                    // Column attribute renames it.
                    var propertyColumnName = mapping.FindColumnWithPropertyName(propertyName).Name;
                    columns.Add(propertyColumnName);
                }

                // Calls the locked CreateIndex while this method already holds the lock, which the
                // re-entrant monitor allows.
                return CreateIndex(mapping.TableName, columns.ToArray(), unique);
            });
        }

        public int CreateTable<T>()
        {
            return this.RunNowWithWriteLock(() => (int)db.CreateTable<T>());
        }

        public int DropTable<T>()
        {
            return this.RunNowWithWriteLock(() => db.DropTable<T>());
        }

        /// <summary>
        /// These thread-pool wrappers take no lock themselves; the synchronous method they run
        /// does.
        /// </summary>
        private Task Run(Action action)
        {
            return Task.Run(action);
        }

        private Task<T> Run<T>(Func<T> action)
        {
            return Task.Run(action);
        }

        /// <summary>
        /// Reads take the same exclusive lock as writes, so a long query blocks every writer and
        /// every other reader.
        /// </summary>
        private T RunNowWithReadLock<T>(Func<T> action)
        {
            return RunNowWithWriteLock(action); // in case we ever switch to NET 4.5: Transactions aren't thread-safe anyway, so we can't really do ReadLock
        }

        private void RunNowWithReadLock(Action action)
        {
            RunNowWithWriteLock(action); // in case we ever switch to NET 4.5: Transactions aren't thread-safe anyway, so we can't really do ReadLock
        }

        private T RunNowWithWriteLock<T>(Func<T> action)
        {
            // Transactions aren't thread-safe, so make sure that only one thread is running a transaction
            lock (Lock)
            {
                return action();
            }
        }

        private void RunNowWithWriteLock(Action action)
        {
            // Transactions aren't thread-safe, so make sure that only one thread is running a transaction
            lock (Lock)
            {
                action();
            }
        }

        #endregion
        #region Direct database calls

        public void Vacuum()
        {
            // VACUUM rebuilds the whole file to reclaim free pages, and the lock is held for the
            // full rebuild.
            this.RunNowWithWriteLock(() => db.Execute("VACUUM;"));
        }
        #endregion
        #region Insert/Update methods

        public Task<int> InsertAsync<T>(T entity) where T : new()
        {
            return this.Run(() => this.Insert(entity));
        }

        public int Insert<T>(T entity) where T : new()
        {
            return this.RunNowWithWriteLock(() => db.Insert(entity));
        }

        public Task<int> InsertAllAsync<T>(IEnumerable<T> entities) where T : new()
        {
            return this.Run(() => this.InsertAll(entities));
        }

        public int InsertAll<T>(IEnumerable<T> entities) where T : new()
        {
            return this.RunNowWithWriteLock(
                () =>
                {
                    var res = 0;
                    // sqlite-net rolls the transaction back and rethrows if any insert fails, so
                    // either all entities are stored or none are; res counts the inserted rows.
                    db.RunInTransaction(() =>
                    {
                        foreach (var e in entities)
                        {
                            res += this.db.Insert(e);
                        }
                    });

                    return res;
                });
        }

        public Task<int> UpsertAsync<T>(T entity, Func<T, object> primaryKeySelector) where T : new()
        {
            return this.UpsertAllAsync(new[] { entity }, primaryKeySelector);
        }

        public int Upsert<T>(T entity, Func<T, object> primaryKeySelector) where T : new()
        {
            return this.UpsertAll(new[] { entity }, primaryKeySelector);
        }

        public Task<int> UpsertAllAsync<T>(IEnumerable<T> entities, Func<T, object> primaryKeySelector)
            where T : new()
        {
            return this.Run(() => this.UpsertAll(entities, primaryKeySelector));
        }

        public int UpsertAll<T>(IEnumerable<T> entities, Func<T, object> primaryKeySelector) where T : new()
        {
            return this.RunNowWithWriteLock(
                () =>
                {
                    var res = 0;
                    db.RunInTransaction(() =>
                    {
                        // instead of using db.InsertAll, we use insert to enable upsert with sqlite < 3.24
                        // which does not support the on conflict in a batch
                        foreach (var e in entities)
                        {
                            // The selector must return the key that sqlite-net's Find expects for
                            // T, such as e => e.Id; one lookup per entity decides between update
                            // and insert.
                            var original = db.Find<T>(primaryKeySelector(e));

                            if (original != null)
                            {
                                // res adds the rows changed, so updating two existing entities and
                                // inserting one new one returns 3 when each statement affects one
                                // row.
                                res += db.Update(e);
                                continue;
                            }

                            res += db.Insert(e);
                        }
                    });

                    return res;
                });
        }

        public Task<int> UpdateAsync<T>(T entity) where T : new()
        {
            return this.Run(() => this.Update(entity));
        }

        public int Update<T>(T entity) where T : new()
        {
            return this.RunNowWithWriteLock(() => db.Update(entity));
        }

        public Task<int> UpdateAllAsync<T>(IEnumerable<T> entities) where T : new()
        {
            return this.Run(() => this.UpdateAll(entities));
        }

        public int UpdateAll<T>(IEnumerable<T> entities) where T : new()
        {
            return this.RunNowWithWriteLock(
                () =>
                {
                    var res = 0;
                    db.RunInTransaction(() =>
                    {
                        // The whole entity list is passed to sqlite-net's UpdateAll within this
                        // transaction.
                        res += db.UpdateAll(entities);
                    });
                    return res;
                });
        }
        #endregion

        #region Get methods

        public Task<List<T>> AllAsync<T>() where T : new()
        {
            return this.Run(() => this.All<T>());
        }

        public List<T> All<T>() where T : new()
        {
            // Every row of T's table is read into a list while the lock is held.
            return this.RunNowWithReadLock(this.GetAll<T>);
        }

        private List<T> GetAll<T>() where T : new()
        {
            return this.db.Table<T>().ToList();
        }

        public Task<T> FindByPrimaryKeyAsync<T>(object pk) where T : new()
        {
            return this.Run(() => this.FindByPrimaryKey<T>(pk));
        }

        public T FindByPrimaryKey<T>(object pk) where T : new()
        {
            return this.RunNowWithReadLock(() => db.Find<T>(pk));
        }

        public Task<T> FindOneAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            return Task.Run(() => FindOne(predicate));
        }

        public T FindOne<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            return this.RunNowWithReadLock(() => db.Find(predicate));
        }

        public Task<List<T>> QueryAsync<T>(string query, params object[] args) where T : new()
        {
            return this.Run(() => this.Query<T>(query, args));
        }

        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            // The ? placeholders in the query are bound to args in order.
            return this.RunNowWithReadLock(() => db.Query<T>(query, args));
        }

        public Task<List<T>> QueryAsync<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new()
        {
            return this.Run(() => this.Query(action));
        }

        public List<T> Query<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new()
        {
            // The query is built on the table and materialized with ToList while the lock is held,
            // so no deferred enumeration runs outside it.
            return this.RunNowWithReadLock(() => action.Invoke(db.Table<T>()).ToList());
        }

        #endregion
        #region Delete methods

        public Task ClearTableAsync<T>() where T : new()
        {
            return Run(() => this.ClearTable<T>());
        }

        public void ClearTable<T>() where T : new()
        {
            this.RunNowWithWriteLock(() =>
            {
                // The row count from DeleteAll is discarded.
                return db.DeleteAll<T>();
            });
        }

        public Task<int> DeleteAsync<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new()
        {
            return this.Run(() => this.Delete(action));
        }

        public int Delete<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new()
        {
            return this.RunNowWithWriteLock(() =>
            {
                // The selected rows go to the IEnumerable overload, which deletes them one by one
                // in a single transaction; the query is enumerated there, while this thread
                // re-enters the lock.
                var entities = action.Invoke(db.Table<T>());
                return this.Delete(entities);
            });
        }

        public Task<int> DeleteAsync<T>(T entity) where T : new()
        {
            return this.Run(() => this.Delete(entity));
        }

        public int Delete<T>(T entity) where T : new()
        {
            return this.RunNowWithWriteLock(() => db.Delete(entity));
        }

        public Task<int> DeleteAsync<T>(IEnumerable<T> entities) where T : new()
        {
            return this.Run(() => this.Delete(entities));
        }

        public int Delete<T>(IEnumerable<T> entities) where T : new()
        {
            return this.RunNowWithWriteLock(() =>
            {
                var res = 0;
                db.RunInTransaction(() =>
                {
                    foreach (var item in entities)
                    {
                        // Each delete goes by the entity's primary key, and res counts the removed
                        // rows.
                        res += db.Delete(item);
                    }
                });

                return res;
            });
        }

        public Task ResetAutonumberIfTableIsEmptyAsync<T>() where T : new()
        {
            return Run(() => this.ResetAutonumberIfTableIsEmpty<T>());
        }

        public void ResetAutonumberIfTableIsEmpty<T>() where T : new()
        {
            this.RunNowWithWriteLock(() =>
            {
                // Counting first keeps the counter when rows remain; only an empty table has its
                // sequence reset.
                var recordsInTable = db.Table<T>().Count();
                if (recordsInTable == 0)
                {
                    var mapping = db.GetMapping<T>();
                    var tableName = mapping.TableName;
                    // sqlite_sequence holds the last AUTOINCREMENT value for each table, so
                    // removing this table's row makes the next insert start again from 1.
                    db.Execute("DELETE FROM sqlite_sequence WHERE name=?", tableName);
                }
            });
        }

        #endregion
    }
}
