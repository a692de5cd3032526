/*
 * Keeps one shared SQLite connection to a database file in the app's Personal folder and offers
 * get, list, save and delete calls for four tables. Each public call goes through a generic helper
 * that takes the static lock before it reaches the connection, so the connection and its path are
 * only read or replaced under that lock. The connection is opened lazily on first use. It is
 * opened again, with its tables created, when the folder path changes or the file is gone. A save
 * chooses between insert and update by Id, plus a per-table rule that decides whether the stored
 * row is the same entity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using Callavio.BL;
using Callavio.BL.Contracts;

namespace Callavio.DAL
{
    public static class DataBaseRepository
    {
        private const string DataBaseName = "Callavio.db3";

        // timers and services call in from other threads: every call holds this lock
        private static readonly object Locker = new object();
        /// <summary>
        /// Shared connection. It is read and replaced only by GetConnection, which callers reach
        /// under Locker.
        /// </summary>
        private static SQLiteConnection Connection;
        /// <summary>
        /// The path Connection was opened on, compared with the current path to tell when to
        /// reopen.
        /// </summary>
        private static string ConnectionPath;

        //#############################################################
        // CONNECTION
        //#############################################################
        // the app's data folder, Xamarin's Personal folder
        private static string GetDataBasePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DataBaseName);
        }

        // to be called inside the lock: one connection, reopened when the data folder changes
        private static SQLiteConnection GetConnection()
        {
            string path = GetDataBasePath();

            // Reopens when nothing is open yet, when the data folder path has changed, or when the
            // file is gone. In the last case SQLite creates a new file and the tables below are
            // made again, empty.
            if (Connection == null || ConnectionPath != path || !File.Exists(path))
            {
                if (Connection != null)
                {
                    // The old connection is disposed and both fields are cleared before anything
                    // new is opened.
                    Connection.Dispose();
                    Connection = null;
                    ConnectionPath = null;
                }

                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    // CreateDirectory does nothing when the folder exists, and otherwise makes the
                    // folder so the database file can be created inside it.
                    Directory.CreateDirectory(folder);
                }

                SQLiteConnection connection = new SQLiteConnection(path);
                // CreateTable creates a table only when it is absent, so running it on every
                // reopen keeps existing rows.
                connection.CreateTable<BusinessEvents>();
                connection.CreateTable<Tags>();
                connection.CreateTable<Logs>();
                connection.CreateTable<Checks>();

                // The fields are set only after all tables exist. If a step above throws,
                // Connection stays null and the next call tries again.
                Connection = connection;
                ConnectionPath = path;
            }

            return Connection;
        }

        private static T GetItem<T>(int id) where T : IBusinessEntity, new()
        {
            lock (Locker)
            {
                // Find gives the type's default, null for these classes, when no row has that Id.
                return GetConnection().Find<T>(id);
            }
        }

        private static List<T> GetItems<T>() where T : IBusinessEntity, new()
        {
            lock (Locker)
            {
                List<T> items = GetConnection().Table<T>().ToList();
                // Sorted by Id so callers get ascending Ids whatever order the table returns; for
                // example, 3, 1, 2 becomes 1, 2, 3.
                items.Sort((FirstItem, NextItem) => FirstItem.Id.CompareTo(NextItem.Id));
                return items;
            }
        }

        // insert when Id == 0, else update the stored row of that Id when it is the same entity
        // (an item read from the back office may carry the server's own Id: it is then inserted)
        private static int SaveItem<T>(T item, Func<T, T, bool> isSameEntity) where T : IBusinessEntity, new()
        {
            lock (Locker)
            {
                SQLiteConnection db = GetConnection();
                // Id 0 means the item was never stored, so the lookup is skipped and the item is
                // inserted.
                if (item.Id != 0)
                {
                    T stored = db.Find<T>(item.Id);
                    // An existing row is overwritten only when isSameEntity accepts it. For
                    // example, an item with Id 5 and PublicId B, against a stored row 5 with
                    // PublicId A, is inserted as a new row instead.
                    if (stored != null && isSameEntity(stored, item))
                    {
                        db.Update(item);
                        return item.Id;
                    }
                }
                // The item's Id as it stands after the insert is returned, not Insert's own
                // result.
                db.Insert(item);
                return item.Id;
            }
        }

        private static int DeleteItem<T>(int id) where T : IBusinessEntity, new()
        {
            lock (Locker)
            {
                // Returns the number of rows removed, 0 when no row has that Id.
                return GetConnection().Delete<T>(id);
            }
        }

        //#############################################################
        // BUSINESS EVENTS
        //#############################################################
        public static BusinessEvents GetBusinessEvent(int id)
        {
            return GetItem<BusinessEvents>(id);
        }

        public static List<BusinessEvents> GetBusinessEvents()
        {
            return GetItems<BusinessEvents>();
        }

        public static int SaveBusinessEvents(BusinessEvents item)
        {
            // The rows count as the same entity when the stored row has no PublicId yet or both
            // PublicIds are equal.
            return SaveItem(item, (Stored, Item) => string.IsNullOrEmpty(Stored.PublicId) || Stored.PublicId == Item.PublicId);
        }

        public static int DeleteBusinessEvents(int id)
        {
            return DeleteItem<BusinessEvents>(id);
        }

        //#############################################################
        // TAGS
        //#############################################################
        public static Tags GetTag(int id)
        {
            return GetItem<Tags>(id);
        }

        public static List<Tags> GetTags()
        {
            return GetItems<Tags>();
        }

        public static int SaveTags(Tags item)
        {
            // Tags count as the same entity when both point to the same business event reference.
            return SaveItem(item, (Stored, Item) => Stored.IdBusinessEvents == Item.IdBusinessEvents);
        }

        public static int DeleteTags(int id)
        {
            return DeleteItem<Tags>(id);
        }

        //#############################################################
        // LOGS
        //#############################################################
        public static List<Logs> GetLogs()
        {
            return GetItems<Logs>();
        }

        public static int SaveLogs(Logs item)
        {
            // Logs have no identity rule, so a stored row with the same Id is always updated.
            return SaveItem(item, (Stored, Item) => true);
        }

        public static int DeleteLogs(int id)
        {
            return DeleteItem<Logs>(id);
        }

        //#############################################################
        // CHECKS
        //#############################################################
        public static Checks GetCheck(int id)
        {
            return GetItem<Checks>(id);
        }

        public static List<Checks> GetChecks()
        {
            return GetItems<Checks>();
        }

        public static int SaveChecks(Checks item)
        {
            // Same rule as business events: no stored PublicId, or equal PublicIds.
            return SaveItem(item, (Stored, Item) => string.IsNullOrEmpty(Stored.PublicId) || Stored.PublicId == Item.PublicId);
        }

        public static int DeleteChecks(int id)
        {
            return DeleteItem<Checks>(id);
        }
    }
}
