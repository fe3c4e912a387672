/*
 * Declares the asynchronous side of a SQLite data store: each data operation returns a Task, and
 * the table, index and auto-vacuum members come from ISQDatabaseBasic. The Sync property leads to
 * ISQDatabaseSynchronous, whose Async property leads back here, so a caller holding either side
 * can switch between awaited and blocking calls.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace Zenberex.Mobile.Data.Db
{
    public interface ISQDatabase: ISQDatabaseBasic
    {
        /// <summary>
        /// Synchronous methods
        /// </summary>
        ISQDatabaseSynchronous Sync { get; }

        Task ClearTableAsync<T>() where T: new();

        Task ResetAutonumberIfTableIsEmptyAsync<T>() where T: new();

        Task VacuumAsync();

        Task<List<T>> QueryAsync<T>(string query, params object[] args) where T : new();

        /// <summary>
        /// The delegate receives the table as a TableQuery of T, so the caller can compose Where,
        /// OrderBy and similar LINQ steps on it.
        /// </summary>
        Task<List<T>> QueryAsync<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new();

        Task<int> InsertAsync<T>(T entity) where T : new();

        Task<int> InsertAllAsync<T>(IEnumerable<T> entities) where T : new();

        Task<int> UpdateAsync<T>(T entity) where T : new();

        Task<int> UpdateAllAsync<T>(IEnumerable<T> entities) where T : new();

        /// <summary>
        /// primaryKeySelector maps an entity to its primary key value, returned as object.
        /// </summary>
        Task<int> UpsertAsync<T>(T entity, Func<T, object> primaryKeySelector) where T : new();

        Task<int> UpsertAllAsync<T>(IEnumerable<T> entities, Func<T, object> primaryKeySelector) where T : new();

        Task<int> DeleteAsync<T>(T entity) where T : new();

        Task<int> DeleteAsync<T>(IEnumerable<T> entities) where T : new();

        Task<int> DeleteAsync<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new();

        Task<List<T>> AllAsync<T>() where T : new();

        Task<T> FindByPrimaryKeyAsync<T>(object pk) where T : new();

        Task<T> FindOneAsync<T>(Expression<Func<T, bool>> predicate) where T : new();
    }
}
