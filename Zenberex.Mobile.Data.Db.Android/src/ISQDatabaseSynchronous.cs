/*
 * Declares the blocking counterpart of ISQDatabase, with one method of the same name minus the
 * Async suffix for each of its data operations, returning plain values or void instead of Tasks.
 * Both interfaces inherit ISQDatabaseBasic, so table creation, indexes and auto-vacuum settings
 * are reachable from either side.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SQLite;

namespace Zenberex.Mobile.Data.Db
{
    /// <summary>
    /// Contains all SQLite/LINQ database transactions
    /// </summary>
    public interface ISQDatabaseSynchronous : ISQDatabaseBasic
    {
        /// <summary>
        /// Asynchronous tasks
        /// </summary>
        ISQDatabase Async { get; }

        /// <summary>
        /// The new() constraint on these generic methods requires each table type to have a public
        /// parameterless constructor.
        /// </summary>
        void ClearTable<T>() where T: new();

        void ResetAutonumberIfTableIsEmpty<T>() where T: new();

        void Vacuum();

        List<T> Query<T>(string query, params object[] args) where T : new();

        List<T> Query<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new();

        int Insert<T>(T entity) where T : new();

        int InsertAll<T>(IEnumerable<T> entities) where T : new();

        int Update<T>(T entity) where T : new();

        int UpdateAll<T>(IEnumerable<T> entities) where T : new();

        /// <summary>
        /// Insert or update
        /// </summary>
        /// <typeparam name="T">Entity Type</typeparam>
        int Upsert<T>(T entity, Func<T, object> primaryKeySelector) where T : new();

        int UpsertAll<T>(IEnumerable<T> entities, Func<T, object> primaryKeySelector) where T : new();

        int Delete<T>(T entity) where T : new();

        int Delete<T>(IEnumerable<T> entities) where T : new();

        /// <summary>
        /// The delegate is given a TableQuery of T and returns the entities, letting the caller
        /// pick them with a LINQ filter.
        /// </summary>
        int Delete<T>(Func<TableQuery<T>, IEnumerable<T>> action) where T : new();

        List<T> All<T>() where T : new();

        T FindByPrimaryKey<T>(object pk) where T : new();

        T FindOne<T>(Expression<Func<T, bool>> predicate) where T : new();
    }
}
