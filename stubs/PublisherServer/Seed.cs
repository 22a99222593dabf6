// Stands in for the publisher's database: the records of seed.json that the publisher server stand-in serves.
namespace PublisherServer;

public class Seed
{
    public List<User> Users { get; set; }
    public List<Product> Products { get; set; }
    public List<Licence> Licences { get; set; }
    public List<Licence> ResourceLicences { get; set; }
    public List<Media> Media { get; set; }
    public List<Link> Links { get; set; }
    public List<Assessment> Assessments { get; set; }
    public List<Note> Notes { get; set; }
    public List<Voucher> Vouchers { get; set; }
    public List<DictionaryWord> Dictionary { get; set; }
}

public class User
{
    public string Id { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
}

/// <summary>A book (with its PDF's file name and password) or a media pack (Type MEDIACOLLECTION).</summary>
public class Product
{
    public int ProductId { get; set; }
    public string StockCode { get; set; }
    public string Name { get; set; }
    public string Image { get; set; }
    public string Type { get; set; }
    public int Pages { get; set; }
    public int PageOffset { get; set; }
    public string File { get; set; }
    public string Password { get; set; }
}

public class Licence
{
    public int Id { get; set; }
    public string UserId { get; set; }
    public string StockCode { get; set; }
    public int Duration { get; set; }
    public bool IsInfinite { get; set; }
    public DateTime PurchaseDate { get; set; }
    public DateTime ExpiryDate { get; set; }
}

public class Media
{
    public int Id { get; set; }
    public int FK_PublisherId { get; set; } = 1;
    public string Title { get; set; }
    public string Description { get; set; }
    public string CopyrightLink { get; set; }
    public string Copyright { get; set; }
    public string Tags { get; set; }
    public string FileName { get; set; }
    public string FileType { get; set; }
    public string ThumbnailLocation { get; set; }
    public string GalleryItems { get; set; }
}

/// <summary>Media on a product's page (MediaType BOOK) or in a media pack (MEDIACOLLECTION).</summary>
public class Link
{
    public int ID { get; set; }
    public string StockCode { get; set; }
    public int MediaId { get; set; }
    public int PageNumber { get; set; }
    public string MediaType { get; set; }
}

public class Assessment
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string StockCode { get; set; }
    public string FileName { get; set; }
    public List<Split> Splits { get; set; }
}

public class Split
{
    public int UnitNumber { get; set; }
    public int PageNumber { get; set; }
}

public class Note
{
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
}

public class Voucher
{
    public string Code { get; set; }
    public string StockCode { get; set; }
    public int Days { get; set; }
    public bool Used { get; set; }
}

public class DictionaryWord
{
    public int ID { get; set; }
    public string Word { get; set; }
    public string Description { get; set; }
    public string Language { get; set; }
    public string TypeOfWord { get; set; }
}
