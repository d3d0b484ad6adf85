/*
 * Keeps the saved accounts in one static list that is loaded from, and written back whole to, a
 * JSON file in the roaming folder, with each change followed by a full rewrite. Favorites lists
 * are read and written the same way under a file name the caller supplies. Backup and restore copy
 * a file between the local and roaming folders. Every file error is swallowed, so failures show up
 * only as a null list, a false result or a file left unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using libmpv.Json;
using libmpv.Extensions;
using belreren.M3U.Xtream.Entities;

namespace belreren.Classes
{
    public class Database
    {
        /// <summary>
        /// Starts empty, so callers see an empty list, not null, before a load or when there is no
        /// file.
        /// </summary>
        private static List<Account> _dataAccount = new List<Account>();
        public static List<Account> DataAccount
        {
            get { return _dataAccount; }
            set { _dataAccount = value; }
        }

        public static async Task LoadDatabaseAsync()
        {
            await Task.Run(() =>
            {
                var data = ReadAccountFromFile(Path.Combine(MainWindow.ConfigMng.RoamingDir, Constants.DataBaseName));

                // A missing or unreadable file gives null, and then the list already in memory is
                // kept rather than replaced.
                _dataAccount = data == null ? _dataAccount : data;
            });
        }

        /// <summary>
        /// No check for an existing Name, so duplicates can be added: with two "A" entries, edit
        /// replaces the first one and remove deletes the last one.
        /// </summary>
        public static async Task AddAccountAsync(Account accounts)
        {
            await Task.Run(() =>
            {
                _dataAccount.Add(accounts);
                WriteAccountsToFile(_dataAccount);
            });
        }

        /// <summary>
        /// The new account may carry a different Name, so an edit can also rename an entry; the
        /// result is false when no entry matches and nothing is written.
        /// </summary>
        public static async Task<bool> EditAccountAsync(Account oldAccount, Account newAccount)
        {
            return await Task.Run(() =>
            {
                for (int i = 0; i < Database._dataAccount.Count; i++)
                {
                    var item = Database._dataAccount[i];

                    if (item.Name.EqualsFast(oldAccount.Name))
                    {
                        Database._dataAccount[i] = newAccount;
                        Database.WriteAccountsToFile(Database._dataAccount);
                        return true;
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// Scans from the end and removes only the last match; a null account throws inside the try
        /// and gives false.
        /// </summary>
        public static async Task<bool> RemoveAccountAsync(Account account)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var name = account.Name;
                    if (Database._dataAccount.Count > 0)
                    {
                        for (int i = Database._dataAccount.Count - 1; i >= 0; i--)
                        {
                            if (Database._dataAccount[i].Name.EqualsFast(name))
                            {
                                Database._dataAccount.RemoveAt(i);
                                Database.WriteAccountsToFile(Database._dataAccount);
                                return true;
                            }
                        }
                    }
                }
                catch { }
                return false;
            });
        }

        /// <summary>
        /// When the folder has to be created, the method returns null without looking for the file,
        /// since a new folder holds none; bad JSON also gives null.
        /// </summary>
        private static List<Account> ReadAccountFromFile(string filePath)
        {
            var storageFolder = MainWindow.ConfigMng.RoamingDir;

            if (!Directory.Exists(storageFolder))
            {
                Directory.CreateDirectory(storageFolder);
            }
            else
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        using var stream = FileExtensions.OpenRead(filePath);
                        return JsonSerializer.DeserializeObject<List<Account>>(stream);
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Truncates and rewrites the database file from the list; a failed write is ignored, so
        /// the change stays in memory only.
        /// </summary>
        public static void WriteAccountsToFile(List<Account> list)
        {
            var storageFolder = MainWindow.ConfigMng.RoamingDir;

            if (!Directory.Exists(storageFolder))
            {
                Directory.CreateDirectory(storageFolder);
            }

            try
            {
                using var stream = FileExtensions.OpenCreate(Path.Combine(storageFolder, Constants.DataBaseName));
                JsonSerializer.SerializeObject(stream, list);
            }
            catch { }
        }

        /// <summary>
        /// Follows the same rules as the account read: null for a new folder, a missing file or bad
        /// content.
        /// </summary>
        public static async Task<List<MagChannel>> ReadFavoritesFromFileAsync(string fileName)
        {
            return await Task.Run(() =>
            {
                var storageFolder = MainWindow.ConfigMng.RoamingDir;
                string filePath = Path.Combine(storageFolder, fileName);

                if (!Directory.Exists(storageFolder))
                {
                    Directory.CreateDirectory(storageFolder);
                }
                else
                {
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            using var stream = File.OpenRead(filePath);
                            return JsonSerializer.DeserializeObject<List<MagChannel>>(stream);
                        }
                    }
                    catch { }
                }
                return null;
            });
        }

        public static async Task WriteFavoritesToFileAsync(string fileName, List<MagChannel> list)
        {
            await Task.Run(() =>
            {
                var storageFolder = MainWindow.ConfigMng.RoamingDir;
                var filePath = Path.Combine(storageFolder, fileName);
                // fileName may contain subfolders, so the directory of the full path is created
                // here; for example "fav/live.json" creates the "fav" folder under the roaming
                // folder before File.Create.
                storageFolder = Path.GetDirectoryName(filePath);

                if (!Directory.Exists(storageFolder))
                {
                    Directory.CreateDirectory(storageFolder);
                }

                try
                {
                    using var stream = File.Create(filePath);
                    JsonSerializer.SerializeObject(stream, list);
                }
                catch { }
            });
        }

        /// <summary>
        /// Overwrites the roaming copy with the one from LocalDir; the in-memory account list is
        /// not reloaded here.
        /// </summary>
        public static async Task RestoreDatabaseFromFile(string destFileName)
        {
            await Task.Run(() =>
            {
                try
                {
                    File.Copy(Path.Combine(MainWindow.ConfigMng.LocalDir, destFileName), Path.Combine(MainWindow.ConfigMng.RoamingDir, destFileName), true);
                }
                catch { }
            });
        }

        public static async Task BackupDatabaseToFile(string destFileName)
        {
            await Task.Run(() =>
            {
                try
                {
                    var sourceFolder = Path.Combine(MainWindow.ConfigMng.RoamingDir, destFileName);
                    var destFolder = MainWindow.ConfigMng.LocalDir;

                    if (!Directory.Exists(destFolder))
                    {
                        Directory.CreateDirectory(destFolder);
                    }
                    // With no roaming copy nothing is backed up and no error is reported.
                    if (File.Exists(sourceFolder))
                    {
                        File.Copy(sourceFolder, Path.Combine(destFolder, destFileName), true);
                    }
                }
                catch { }
            });
        }
    }
}
