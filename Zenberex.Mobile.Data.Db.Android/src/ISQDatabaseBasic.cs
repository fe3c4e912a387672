using System;
using System.Linq.Expressions;
using SQLite;
using System.Threading.Tasks;

namespace Zenberex.Mobile.Data.Db
{
    /// <summary>
    /// Operations shared by the blocking and task forms, mainly table structure and auto-vacuum
    /// settings.
    /// </summary>
    public interface ISQDatabaseBasic
    {
        /// <summary>
        /// Task version to enable incremental auto vacuum for current database.
        /// </summary>
        Task SetAutoVacuumToIncrementalTask();

        /// <summary>
        /// Synchronous method to enable incremental auto vacuum for current database.
        /// </summary>
        void SetAutoVacuumToIncremental();

        /// <summary>
        /// Synchronous method to set auto vacuum to full for current database.
        /// </summary>
        void SetAutoVacuumToFull();

        /// <summary>
        /// Synchronous method to set auto vacuum to none for current database.
        /// </summary>
        void SetAutoVacuumToNone();

        /// <summary>
        /// Create a new table in current database.
        /// </summary>
        /// <typeparam name="T">Table class</typeparam>
        int CreateTable<T>();

        /// <summary>
        /// Drop the table in current database.
        /// </summary>
        int DropTable<T>();

        /// <summary>
        /// Builds one index over all the given properties; their order in the array gives the
        /// column order of the index.
        /// </summary>
        int CreateMultiColumnIndex<T>(params Expression<Func<T, object>>[] properties);

        /// <summary>
        /// Same as CreateMultiColumnIndex, but the combined column values must be unique across
        /// rows.
        /// </summary>
        int CreateUniqueMultiColumnIndex<T>(params Expression<Func<T, object>>[] properties);

        /// <summary>
        /// Single-column index; unique defaults to false, so duplicate values are allowed unless
        /// asked otherwise.
        /// </summary>
        void CreateIndex<T>(Expression<Func<T, object>> property, bool unique = false);
     }
}
