/*
 * A SQLite row for one user licence: product and licence ids, purchase and expiry dates, a
 * duration, an infinite flag, a page offset, the product type, status text and a downloaded flag.
 */
using System;

using SQLite;

namespace eduReader.Models
{
    public class UserLicences
    {
        /// <summary>
        /// OfflineId is the local key that SQLite assigns automatically; Id is a separate ordinary
        /// column.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int OfflineId { get; set; }
        public int Id { get; set; }
        public string Fk_UserId { get; set; }
        public int ProductId { get; set; }
        public int FK_LiscenceId { get; set; }
        public string ProductName { get; set; }
        public bool IsPhysicalProduct { get; set; }
        public bool IsInfinite { get; set; }
        public int DurationOfLiscence { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime PurchaseDate { get; set; }
        public string FK_ProductContentStockCode { get; set; }
        public string imageNameLocation { get; set; }
        public int PageOffset { get; set; }
        public string ProductType { get; set; }
        public bool IsDownloaded { get; set; }
    	public string ItemStatus { get; set; }

    }
}
