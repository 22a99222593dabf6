/*
 * A SQLite row for one user note, holding its content, title, page, category, source and anchor
 * fields, several flags, a version and timestamps.
 */
using System;

using SQLite;

namespace eduReader.Models
{
    public class UserNotes
    {
        /// <summary>
        /// SQLite assigns OfflineId on insert, and it stays distinct from NoteID, an ordinary
        /// column with no uniqueness constraint.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int OfflineId { get; set; }

        public int NoteID { get; set; }
        public string FK_UserId { get; set; }
        public string NoteContent { get; set; }
        public bool IsCustom { get; set; }
        public int PageNumber { get; set; }
        public int CategoryId { get; set; }
        public string SourceID { get; set; }
        public string SourceIdentifier { get; set; }
        public string AnchorLink { get; set; }
        public bool IsPrivate { get; set; }
        public DateTime DateLastModified { get; set; }
        public DateTime DateCreated { get; set; }
        public string NoteTitle { get; set; }
        public bool IsImportant { get; set; }
        public int Version { get; set; }
        public bool IsProfane { get; set; }
        public string Language { get; set; }
        public string BookTitle { get; set; }
        public bool WasCreatedOffline { get; set; }
    }
}
