using Microsoft.Data.Sqlite;
using System;
using System.Threading;

namespace quant.Utils
{
    /// <summary>
    /// 保存在本地SQLite文件中的键值数据和接口缓存。读写失败时按没有缓存处理。
    /// </summary>
    static class SQLiteCache
    {
        private static readonly string dbPath = DataStorage.BasePath + "\\cache.db";    // 缓存文件路径
        private const string KEY_VALUE_TABLE = "key_value";   // 键值数据
        private const string API_CACHE_TABLE = "api_cache";   // 接口缓存
        private static readonly string connectionString = new SqliteConnectionStringBuilder { DataSource = dbPath }.ToString();
        private static readonly object dbLock = new object();

        static SQLiteCache()
        {
            try
            {
                SQLitePCL.Batteries_V2.Init();
            }
            catch { }
            Execute(connection =>
            {
                foreach (string table in new string[] { KEY_VALUE_TABLE, API_CACHE_TABLE })
                {
                    SqliteCommand command = connection.CreateCommand();
                    command.CommandText = "CREATE TABLE IF NOT EXISTS " + table + " (key TEXT PRIMARY KEY, value TEXT)";
                    command.ExecuteNonQuery();
                }
                return null;
            });
        }

        public static string GetKeyValueDataString(string key)
        {
            return GetString(KEY_VALUE_TABLE, key);
        }

        public static void SetKeyValueDataString(string key, string value)
        {
            SetString(KEY_VALUE_TABLE, key, value);
        }

        public static string GetApiCacheString(string key)
        {
            return GetString(API_CACHE_TABLE, key);
        }

        public static void SetApiCacheString(string key, string value)
        {
            SetString(API_CACHE_TABLE, key, value);
        }

        public static void RemoveApiCacheString(string key)
        {
            Execute(connection =>
            {
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "DELETE FROM " + API_CACHE_TABLE + " WHERE key = $key";
                command.Parameters.AddWithValue("$key", key);
                return command.ExecuteNonQuery();
            });
        }

        // 接口缓存的大小，以byte为单位
        public static long GetApiCacheBytes()
        {
            object size = Execute(connection =>
            {
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT IFNULL(SUM(LENGTH(CAST(key AS BLOB)) + LENGTH(CAST(value AS BLOB))), 0) FROM " + API_CACHE_TABLE;
                return command.ExecuteScalar();
            });
            return size == null ? 0 : Convert.ToInt64(size);
        }

        // 清空接口缓存
        public static void ClearApiCache()
        {
            Execute(connection =>
            {
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "DELETE FROM " + API_CACHE_TABLE;
                command.ExecuteNonQuery();
                command.CommandText = "VACUUM";
                return command.ExecuteNonQuery();
            });
        }

        // 清空接口缓存，异步
        public static void ClearApiCacheAsync(Action callback)
        {
            new Thread(() =>
            {
                ClearApiCache();
                if (callback != null) { callback(); }
            }).Start();
        }

        private static string GetString(string table, string key)
        {
            return Execute(connection =>
            {
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT value FROM " + table + " WHERE key = $key";
                command.Parameters.AddWithValue("$key", key);
                return command.ExecuteScalar();
            }) as string;
        }

        private static void SetString(string table, string key, string value)
        {
            Execute(connection =>
            {
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "INSERT OR REPLACE INTO " + table + " (key, value) VALUES ($key, $value)";
                command.Parameters.AddWithValue("$key", key);
                command.Parameters.AddWithValue("$value", (object)value ?? DBNull.Value);
                return command.ExecuteNonQuery();
            });
        }

        private static object Execute(Func<SqliteConnection, object> action)
        {
            lock (dbLock)
            {
                try
                {
                    using (SqliteConnection connection = new SqliteConnection(connectionString))
                    {
                        connection.Open();
                        return action(connection);
                    }
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
