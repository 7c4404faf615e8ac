using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

using AlsaLix.Classes;

namespace AlsaLix.Services
{
    /// <summary>
    /// A connection to the app's database file in the local data folder; the tables of the stored
    /// types are created on opening.
    /// </summary>
    public class DataAccess : IDisposable
    {
        #region Atributos

        private SQLiteConnection connection;

        #endregion

        #region Constructors

        public DataAccess()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            connection = new SQLiteConnection(Path.Combine(folder, "AlsaLix.db3"));
            connection.CreateTable<UserRequest>();
            connection.CreateTable<TokenService>();
        }

        #endregion

        #region Metodos

        public void Insert<T>(T model)
        {
            connection.Insert(model);
        }

        public void Update<T>(T model)
        {
            connection.Update(model);
        }

        public void Delete<T>(T model)
        {
            connection.Delete(model);
        }

        /// <summary>
        /// No stored type has children, so withChildren changes nothing.
        /// </summary>
        public T First<T>(bool withChildren) where T : class
        {
            return GetList<T>(withChildren).FirstOrDefault();
        }

        public IEnumerable<T> GetList<T>(bool withChildren) where T : class
        {
            var map = connection.GetMapping(typeof(T));
            return connection.Query(map, string.Format("select * from \"{0}\"", map.TableName)).Cast<T>();
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        #endregion
    }
}
