using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SQLite;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {

    /// <summary>
    /// This class is a default implementation of IAbsBspfDao for tables.<br />
    /// To make DAO for tables, an extension from this class is recommended.
    /// </summary>
    /// <typeparam name="T">Any classes implemented from AbsBspfEntity</typeparam>
    public abstract class AbsBspfDaoImpl<T> : IAbsBspfDao<T> where T : AbsBspfEntity {

        /// <summary>
        /// Shared by every call on this dao, and never replaced after construction, so all
        /// operations run against the connection given here.
        /// </summary>
        public readonly SQLiteConnection Connection;

        public AbsBspfDaoImpl(SQLiteConnection conn) {
            // A null connection fails here rather than at the first query.
            if (conn == null) throw new ArgumentException("Conn must not be null.");
            this.Connection = conn;
        }

        /// <summary>
        /// Insert <see paramref="entity" />.<br />
        /// <br />
        /// Some properties of the entity will be initialized: Id (zero), CreatedAt (now), UpdatedAt (now) and ApiLog (null).<br />
        /// </summary>
        /// <param name="entity">Entity object</param>
        /// <returns>Number of entities created on the database</returns>
        public virtual int Insert(T entity) {
            // A null entity is a no-op returning zero, not an error.
            if (entity == null) return 0;
            // Must run before the insert so Id, CreatedAt, UpdatedAt and ApiLog are reset as the
            // summary states.
            entity.PrepareForInserting();
            return Connection.Insert(entity);
        }

        /// <summary>
        /// Insert all <see paramref="entities" />.<br />
        /// <br />
        /// Some properties of the each entity will be initialized: Id (zero), CreatedAt (now), UpdatedAt (now) and ApiLog (null).
        /// </summary>
        /// <param name="entities">Entity object list</param>
        /// <returns>Number of entities created on the database</returns>
        public int InsertAll(IEnumerable<T> entities) {
            if (entities == null) return 0;
            // Every element is prepared before any row is written; a null element throws here
            // before the database is touched.
            foreach (var entity in entities) {
                entity.PrepareForInserting();
            }
            return Connection.InsertAll(entities);
        }

        /// <summary>
        /// Update <see paramref="entity" />.<br />
        /// <br />
        /// Some properties of the entity will be initialized: UpdatedAt (now) and ApiLog (null).
        /// </summary>
        /// <param name="entity">Entity object</param>
        /// <returns>Number of entities updated on the database</returns>
        public virtual int Update(T entity) {
            // A null entity returns zero, matching Insert.
            if (entity == null) return 0;
            entity.PrepareForUpdating();
            return Connection.Update(entity);
        }

        /// <summary>
        /// Update all <see paramref="entities" />.<br />
        /// <br />
        /// Some properties of the each entity will be initialized: UpdatedAt (now) and ApiLog (null).
        /// </summary>
        /// <param name="entities">Entity object list</param>
        /// <returns>Number of entities updated on the database</returns>
        public virtual int UpdateAll(IEnumerable<T> entities) {
            if (entities == null) return 0;
            // Each entity is prepared before the batch update so all rows get fresh UpdatedAt and
            // a null ApiLog.
            foreach (var entity in entities) {
                entity.PrepareForUpdating();
            }
            return Connection.UpdateAll(entities);
        }

        /// <summary>
        /// Insert or Update <see paramref="entity" />.<br />
        /// <br />
        /// !! Warning: This method may have performance overhead. !!
        /// It is better to implement a specific method for this.
        /// </summary>
        /// <param name="entity">Entity object</param>
        /// <returns>Number of entities created/updated on the database</returns>
        public virtual int InsertOrUpdate(T entity) {
            if (entity == null) return 0;
            // An Id of zero or below means the row was never stored, so it goes to Insert; any
            // positive Id goes to Update even if no such row exists.
            if (entity.Id <= 0)
                return Insert(entity);
            else
                return Update(entity);
        }

        /// <summary>
        /// Delete an entity by <see paramref="pk" />.
        /// </summary>
        /// <param name="pk">Primary key</param>
        /// <returns>Number of entities deleted on the database</returns>
        public virtual int DeleteByKey(int pk) {
            // Returns zero when no row has this key.
            return Connection.Delete<T>(pk);
        }

        /// <summary>
        /// Delete an entity.
        /// </summary>
        /// <param name="entity">Entity object</param>
        /// <returns>Number of entities deleted on the database</returns>
        public virtual int Delete(T entity) {
            if (entity == null)
                return 0;
            else
                return DeleteByKey(entity.Id);
        }

        /// <summary>
        /// Delete entities.
        /// </summary>
        /// <param name="entities">Entity object list</param>
        /// <returns>Number of entities deleted on the database</returns>
        public virtual int DeleteAll(IEnumerable<T> entities) {
            if (entities == null) return 0;
            // Sums the rows deleted per entity, so entities whose Id matches no row add zero; a
            // null element throws.
            int result = 0;
            foreach (var entity in entities) {
                result += DeleteByKey(entity.Id);
            }
            return result;
        }

        /// <summary>
        /// Query entities by raw sql.
        /// </summary>
        /// <param name="query">Query string must be 'SELECT * FROM <table_name> WHERE ...'</param>
        /// <param name="ps">Query params to embed</param>
        /// <returns>Entity list</returns>
        public virtual List<T> ExecuteRawQuery(string query, params object[] ps) {
            // Parameters are bound by the command, not spliced into the text, so values in ps need
            // no escaping.
            SQLiteCommand cmd = Connection.CreateCommand(query, ps);
            return cmd.ExecuteQuery<T>();
        }

        /// <summary>
        /// Execute any non queries such as 'INSERT', 'UPDATE', 'DELETE'.
        /// </summary>
        /// <param name="query">Query string must be 'INSERT', 'UPDATE', 'DELETE'</param>
        /// <param name="ps">Query params to embed</param>
        /// <returns>Number of affected rows</returns>
        public virtual int ExecuteNonQuery(string query, params object[] ps) {
            SQLiteCommand cmd = Connection.CreateCommand(query, ps);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Get entity by <see paramref="pk" />.
        /// </summary>
        /// <param name="pk">Primary key</param>
        /// <returns>Entity object</returns>
        public virtual T GetByKey(int pk) {
            // Returns null when no row has this key.
            return Query().Where(x => x.Id == pk).FirstOrDefault();
        }

        /// <summary>
        /// Create a query for the entities in this dao.
        /// </summary>
        /// <returns>Table query</returns>
        public abstract TableQuery<T> Query();
    }
}
