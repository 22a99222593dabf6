/*
 * Keeps the app's local SQLite store for the login cache, per-item passwords, notes, licences,
 * resource licences, publisher media and their page links, reading positions, to-do tasks and
 * assessments. Every public method gets its own connection from the platform ISQLite service
 * through DependencyService, does its work and disposes it, so calls share nothing but the
 * database file. The static constructor creates the tables before any method runs. Lists from the
 * server are written back in one of three ways: wipe and reinsert, insert only unseen keys, or a
 * key-by-key sync that deletes vanished keys, collapses duplicates and replaces changed rows.
 * Logout empties every table except the per-item password cache.
 */
using eduReader.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace eduReader.Helpers
{
    /// <summary>
    /// The class holds no fields, so the only link between its methods is the rows one method
    /// leaves in the database for another to read.
    /// </summary>
    static class Database
    {
        /// <summary>
        /// Runs once, before the first use of any member, and makes sure all eleven tables exist so
        /// later queries never hit a missing table. If getting the connection or creating a table
        /// throws here, the runtime wraps it in a TypeInitializationException, and every later call
        /// into this class fails the same way.
        /// </summary>
        static Database()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                database.CreateTable<PCache>();
                database.CreateTable<ULoginCache>();
                database.CreateTable<UserNotes>();
                database.CreateTable<UserLicences>();
                database.CreateTable<UserResourceLicences>();
                database.CreateTable<BookPagePositionCache>();
                database.CreateTable<PublisherMedia>();
                database.CreateTable<PublisherMediaLink>();
                database.CreateTable<TodoTask>();
                database.CreateTable<UserAssessment>();
                database.CreateTable<AssessmentSplit>();
            }
        }

        /// <summary>
        /// Saves the signed-in user's credentials as the single remembered login. UserName and
        /// Password must both be non-null; otherwise a plain Exception is thrown and nothing is
        /// written. The item is forced to RememberMe = true, every existing ULoginCache row is
        /// deleted, and then the item is inserted, so after a successful call the table holds one
        /// row.
        /// </summary>
        public static void InsertUserPasswordCache(ULoginCache PasswordCacheItem)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {

                if (PasswordCacheItem.UserName != null && PasswordCacheItem.Password != null)
                {
                    PasswordCacheItem.RememberMe = true;
                    // The rows are read with ToList before the loop, so they are all loaded before
                    // any of them is deleted, and each one is then removed by its Id.
                    TableQuery<ULoginCache> Items = database.Table<ULoginCache>();
                    foreach (var item in Items.ToList())
                    {

                        Items.Delete(x => x.Id == item.Id);
                    }
                    // The insert comes after the deletes, so the new row is the only one left.
                    database.Insert(PasswordCacheItem);
                    database.Dispose();
                    return;
                }
                else
                {
                    throw new Exception("Item Could Not Be Inserted Due To Missing Values");
                }
            }

        }

        /// <summary>
        /// Returns the login row to prefill, or null when the table is empty. If any row has
        /// RememberMe set, the last such row is returned; otherwise the last row overall is
        /// returned, and every row then has RememberMe false. Because InsertUserPasswordCache
        /// leaves a single row, both branches normally return that row.
        /// </summary>
        public static ULoginCache CheckForRememberedUser()
        {

            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                TableQuery<ULoginCache> All = database.Table<ULoginCache>();
                if (All.ToList().Count > 0)
                {
                    bool first = All.Any(x=> x.RememberMe == true);
                    // Last enumerates the query in the order the table yields its rows, so it
                    // means the last row read, not the most recently changed one.
                    return first ? All.Where(x => x.RememberMe == true).Last() : All.Where(x => x.RememberMe == false).Last();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reports the RememberMe flag of the last row whose UserName matches, and returns false
        /// when no row matches.
        /// </summary>
        public static bool CheckRememberedStatusForUser(string UserName)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                TableQuery<ULoginCache> All = database.Table<ULoginCache>();
              
                if (All.Any(x=>x.UserName == UserName))
                {
                    return All.Where(x=>x.UserName == UserName).Last().RememberMe;
                }
                return false;
            }
        }

        /// <summary>
        /// Sets RememberMe on the last row for UserName and writes it back by primary key with
        /// Update; when the user has no row, the call does nothing. Clearing the flag this way
        /// keeps the credentials row, so CheckUsernameOffline can still match it.
        /// </summary>
        public static void ChangeRememberMeStatusForUser(string UserName,bool Status)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                TableQuery<ULoginCache> All = database.Table<ULoginCache>();

                if (All.Any(x => x.UserName == UserName))
                {
                    var user = All.Where(x => x.UserName == UserName).Last();
                    user.RememberMe = Status;
                    database.Update(user);
                }
               
            }
        }

        /// <summary>
        /// Adds a password for one stock code to PCache after checking that StockCode and Password
        /// are both set; a missing value throws and nothing is written. Earlier rows for the same
        /// StockCode are not removed, so the table can hold several of them, and GetPasswordForItem
        /// reads the last one.
        /// </summary>
        public static void InsertPasswordCache(PCache PasswordCacheItem)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {

                if (PasswordCacheItem.StockCode != null && PasswordCacheItem.Password != null)
                {
                    database.Insert(PasswordCacheItem);
                    ListAllPasswords();
                    return;
                }
                else
                {
                    throw new Exception("Item Could Not Be Inserted Due To Missing Values");
                }
            }

        }

        /// <summary>
        /// Offline sign-in check: returns true when some ULoginCache row has exactly this UserName
        /// and Password, compared as stored strings, and false otherwise, including when the table
        /// is empty.
        /// </summary>
        public static bool CheckUsernameOffline(string username, string password)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                if (database.Table<ULoginCache>().Where(x => x.UserName == username && x.Password == password).Count() > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Counts every note row, whether it was synced or created offline.
        /// </summary>
        public static int GetCountOfStoredNotes()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<UserNotes>().Count();
            }
        }

        /// <summary>
        /// Replaces the synced notes with the server's list while keeping notes that exist only on
        /// the device. A row is removed when it was not created offline or already has a positive
        /// NoteID, so only offline rows with NoteID 0 or below survive. Example: an offline note
        /// saved with OnlineId 0 stays; one saved with OnlineId 42 is deleted and comes back only
        /// if the incoming list holds it.
        /// </summary>
        public static void StoreUserNotesInTable(List<UserNotes> notes)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                TableQuery<UserNotes> items = database.Table<UserNotes>();
                // The filter runs in SQL, and ToList loads the matching rows before any of them is
                // deleted.
                foreach (var item in items.Where(x=>x.WasCreatedOffline == false || x.NoteID > 0).ToList())
                {
                    // Each row is deleted by its local OfflineId, so exactly that stored row goes.
                    items.Delete(x => x.OfflineId == item.OfflineId);
                }

                // The second argument runs all inserts in one transaction, so either the whole
                // list is added or none of it; the deletes above are separate statements and are
                // not undone if this fails.
                database.InsertAll(notes, true);
            }
        }

        /// <summary>
        /// Returns every stored note. Any exception is swallowed and turned into null, so callers
        /// must tell a failed read (null) from an empty table (empty list).
        /// </summary>
        public static List<UserNotes> GetStoredUserNotes()
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    return database.Table<UserNotes>().ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Returns the notes for one book. A row matches when either SourceID or SourceIdentifier
        /// equals the stock code, so a row with only one of the two set to the code still matches.
        /// Returns null on any exception.
        /// </summary>
        public static List<UserNotes> GetStoredNotesByStockCode(string StockCode)
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    return database.Table<UserNotes>().Where(x => x.SourceID == StockCode || x.SourceIdentifier == StockCode).ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }

        }


        /// <summary>
        /// Creates a note on the device and returns true once it is inserted. Returns false without
        /// writing when content, stock code or title is null, or when the page number or category
        /// id is zero or negative; BookTitle may be null. OnlineId defaults to 0, and a note stored
        /// with 0 counts as offline-only and survives StoreUserNotesInTable, while one stored with
        /// a positive id is removed by the next such call.
        /// </summary>
        public static bool StoreOfflineNote(string Content,int PageNumber,int CategoryId,string StockCode,string Title,string BookTitle,int OnlineId = 0)
        {
            if (Content == null || PageNumber <= 0 || CategoryId <= 0 || StockCode == null || Title == null)
            {
                return false;
            }
            // The stock code goes into both SourceID and SourceIdentifier, so
            // GetStoredNotesByStockCode finds the note through either column, and
            // WasCreatedOffline is set so GetOfflineNotes returns it.
            UserNotes OfflineNote = new UserNotes
            {
                NoteTitle = Title,
                NoteContent = Content,
                SourceID = StockCode,
                SourceIdentifier = StockCode,
                CategoryId = CategoryId,
                WasCreatedOffline = true,
                BookTitle = BookTitle,
                NoteID  = OnlineId,
                PageNumber = PageNumber
            };
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                database.Insert(OfflineNote);
                return true;
            }
        }

        /// <summary>
        /// Deletes the note with this local OfflineId; an unknown id deletes nothing and does not
        /// throw.
        /// </summary>
        public static void RemoveOfflineNote(int OfflineNoteId)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                database.Table<UserNotes>().Delete(x => x.OfflineId == OfflineNoteId);
            }
        }

        /// <summary>
        /// Writes every column of the given note over the row with the same primary key. The note
        /// must carry the key of a stored row, because Update matches on that key and an unmatched
        /// key changes nothing.
        /// </summary>
        public static void UpdateNoteOffline(UserNotes editedNote)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                database.Update(editedNote);
            }
        }

        /// <summary>
        /// Returns the notes flagged as created on the device, whatever their NoteID, or null on
        /// any exception.
        /// </summary>
        public static List<UserNotes> GetOfflineNotes()
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    return database.Table<UserNotes>().Where(x => x.WasCreatedOffline == true).ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Brings the licence table in line with the incoming list by licence Id. First, every
        /// stored row whose Id is not in the list is deleted. Then each incoming licence is
        /// handled: with no stored row it is queued for insert; with several stored rows the first
        /// is kept and the rest are deleted. The kept row is compared field by field, and if any
        /// field differs it is deleted and the incoming licence is queued; unchanged rows are left
        /// alone.
        /// </summary>
        public static void StoreUserLicencesInTable(List<UserLicences> Licences)
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    TableQuery<UserLicences> saved = database.Table<UserLicences>();
                    // This snapshot is taken before any delete, and every later lookup uses it, so
                    // rows deleted during the call can still be seen in it.
                    var SavedItems = saved.ToList();
                    List<int> insertIds = Licences.Select(x => x.Id).Distinct().ToList();

                    // Example: stored Ids 1, 2 and 3 with incoming Ids 2, 3 and 4 give deleteThese
                    // = [1]; 4 is inserted later, and 2 and 3 are compared.
                    var deleteThese = SavedItems.Where(x => !insertIds.Contains(x.Id)).Select(x => x.Id).Distinct().ToList();
                    foreach (var deleteId in deleteThese)
                    {
                        // Deletes every row with that Id, duplicates included.
                        saved.Delete(x => x.Id == deleteId);
                    }


                    var ItemsToInsert = new List<UserLicences>();
                    foreach (var itemToSave in Licences)
                    {
                        // An incoming Id that already has a stored row goes through the compare
                        // path; a new Id goes straight to the insert queue.
                        if (SavedItems.Any(x => x.Id == itemToSave.Id))
                        {
                            UserLicences insertedItem = null;
                            var matching = SavedItems.Where(x => x.Id == itemToSave.Id).ToList();
                            if (matching.Count <= 0)
                            {
                                ItemsToInsert.Add(itemToSave);
                            }
                            else if (matching.Count == 1)
                            {
                                insertedItem = matching[0];
                            }
                            else
                            {
                                // When one Id has several stored rows, the first in snapshot order
                                // is kept as the comparison target and the others are removed by
                                // their local OfflineId, so one row per Id remains.
                                insertedItem = matching[0];
                                for (int i = 0; i < matching.Count; i++)
                                {
                                    var id = matching[i].OfflineId;
                                    if (i > 0)
                                    {
                                        saved.Delete(x => x.OfflineId == id);
                                    }
                                }
                            }

                            if (insertedItem != null)
                            {
                                // A change in any listed field causes a delete and reinsert of the
                                // incoming object rather than an in-place Update. Fields not
                                // listed here are not compared, so a change only in them keeps the
                                // stored row.
                                if (insertedItem.Id != itemToSave.Id ||
                                    insertedItem.ProductId != itemToSave.ProductId ||
                                    insertedItem.FK_LiscenceId != itemToSave.FK_LiscenceId ||
                                    insertedItem.ProductName != itemToSave.ProductName ||
                                    insertedItem.DurationOfLiscence != itemToSave.DurationOfLiscence ||
                                    insertedItem.ExpiryDate != itemToSave.ExpiryDate ||
                                    insertedItem.PurchaseDate != itemToSave.PurchaseDate ||
                                    insertedItem.FK_ProductContentStockCode != itemToSave.FK_ProductContentStockCode ||
                                    insertedItem.imageNameLocation != itemToSave.imageNameLocation ||
                                    insertedItem.PageOffset != itemToSave.PageOffset ||
                                    insertedItem.ProductType != itemToSave.ProductType ||
                                    insertedItem.IsInfinite != itemToSave.IsInfinite)
                                {
                                    // The old row is removed by its OfflineId, so only that row
                                    // goes and any other row sharing the Id is untouched.
                                    saved.Delete(x => x.OfflineId == insertedItem.OfflineId);
                                    ItemsToInsert.Add(itemToSave);
                                }
                            }
                        }
                        else
                        {
                            ItemsToInsert.Add(itemToSave);
                        }
                    }
                    // All new and changed licences are inserted in one transaction, and an empty
                    // queue inserts nothing. The deletes above are already done whether or not
                    // this insert succeeds.
                    database.InsertAll(ItemsToInsert, true);

                }
            }
            catch (Exception)
            {

                // Exceptions propagate unchanged to the caller.
                throw;
            }

        }
        /// <summary>
        /// Counts all licence rows; GetCountOfStoredLicenses returns the same number.
        /// </summary>
        public static int GetCountOfStoredUserLicences()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<UserLicences>().Count();
            }
        }
        /// <summary>
        /// Returns all licences, or null if the read throws.
        /// </summary>
        public static List<UserLicences> GetStoredUserLicences()
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    return database.Table<UserLicences>().ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Returns the password from the last PCache row for this stock code. LINQ Last throws
        /// InvalidOperationException when no row matches, so an unknown code gives an exception
        /// rather than null.
        /// </summary>
        public static string GetPasswordForItem(string StockCode)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
               return database.Table<PCache>().Where(x => x.StockCode == StockCode).Last().Password;
            }
        }

        /// <summary>
        /// Replaces the whole resource-licence table with the given list. The delete and the insert
        /// are separate steps, so if the insert fails the table is left empty and the exception is
        /// rethrown.
        /// </summary>
        public static void StoreUserResourceLicencesInTable(List<UserResourceLicences> ResourcesLicences)
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    database.DeleteAll<UserResourceLicences>();
                    database.InsertAll(ResourcesLicences, true);
                }
            }
            catch (Exception)
            {

                throw;
            }

        }
        /// <summary>
        /// Returns all resource licences, or null on any exception.
        /// </summary>
        public static List<UserResourceLicences> GetStoredUserResourceLicences()
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    return database.Table<UserResourceLicences>().ToList();
                }
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// Counts every resource-licence row.
        /// </summary>
        public static int GetCountOfStoredUserResourceLicences()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<UserResourceLicences>().Count();
            }
        }

        /// <summary>
        /// Overwrites the stored resource that has the same primary key; no row is added if that
        /// key is not present.
        /// </summary>
        public static void UpdateResourceLocalDb(UserResourceLicences editedResource)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                database.Update(editedResource);
            }
        }

        // MEDIA ITEMS
        public static void SaveResourceMediaItems(List<PublisherMedia> ItemsToSave)
        {

            // Adds only the media whose Id is not yet stored; existing rows are never updated or
            // removed here, unlike in SaveMediaItems. The stored rows are read once, so two
            // incoming items with the same new Id are both inserted.
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                List<PublisherMedia> itemsToInsert = new List<PublisherMedia>();
                var SavedItems = database.Table<PublisherMedia>().ToList();
                foreach (var Item in ItemsToSave)
                {
                    var found = SavedItems.Any(x => x.Id == Item.Id);
                    if (!found)
                    {
                        itemsToInsert.Add(Item);
                    }
                }
                // InsertAll is skipped when nothing is new.
                if (itemsToInsert.Count() > 0)
                {
                    database.InsertAll(itemsToInsert, true);
                }

            }
        }

        /// <summary>
        /// Applies the same insert-if-new rule to links, keyed by ID; stored links are left
        /// untouched, and exceptions are rethrown.
        /// </summary>
        public static void SaveResourceMediaItemsLinks(List<PublisherMediaLink> ItemsToSave)
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    List<PublisherMediaLink> itemsToInsert = new List<PublisherMediaLink>();
                    var SavedItems = database.Table<PublisherMediaLink>().ToList();
                    foreach (var item in ItemsToSave)
                    {
                        var found = SavedItems.Any(x => x.ID == item.ID);
                        if (!found)
                        {
                            itemsToInsert.Add(item);
                        }
                    }
                    if (itemsToInsert.Count() > 0)
                    {
                        database.InsertAll(itemsToInsert, true);
                    }

                }
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Deletes the media rows that the resource's collection links point to, matched through
        /// the resource's stock code. The links stay in PublisherMediaLink, so
        /// GetMediaItemLinksOfProduct later skips them because their media row is gone.
        /// </summary>
        public static void RemoveResourceMediaItems(UserResourceLicences ItemToDeleteMedia)
        {

            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                // GetResourceMediaItemsLinks opens its own connection while this one is still
                // open. It returns only links of type MEDIACOLLECTION, so media linked with any
                // other type are not deleted.
                var ConnectedLinks = GetResourceMediaItemsLinks(ItemToDeleteMedia.FK_ProductContentStockCode);
                TableQuery<PublisherMedia> TableQuery = database.Table<PublisherMedia>();
                foreach (var MediaItemlink in ConnectedLinks)
                {
                    // Each delete removes every media row with that Id, even if other resources
                    // also link to it.
                    TableQuery.Delete(x => x.Id == MediaItemlink.FK_MediaId);
                }
            }
        }

        /// <summary>
        /// Returns the links for one product whose MediaType equals MEDIACOLLECTION, or an empty
        /// list when none match.
        /// </summary>
        public static List<PublisherMediaLink> GetResourceMediaItemsLinks(string StockCode)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<PublisherMediaLink>().Where(x => x.FK_ProdStockCode == StockCode
                && x.MediaType == "MEDIACOLLECTION").ToList();
            }
        }
        /// <summary>
        /// Maps each link to the first media row whose Id equals its FK_MediaId, keeping link
        /// order. A link with no matching media adds null, so the result has one entry per link and
        /// callers must allow for nulls.
        /// </summary>
        public static List<PublisherMedia> GetMediaItemsForResource(List<PublisherMediaLink> MediaLinksForResource)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                var MediaItems = database.Table<PublisherMedia>().ToList();
                List<PublisherMedia> FoundMatches = new List<PublisherMedia>();
                foreach (var link in MediaLinksForResource)
                {
                    FoundMatches.Add(MediaItems.FirstOrDefault(x => x.Id == link.FK_MediaId));
                }
                return FoundMatches;
            }
        }


        /// <summary>
        /// Keeps one reading position per book: every stored row with the item's StockCode is
        /// deleted before the new one is inserted.
        /// </summary>
        public static void StoreBookLocation(BookPagePositionCache PositionItem)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                // ToList loads the matching rows before the loop deletes them.
                TableQuery<BookPagePositionCache> All = database.Table<BookPagePositionCache>();
                foreach (var item in All.Where(x => x.StockCode == PositionItem.StockCode).ToList())
                {

                    All.Delete(x => x.Id == item.Id);
                }
                database.Insert(PositionItem);
            }
        }

        /// <summary>
        /// Returns the last stored position for the book, or null if none is stored.
        /// </summary>
        public static BookPagePositionCache GetCachedBookPosition(string StockCode)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                List<BookPagePositionCache> Items = database.Table<BookPagePositionCache>().Where(x => x.StockCode == StockCode).ToList();
                if (Items.Count > 0)
                {
                    return Items.Last();
                }
                return null;
            }
        }

        /// <summary>
        /// Runs a key-by-key sync of media links by ID, with the same steps as
        /// StoreUserLicencesInTable. Links whose ID is not in the list are removed, duplicates
        /// collapse to the first row, and any link whose name, product, media id, type or page
        /// changed is deleted and reinserted.
        /// </summary>
        public static void SaveMediaLinks(List<PublisherMediaLink> ItemsToSave)
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    TableQuery<PublisherMediaLink> saved = database.Table<PublisherMediaLink>();
                    var SavedItems = saved.ToList();
                    List<int> insertIds = ItemsToSave.Select(x => x.ID).Distinct().ToList();

                    // Example: stored IDs 5 and 6 with incoming IDs 6 and 7 delete the links with
                    // ID 5, compare 6 and queue 7.
                    var deleteThese = SavedItems.Where(x => !insertIds.Contains(x.ID)).Select(x => x.ID).Distinct().ToList();
                    foreach (var deleteId in deleteThese)
                    {
                        saved.Delete(x => x.ID == deleteId);
                    }


                    var ItemsToInsert = new List<PublisherMediaLink>();
                    foreach (var itemToSave in ItemsToSave)
                    {
                        if (SavedItems.Any(x => x.ID == itemToSave.ID))
                        {
                            PublisherMediaLink insertedItem = null;
                            var matching = SavedItems.Where(x => x.ID == itemToSave.ID).ToList();
                            if (matching.Count <= 0)
                            {
                                ItemsToInsert.Add(itemToSave);
                            }
                            else if (matching.Count == 1)
                            {
                                insertedItem = matching[0];
                            }
                            else
                            {
                                // Extra rows sharing this ID are removed by OfflineId, leaving the
                                // first one as the row that is compared.
                                insertedItem = matching[0];
                                for (int i = 0; i < matching.Count; i++)
                                {
                                    var id = matching[i].OfflineId;
                                    if (i > 0)
                                    {
                                        saved.Delete(x => x.OfflineId == id);
                                    }
                                }
                            }

                            if (insertedItem != null)
                            {
                                if (insertedItem.ID != itemToSave.ID ||
                                    insertedItem.ContentName != itemToSave.ContentName ||
                                    insertedItem.FK_ProdStockCode != itemToSave.FK_ProdStockCode ||
                                    insertedItem.FK_MediaId != itemToSave.FK_MediaId ||
                                    insertedItem.MediaType != itemToSave.MediaType ||
                                    insertedItem.PageNumber != itemToSave.PageNumber)
                                {
                                    saved.Delete(x => x.OfflineId == insertedItem.OfflineId);
                                    ItemsToInsert.Add(itemToSave);
                                }
                            }
                        }
                        else
                        {
                            ItemsToInsert.Add(itemToSave);
                        }
                    }
                    // New and changed links are inserted together in one transaction.
                    database.InsertAll(ItemsToInsert, true);

                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        public static void SaveMediaItems(List<PublisherMedia> ItemsToSave)
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    TableQuery<PublisherMedia> saved = database.Table<PublisherMedia>();
                    var SavedItems = saved.ToList();
                    List<int> insertIds = ItemsToSave.Select(x => x.Id).Distinct().ToList();

                    var deleteThese = SavedItems.Where(x => !insertIds.Contains(x.Id)).Select(x => x.Id).Distinct().ToList();
                    foreach (var deleteId in deleteThese)
                    {
                        saved.Delete(x => x.Id == deleteId);
                    }


                    var ItemsToInsert = new List<PublisherMedia>();
                    foreach (var itemToSave in ItemsToSave)
                    {
                        if (SavedItems.Any(x => x.Id == itemToSave.Id))
                        {
                            PublisherMedia insertedItem = null;
                            var matching = SavedItems.Where(x => x.Id == itemToSave.Id).ToList();
                            if (matching.Count <= 0)
                            {
                                ItemsToInsert.Add(itemToSave);
                            }
                            else if (matching.Count == 1)
                            {
                                insertedItem = matching[0];
                            }
                            else
                            {
                                insertedItem = matching[0];
                                for (int i = 0; i < matching.Count; i++)
                                {
                                    var id = matching[i].OfflineId;
                                    if (i > 0)
                                    {
                                        saved.Delete(x => x.OfflineId == id);
                                    }
                                }
                            }

                            if (insertedItem != null)
                            {
                                if (insertedItem.Id != itemToSave.Id ||
                                    insertedItem.FK_PublisherId != itemToSave.FK_PublisherId ||
                                    insertedItem.Title != itemToSave.Title ||
                                    insertedItem.Description != itemToSave.Description ||
                                    insertedItem.CopyrightLink != itemToSave.CopyrightLink ||
                                    insertedItem.Copyright != itemToSave.Copyright ||
                                    insertedItem.Tags != itemToSave.Tags ||
                                    insertedItem.FileName != itemToSave.FileName ||
                                    insertedItem.FileType != itemToSave.FileType ||
                                    insertedItem.ThumbnailLocation != itemToSave.ThumbnailLocation ||
                                     insertedItem.GalleryItems != itemToSave.GalleryItems
                                    )
                                {
                                    saved.Delete(x => x.OfflineId == insertedItem.OfflineId);
                                    ItemsToInsert.Add(itemToSave);
                                }
                            }
                        }
                        else
                        {
                            ItemsToInsert.Add(itemToSave);
                        }
                    }
                    database.InsertAll(ItemsToInsert, true);

                }
            }
            catch (Exception)
            {

                throw;
            }
        }


        /// <summary>
        /// Builds the page-ordered media list for one book. The book's links are read with a SQL
        /// filter and all media are loaded; each link whose FK_MediaId matches a media row becomes
        /// one display item, and links without media are skipped. Example: a link on page 12 to an
        /// image titled Map gives IconName picture_o.png and TitleWithPageNumber "p.12 - Map".
        /// </summary>
        public static List<MediaItemPageDisplayType> GetMediaItemLinksOfProduct(string StockCode)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                // The link filter runs in SQL; the media are loaded whole because a link can point
                // to any media row.
                List<PublisherMediaLink> Links = database.Table<PublisherMediaLink>().Where(x => x.FK_ProdStockCode == StockCode).ToList();
                 List<PublisherMedia> MediaItems = database.Table<PublisherMedia>().ToList();
                List<MediaItemPageDisplayType> ItemsForPageDisplay = new List<MediaItemPageDisplayType>();
                foreach (var item in Links)
                {
                    if (MediaItems.Any(c => c.Id == item.FK_MediaId))
                    {
                        // If several media rows share the Id, the first one loaded is used.
                        var match = MediaItems.Where(x => x.Id == item.FK_MediaId).First();
                        string IconName = "";
                        // Chooses the icon by file type; any other type, or null, leaves IconName
                        // empty.
                        switch (match.FileType)
                        {
                            case "image":
                                IconName = "picture_o.png";
                                break;
                            case "video":
                                IconName = "video_camera.png";
                                break;
                            case "html":
                                IconName = "html5.png";
                                break;
                            case "gallery":
                                IconName = "th_large.png";
                                break;
                            case "audio":
                                IconName = "music.png";
                                break;
                            default:
                                break;
                        }
                        // PageNumber comes from the link and MediaItemId from the media row's
                        // local OfflineId, so one media item linked on two pages gives two entries
                        // with the same MediaItemId.
                        var ItemForPageDisplay = new MediaItemPageDisplayType
                        {
                            Copyright = match.Copyright,
                            CopyrightLink = match.CopyrightLink,
                            Description = match.Description,
                            FileName = match.FileName,
                            FileType = match.FileType,
                            GalleryItems = match.GalleryItems,
                            PageNumber = item.PageNumber,
                            Tags = match.Tags,
                            ThumbnailLocation = match.ThumbnailLocation,
                            Title = match.Title,
                            TitleWithPageNumber = "p." + item.PageNumber + " - " + match.Title,
                            IconName = IconName,
                            MediaItemId = match.OfflineId
                        };
                        ItemsForPageDisplay.Add(ItemForPageDisplay);
                     
                    }
                }
                // OrderBy is stable, so items on the same page keep the order in which their links
                // were read.
                ItemsForPageDisplay = ItemsForPageDisplay.OrderBy(x=>x.PageNumber).ToList();
                return ItemsForPageDisplay;
            }
        }

        /// <summary>
        /// Performs the same join over every link in the table, for a list not tied to one book.
        /// TitleWithPageNumber is left empty and the result is sorted by Title; a media item linked
        /// from several pages or books appears once per link.
        /// </summary>
        public static List<MediaItemPageDisplayType> GetAllMediaItemLinks()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                List<PublisherMediaLink> Links = database.Table<PublisherMediaLink>().ToList();
                List<PublisherMedia> MediaItems = database.Table<PublisherMedia>().ToList();
                List<MediaItemPageDisplayType> ItemsForPageDisplay = new List<MediaItemPageDisplayType>();
                foreach (var item in Links)
                {
                    if (MediaItems.Any(c => c.Id == item.FK_MediaId))
                    {
                        var match = MediaItems.Where(x => x.Id == item.FK_MediaId).First();
                        string IconName = "";
                        switch (match.FileType)
                        {
                            case "image":
                                IconName = "picture_o.png";
                                break;
                            case "video":
                                IconName = "video_camera.png";
                                break;
                            case "html":
                                IconName = "html5.png";
                                break;
                            case "gallery":
                                IconName = "th_large.png";
                                break;
                            case "audio":
                                IconName = "music.png";
                                break;
                            default:
                                break;
                        }
                        var ItemForPageDisplay = new MediaItemPageDisplayType
                        {
                            Copyright = match.Copyright,
                            CopyrightLink = match.CopyrightLink,
                            Description = match.Description,
                            FileName = match.FileName,
                            FileType = match.FileType,
                            GalleryItems = match.GalleryItems,
                            PageNumber = item.PageNumber,
                            Tags = match.Tags,
                            ThumbnailLocation = match.ThumbnailLocation,
                            Title = match.Title,
                            TitleWithPageNumber = "",
                            IconName = IconName,
                            MediaItemId = match.OfflineId
                        };
                        ItemsForPageDisplay.Add(ItemForPageDisplay);

                    }
                }
                ItemsForPageDisplay = ItemsForPageDisplay.OrderBy(x => x.Title).ToList();
                return ItemsForPageDisplay;
            }
        }
        /// <summary>
        /// Counts link rows, not media rows; GetCountOfStoredMediaItems counts PublisherMedia
        /// instead.
        /// </summary>
        public static int GetCountOfMediaItems()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<PublisherMediaLink>().Count();
            }
        }

        /// <summary>
        /// Looks the item up by Id; First throws InvalidOperationException when no row has that Id.
        /// </summary>
        public static PublisherMedia GetMediaItemById(int ItemId)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<PublisherMedia>().Where(x => x.Id == ItemId).First();
            }
        }

        /// <summary>
        /// Inserts the task as given.
        /// </summary>
        public static void AddNewTask(TodoTask NewTask)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                database.Insert(NewTask);
            }
        }

        /// <summary>
        /// Returns open tasks only, newest first by descending Id; completed tasks stay in the
        /// table but are never returned here.
        /// </summary>
        public static List<TodoTask> GetAllTasks()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                var items = database.Table<TodoTask>().Where(x=>x.IsComplete == false).OrderByDescending(x=>x.Id);
                return items.ToList();
            }
        }

        /// <summary>
        /// Counts the same open tasks that GetAllTasks returns.
        /// </summary>
        public static int GetCountOfAllTasks()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                var items = database.Table<TodoTask>().Where(x => x.IsComplete == false);
                return items.Count();
            }
        }

        /// <summary>
        /// Marks one task as done; First throws when the id is unknown. Afterwards the task no
        /// longer appears in GetAllTasks or GetCountOfAllTasks.
        /// </summary>
        public static void CompleteTaskById(int TaskId)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                var task = database.Table<TodoTask>().Where(x => x.Id == TaskId).First();
                task.IsComplete = true;
                database.Update(task);
            }
        }

        /// <summary>
        /// Runs a key-by-key sync of assessments by AssessmentId, with the same steps as
        /// StoreUserLicencesInTable: vanished AssessmentIds are deleted, duplicates collapse to the
        /// first row, and changed rows are replaced.
        /// </summary>
        public static void StoreUserAssessmentsInTables(List<UserAssessment> Assessments)
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    TableQuery<UserAssessment> saved = database.Table<UserAssessment>();
                    var SavedItems = saved.ToList();
                    List<int> insertIds = Assessments.Select(x => x.AssessmentId).Distinct().ToList();

                    var deleteThese = SavedItems.Where(x => !insertIds.Contains(x.AssessmentId)).Select(x => x.AssessmentId).Distinct().ToList();
                    foreach (var deleteId in deleteThese)
                    {
                        saved.Delete(x => x.AssessmentId == deleteId);
                    }


                    var ItemsToInsert = new List<UserAssessment>();
                    foreach (var itemToSave in Assessments)
                    {
                        if (SavedItems.Any(x => x.AssessmentId == itemToSave.AssessmentId))
                        {
                            UserAssessment insertedItem = null;
                            var matching = SavedItems.Where(x => x.AssessmentId == itemToSave.AssessmentId).ToList();
                            if (matching.Count <= 0)
                            {
                                ItemsToInsert.Add(itemToSave);
                            }
                            else if (matching.Count == 1)
                            {
                                insertedItem = matching[0];
                            }
                            else
                            {
                                insertedItem = matching[0];
                                for (int i = 0; i < matching.Count; i++)
                                {
                                    var id = matching[i].OfflineId;
                                    if (i > 0)
                                    {
                                        saved.Delete(x => x.OfflineId == id);
                                    }
                                }
                            }

                            if (insertedItem != null)
                            {
                                // OfflineId is part of the comparison, so an incoming assessment
                                // whose OfflineId differs from the stored row's is replaced even
                                // when every other field matches.
                                if (insertedItem.AssessmentId != itemToSave.AssessmentId ||
                                    insertedItem.AssessmentName != itemToSave.AssessmentName ||
                                    insertedItem.OfflineId != itemToSave.OfflineId ||
                                    insertedItem.PageNumber != itemToSave.PageNumber ||
                                    insertedItem.ProductName != itemToSave.ProductName)                                   
                                {
                                    saved.Delete(x => x.OfflineId == insertedItem.OfflineId);
                                    ItemsToInsert.Add(itemToSave);
                                }
                            }
                        }
                        else
                        {
                            ItemsToInsert.Add(itemToSave);
                        }
                    }
                    database.InsertAll(ItemsToInsert, true);

                }
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Returns all assessments; exceptions propagate.
        /// </summary>
        public static List<UserAssessment> GetStoredAssessments()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<UserAssessment>().ToList();
            }
        }

        /// <summary>
        /// Syncs assessment splits. Vanished rows are deleted by AssessmentId, but a stored split
        /// counts as the same item only when AssessmentId, PageNumber and UnitNumber all match. So
        /// a split for a known assessment at a new page or unit is inserted, and an old split of
        /// that assessment at a page or unit no longer sent stays in the table.
        /// </summary>
        public static void StoreAssessmentSplitsInTable(List<AssessmentSplit> AssessmentSplits)
        {
            try
            {
                using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
                {
                    TableQuery<AssessmentSplit> saved = database.Table<AssessmentSplit>();
                    var SavedItems = saved.ToList();
                    List<int> insertIds = AssessmentSplits.Select(x => x.AssessmentId).Distinct().ToList();

                    var deleteThese = SavedItems.Where(x => !insertIds.Contains(x.AssessmentId)).Select(x => x.AssessmentId).Distinct().ToList();
                    foreach (var deleteId in deleteThese)
                    {
                        saved.Delete(x => x.AssessmentId == deleteId);
                    }


                    var ItemsToInsert = new List<AssessmentSplit>();
                    foreach (var itemToSave in AssessmentSplits)
                    {
                        if (SavedItems.Any(x => x.AssessmentId == itemToSave.AssessmentId))
                        {
                            AssessmentSplit insertedItem = null;
                            // Example: a stored split (7, page 10, unit 2) and an incoming split
                            // (7, page 11, unit 2). The outer check passes on AssessmentId 7,
                            // matching is empty, and the incoming split is queued while the page
                            // 10 row stays.
                            var matching = SavedItems.Where(x => x.AssessmentId == itemToSave.AssessmentId && x.PageNumber == itemToSave.PageNumber && x.UnitNumber == itemToSave.UnitNumber).ToList();
                            if (matching.Count <= 0)
                            {
                                // Reached when the assessment is known but no stored split has
                                // this page and unit.
                                ItemsToInsert.Add(itemToSave);
                            }
                            else if (matching.Count == 1)
                            {
                                insertedItem = matching[0];
                            }
                            else
                            {
                                insertedItem = matching[0];
                                for (int i = 0; i < matching.Count; i++)
                                {
                                    var id = matching[i].OfflineId;
                                    if (i > 0)
                                    {
                                        saved.Delete(x => x.OfflineId == id);
                                    }
                                }
                            }

                            if (insertedItem != null)
                            {
                                // PageNumber and UnitNumber already match here, so only the name,
                                // content id or product name can trigger a replace.
                                if (insertedItem.AssessmentId != itemToSave.AssessmentId ||
                                    insertedItem.AssessmentName != itemToSave.AssessmentName ||
                                    insertedItem.ContentId != itemToSave.ContentId ||
                                    insertedItem.PageNumber != itemToSave.PageNumber ||
                                    insertedItem.ProductName != itemToSave.ProductName ||
                                    insertedItem.UnitNumber != itemToSave.UnitNumber)
                                {
                                    saved.Delete(x => x.OfflineId == insertedItem.OfflineId);
                                    ItemsToInsert.Add(itemToSave);
                                }
                            }
                        }
                        else
                        {
                            ItemsToInsert.Add(itemToSave);
                        }
                    }
                    database.InsertAll(ItemsToInsert, true);

                }
            }
            catch (Exception)
            {

                throw;
            }

        }
      
        /// <summary>
        /// Returns all splits; exceptions propagate.
        /// </summary>
        public static List<AssessmentSplit> GetStoredAssessmentSplits()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<AssessmentSplit>().ToList();
            }
        }

        /// <summary>
        /// Writes one console line per split, giving its OfflineId, AssessmentId, product name,
        /// page and unit.
        /// </summary>
        public static void ListStoredAssessmentSplits()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {

                var SavedItems = database.Table<AssessmentSplit>().ToList();
                foreach (var item in SavedItems)
                {
                    Console.WriteLine($"{item.OfflineId} {item.AssessmentId} {item.ProductName} page {item.PageNumber} unit {item.UnitNumber}");
                }

            }
        }

        /// <summary>
        /// Returns the splits whose ContentId equals the stock code, or an empty list when none
        /// match.
        /// </summary>
        public static List<AssessmentSplit> GetStoredAssessmentSplitsOfProduct(string StockCode)
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<AssessmentSplit>().Where(x => x.ContentId == StockCode).ToList();
            }
        }

        /// <summary>
        /// Counts synced notes only, meaning the rows not flagged WasCreatedOffline.
        /// </summary>
        public static int GetCountOfStoredOnlineNotes()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<UserNotes>().Where(x=>x.WasCreatedOffline == false).Count();
            }
        }

        /// <summary>
        /// Returns the same count as GetCountOfStoredUserLicences.
        /// </summary>
        public static int GetCountOfStoredLicenses()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<UserLicences>().Count();
            }
        }

        /// <summary>
        /// Counts PublisherMedia rows, unlike GetCountOfMediaItems, which counts links.
        /// </summary>
        public static int GetCountOfStoredMediaItems()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<PublisherMedia>().Count();
            }
        }

        /// <summary>
        /// Counts every stored split.
        /// </summary>
        public static int GetCountOfStoredAssessmentSplits()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {
                return database.Table<AssessmentSplit>().Count();
            }
        }

        public static void ListAllPasswords()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {

                var passwords = database.Table<PCache>().ToList();
                foreach (var item in passwords)
                {

                }

            }
        }

        /// <summary>
        /// Clears user data for sign-out. Ten tables are emptied but kept, so the static
        /// constructor need not recreate them. PCache is not cleared, so per-item passwords remain.
        /// Each DeleteAll runs as its own statement, so a failure partway through leaves the
        /// earlier tables already empty.
        /// </summary>
        public static void Logout()
        {
            using (SQLiteConnection database = DependencyService.Get<ISQLite>().GetConnection())
            {

                // With the ULoginCache rows gone, CheckForRememberedUser returns null and
                // CheckUsernameOffline returns false until a new login is saved.
                database.DeleteAll<ULoginCache>();
                database.DeleteAll<UserNotes>();
                database.DeleteAll<UserLicences>();
                database.DeleteAll<UserResourceLicences>();
                database.DeleteAll<BookPagePositionCache>();
                database.DeleteAll<PublisherMedia>();
                database.DeleteAll<PublisherMediaLink>();
                database.DeleteAll<TodoTask>();
                database.DeleteAll<UserAssessment>();
                database.DeleteAll<AssessmentSplit>();

            }
        }


    }
}
