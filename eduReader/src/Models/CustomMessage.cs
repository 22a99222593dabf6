namespace eduReader.Models
{
    /// <summary>
    /// Outcome of a server call that returns no data: IsError with the reason in Content.
    /// </summary>
    public class CustomMessage
    {
        public string Content { get; set; }
        public bool IsError { get; set; }
    }
}
