/*
 * Calls the publisher's JSON API through one shared HttpClient. Every request goes through Send,
 * which joins ApiRoot with the relative path and adds a Basic header. The header uses the
 * credentials passed in or, if none are passed, those Login stored. Login must succeed before the
 * other calls can send real credentials. Only the user name is kept in secure storage; the
 * password is not. Get throws on any non-success status. Count and some wrappers turn any failure
 * into null. Message never throws and always returns a CustomMessage.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using eduReader.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.SecureStorage;

namespace eduReader
{
    /// <summary>
    /// Calls the publisher's API as the signed-in user (HTTP Basic credentials on every request).
    /// </summary>
    public static class RestService
    {
        /// <summary>
        /// Every request path is relative to this root.
        /// </summary>
        const string ApiRoot = "http://publisher.example:53294/api/";

        /// <summary>
        /// One client is shared by all calls, and its 30-second timeout applies to each request.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Set only by a successful Login. Before that both are null, and Send builds the
        /// credentials ":".
        /// </summary>
        static string UserName;
        static string Password;

        #region Account
        /// <summary>
        /// True when the server accepts the credentials, false when it refuses them; throws when it cannot be reached.
        /// The accepted user is remembered for GetUserName and the later calls.
        /// </summary>
        public static async Task<bool> Login(string username, string password)
        {
            // Passes the credentials explicitly, because the stored fields still hold the previous
            // user or nothing.
            var response = await Send(HttpMethod.Post, "login", null, username, password);

            // Only 401 means refused. Any other non-success status throws at
            // EnsureSuccessStatusCode, and an unreachable server throws from Send.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return false;
            }

            response.EnsureSuccessStatusCode();

            // Stored only after the server accepts them, so a refused login keeps the earlier
            // user.
            UserName = username;
            Password = password;
            CrossSecureStorage.Current.SetValue("UserName", username);
            return true;
        }

        /// <summary>
        /// The signed-in user, or after an offline login the last user the server accepted
        /// </summary>
        public static string GetUserName()
        {
            // After a restart the fields are null, so the name comes from secure storage. Send
            // does not use this fallback.
            return UserName ?? CrossSecureStorage.Current.GetValue("UserName");
        }
        #endregion

        #region Licences
        public static Task<List<UserLicences>> GetUserLicences() => Get<List<UserLicences>>("licences");

        public static Task<int?> GetTotalUserLicences() => Count("licences/count");

        /// <summary>
        /// Any failure, whether network, status or JSON, returns null instead of throwing.
        /// </summary>
        public static async Task<List<DownloadResponse>> GetDownloadValue(int LicenceId)
        {
            try
            {
                return await Get<List<DownloadResponse>>("licences/" + LicenceId + "/download");
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Task<List<UserResourceLicences>> GetUserResourceLicences() => Get<List<UserResourceLicences>>("resourcelicences");

        /// <summary>
        /// EscapeDataString keeps the code as a single path segment. For example, "AB 12/3" becomes
        /// "AB%2012%2F3".
        /// </summary>
        public static Task<CustomMessage> ClaimVoucherCodeLicence(string VoucherCode) => Message(HttpMethod.Post, "vouchers/" + Uri.EscapeDataString(VoucherCode));
        #endregion

        #region Notes
        public static Task<List<UserNotes>> GetUserNotes() => Get<List<UserNotes>>("notes");

        public static Task<int?> GetTotalUserNotes() => Count("notes/count");

        /// <summary>
        /// The server's answer, whose "Status" is 1 when the note was saved (0 when it was refused)
        /// </summary>
        public static async Task<JObject> AddNewNote(string NoteContent, int PageNumber, int CategoryId, string SourceID, string NoteTitle, string BookTitle)
        {
            var response = await Send(HttpMethod.Post, "notes", new UserNotes
            {
                NoteContent = NoteContent,
                PageNumber = PageNumber,
                CategoryId = CategoryId,
                SourceID = SourceID,
                NoteTitle = NoteTitle,
                BookTitle = BookTitle
            });

            // A non-success status yields {"Status": 0}. Network errors and an unparsable success
            // body still throw.
            return response.IsSuccessStatusCode ? JObject.Parse(await response.Content.ReadAsStringAsync()) : new JObject { ["Status"] = 0 };
        }

        public static Task<CustomMessage> UpdateNote(int NoteId, string NoteContent) => Message(HttpMethod.Put, "notes/" + NoteId, new UserNotes { NoteID = NoteId, NoteContent = NoteContent });

        public static Task<CustomMessage> DeleteUserNoteById(int NoteId) => Message(HttpMethod.Delete, "notes/" + NoteId);
        #endregion

        #region Media
        public static Task<List<PublisherMediaLink>> GetMediaLinksForUserProducts() => Get<List<PublisherMediaLink>>("media/links");

        public static Task<List<PublisherMedia>> GetMediaLinkItemsForUserProducts() => Get<List<PublisherMedia>>("media/items");

        public static Task<int?> GetTotalUserMediaItems() => Count("media/items/count");

        public static Task<List<PublisherMedia>> GetMediaOfProduct(string StockCode) => Get<List<PublisherMedia>>("media/product/" + Uri.EscapeDataString(StockCode));

        public static Task<List<PublisherMediaLink>> GetResourceMediaLinksForUserProducts(string StockCode) => Get<List<PublisherMediaLink>>("media/product/" + Uri.EscapeDataString(StockCode) + "/links");

        public static Task<PublisherMedia> GetMediaItemDetails(int MediaId) => Get<PublisherMedia>("media/" + MediaId);
        #endregion

        #region Assessments
        public static Task<List<AssessmentSplit>> GetUserAssessmentSplits() => Get<List<AssessmentSplit>>("assessments/splits");

        public static Task<int?> GetTotalUserAssessmentSplits() => Count("assessments/splits/count");

        /// <summary>
        /// The file name of the assessment's zip on the server, null when it cannot be had
        /// </summary>
        public static async Task<string> GetAssessmentDownloadLocation(int AssessmentId)
        {
            try
            {
                return await Get<string>("assessments/" + AssessmentId + "/location");
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Dictionary
        public static Task<List<DictionaryDefinition>> GetDictionaryDefinition(string SearchTerm, bool MatchCase)
        {
            // For example, "café" with MatchCase true gives
            // "dictionary?term=caf%C3%A9&matchCase=true".
            return Get<List<DictionaryDefinition>>("dictionary?term=" + Uri.EscapeDataString(SearchTerm) + "&matchCase=" + (MatchCase ? "true" : "false"));
        }
        #endregion

        #region Requests
        static Task<HttpResponseMessage> Send(HttpMethod Method, string Path, object Body = null, string User = null, string Pass = null)
        {
            var request = new HttpRequestMessage(Method, ApiRoot + Path);
            // For example, "user" and "pass" become "user:pass", which is sent as "Basic
            // dXNlcjpwYXNz".
            string credentials = (User ?? UserName) + ":" + (Pass ?? Password);
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));

            // The body is sent as UTF-8 JSON only when one is given, so GET and DELETE requests
            // carry no content.
            if (Body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(Body), Encoding.UTF8, "application/json");
            }

            return Client.SendAsync(request);
        }

        /// <summary>
        /// Throws HttpRequestException on a non-success status. Otherwise it deserializes the whole
        /// body as T.
        /// </summary>
        static async Task<T> Get<T>(string Path)
        {
            var response = await Send(HttpMethod.Get, Path);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        static async Task<int?> Count(string Path)
        {
            try
            {
                // Any failure returns null, so a caller can tell "unknown" from a real count of 0.
                return await Get<int>(Path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the server's CustomMessage when the body deserializes to one. For example, a 404
        /// with {"Content":"Not found","IsError":false} comes back with IsError true. An empty
        /// body, bad JSON or any exception falls through to the generic error message.
        /// </summary>
        static async Task<CustomMessage> Message(HttpMethod Method, string Path, object Body = null)
        {
            try
            {
                var response = await Send(Method, Path, Body);
                var message = JsonConvert.DeserializeObject<CustomMessage>(await response.Content.ReadAsStringAsync());
                if (message != null)
                {
                    // A success flag from the server is overridden whenever the HTTP status itself
                    // is not a success.
                    message.IsError = message.IsError || !response.IsSuccessStatusCode;
                    return message;
                }
            }
            catch (Exception)
            {
            }

            return new CustomMessage { Content = "Something  Went Wrong", IsError = true };
        }
        #endregion
    }
}
