/*
 * Wraps every call the app makes to its ratings backend, plus one call to a Places autocomplete
 * endpoint, behind a lazily created singleton that owns a single HttpClient. Each public method
 * checks connectivity first, and for protected endpoints also checks the current user's token from
 * Global. It then builds a JSON, form-urlencoded or multipart body, sends it, and deserializes the
 * reply with lenient JSON settings. Any failure collapses to null or false, and some methods turn
 * server error JSON into newline-separated text. The Authorization header lives on the shared
 * client, so a token set by one call stays on every later request, including calls that never set
 * it.
 */
using Plugin.Connectivity;
using Plugin.FilePicker.Abstractions;
using Plugin.Media.Abstractions;
using System;
using System.Net;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;
using OneSignalSDK.Xamarin;

namespace CyroTro
{
    /// <summary>
    /// All members are reached through Instance, because the constructor is private; callers get
    /// Task results and never see an HttpResponseMessage or an exception from the send.
    /// </summary>
    public class NetworkManager
    {
        /// <summary>
        /// Built by the Instance getter on first access and never replaced in this class, so every
        /// caller shares the same client and header state.
        /// </summary>
        private static NetworkManager instance;
        /// <summary>
        /// Shared by every backend call; GooglePlace is the only method that uses its own client.
        /// Methods that set DefaultRequestHeaders.Authorization leave it in place, so later
        /// requests on this client keep sending that token until another call overwrites it.
        /// </summary>
        private HttpClient client;

        /// <summary>
        /// Read once when the type initializes. Besides being the client's BaseAddress, it is
        /// stripped out of absolute paging URLs in ArtistList, EvaluationValidated and
        /// EvaluationQueued to turn them back into relative paths.
        /// </summary>
        public static readonly string HOST = Environment.GetEnvironmentVariable("CYROTRO_API_HOST") ?? "http://ratings-api.example";

        /// <summary>
        /// Relative paths resolved against HOST through the client's BaseAddress; the detail paths
        /// are completed by appending an id and a trailing slash.
        /// </summary>
        public const string PATH_LOGIN = "/api-token-auth/";
        public const string PATH_SIGNUP = "/api/signin/";
        public const string PATH_ME_DETAIL = "api/users/me/";
        public const string PATH_USER_DETAIL = "/api/users/detail/";
        public const string PATH_USER_DETAIL_UPDATE = "/api/users/me/update-detail/";
        public const string PATH_ARTIST_LIST = "/api/artists/list/";
        public const string PATH_ARTIST_LIST_LAST = "/api/artists/list/last/";
        public const string PATH_ARTIST_DETAIL = "/api/artists/detail/";
        public const string PATH_ARTIST_LIST_TOP = "/api/artists/list/top-rated/";
        public const string PATH_ARTIST_SEARCH = "/api/artists/search/";
        public const string PATH_EVALUATION = "/api/users/requests/list/";
        public const string PATH_EVALUATION_DETAIL = "/api/users/requests/detail/";
        public const string PATH_EVALUATION_VALIDATED = "/api/users/requests/validated/list/";
        public const string PATH_EVALUATION_QUEUED = "/api/users/requests/queued/list/";
        public const string PATH_EVALUATION_REQUEST = "/api/users/requests/send/";
        public const string PATH_PASSWORD_FORGOT = "/api/forgot/";
        public const string PATH_PASSWORD_CHANGE = "/api/users/me/change-password/";
        public const string PATH_PUSH_NOTIFICATION = "/api/users/me/set-push/";
        public const string PATH_ARTIST_GEO = "/api/artists/list/geo/";
        /// <summary>
        /// A composite format string rather than a plain path: DeleteUser fills {0} with the user
        /// id, so "42" gives "/api/users/42/delete/".
        /// </summary>
        public const string PATH_DELETE_USER = "/api/users/{0}/delete/";

        /// <summary>
        /// Holds the cancellation source of the search request in flight, so that a new
        /// ArtistSearch can cancel the previous one before starting its own.
        /// </summary>
        private CancellationTokenSource searchTokenSource;
        /// <summary>
        /// Shared by every deserialization: members the model lacks and nulls in the JSON are
        /// skipped instead of throwing, so extra or empty server fields do not turn a 2xx reply
        /// into a null result.
        /// </summary>
        private JsonSerializerSettings json_settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        /// <summary>
        /// Private so that the only way to get an instance is the Instance property, which also
        /// configures the client.
        /// </summary>
        private NetworkManager()
        {
            // empty
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static NetworkManager Instance
        {
            get
            {
                // The client is created and configured only on this first pass, so BaseAddress and
                // Timeout are set exactly once, before any request can use them.
                if (instance == null)
                {
                    instance = new NetworkManager();
                    instance.client = new HttpClient();
                    instance.client.BaseAddress = new System.Uri(HOST);

                    // A 300-second limit per request; when it runs out HttpClient raises
                    // TaskCanceledException, which each method catches and maps to null or false.
                    instance.client.Timeout = TimeSpan.FromSeconds(300);
                }
                return instance;
            }
        }

        /// <summary>
        /// Posts the trimmed credentials as JSON and returns the deserialized User on a 2xx reply.
        /// Offline, a null argument, a non-success status or any exception all yield null. It does
        /// not set Authorization itself, so a header left by an earlier call is still sent.
        /// </summary>
        public async Task<User> Login(string usr, string pwd)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (usr == null || pwd == null)
                {
                    return null;
                }

                // Both values are trimmed before sending, so " bob " logs in as "bob"; a password
                // with intended outer spaces loses them too.
                var dictionary = new Dictionary<string, string> { { "username", usr.Trim() }, { "password", pwd.Trim() } };
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(dictionary, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                try
                {
                    var response = await client.PostAsync(PATH_LOGIN, content);

                    if (response.IsSuccessStatusCode)
                    {
                        // The token and the other user fields come from this reply; later
                        // authenticated calls read the token back through
                        // Global.Instance.currentUser, not from here.
                        var user = JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync(), json_settings);
                        return user;
                    }

                    return null;
                }
                catch (TaskCanceledException ex)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the registration form as multipart with optional avatar and curriculum parts plus
        /// every non-null parameter. Success returns the server's User. A non-success status
        /// returns a User whose only meaningful field is error_txt. Offline or a thrown exception
        /// returns null, so callers can tell the cases apart.
        /// </summary>
        public async Task<User> Signup(Dictionary<string, object> parameters, MediaFile file, FileData curriculum, ByteArrayContent fileContent)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var form = new MultipartFormDataContent();

                if (file != null)
                {
                    // The whole picked media stream is buffered into a byte array before the part
                    // is built, and the StreamContent wrapper is disposed right after the read.
                    var theStream = new StreamContent(file.GetStream());
                    var byteContent = new ByteArrayContent(await theStream.ReadAsByteArrayAsync());
                    theStream.Dispose();
                    byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse(@"multipart/form-data");
                    // The part's file name is the media file's local path as reported by the
                    // picker.
                    form.Add(byteContent, "avatar", file.Path);
                }

                if (curriculum != null)
                {
                    // The bytes for the curriculum part come from the fileContent argument;
                    // curriculum only decides whether the part is added and supplies its file
                    // name. fileContent therefore has to be non-null whenever curriculum is.
                    form.Add(fileContent, "curriculum_vitae", curriculum.FileName);
                }

                // Values are sent as their ToString text and null entries are skipped, so an int 3
                // becomes "3" and a bool true becomes "True".
                foreach (var item in parameters)
                {
                    if (item.Value != null)
                    {
                        var content = new StringContent(item.Value.ToString(), Encoding.UTF8, "multipart/form-data");
                        form.Add(content, item.Key);
                    }
                }

                try
                {
                    var response = await client.PostAsync(PATH_SIGNUP, form);

                    if (response.IsSuccessStatusCode)
                    {
                        var user = JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync(), json_settings);
                        return user;
                    }
                    else
                    {
                        var txt = "";

                        // Flattens any error JSON into text by collecting every scalar token that
                        // is not a property name, one per line. For example
                        // {"username":["taken"],"email":["bad"]} becomes "taken\nbad\n"; an empty
                        // body gives "".
                        using (var jsonReader = new JsonTextReader(new StringReader(await response.Content.ReadAsStringAsync())))
                        {
                            while (jsonReader.Read())
                            {
                                if (jsonReader.Value != null && jsonReader.TokenType != JsonToken.PropertyName)
                                {
                                    txt += $"{jsonReader.Value}\n";
                                }
                            }
                        }

                        // The error is carried inside a User, so a non-null result is not proof of
                        // success; callers check error_txt.
                        var user = new User { error_txt = txt };
                        return user;
                    }
                }
                catch (TaskCanceledException ex)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Authenticated PUT that mirrors Signup: same avatar handling, parameter rules and
        /// error-text flattening. The curriculum bytes come from curriculum.DataArray and go in a
        /// field named "curriculum" rather than "curriculum_vitae". Returns null when offline, when
        /// the token is null, or on an exception.
        /// </summary>
        public async Task<User> UpdateDetail(Dictionary<string, object> parameters, MediaFile file, FileData curriculum)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // currentUser is dereferenced before any try block, so it must already be set when
                // this is called.
                if (Global.Instance.currentUser.token != null)
                {
                    // Written onto the shared client's default headers, so the token also rides on
                    // every later request that does not set its own.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);

                    var form = new MultipartFormDataContent();

                    if (file != null)
                    {
                        var theStream = new StreamContent(file.GetStream());
                        var byteContent = new ByteArrayContent(await theStream.ReadAsByteArrayAsync());
                        theStream.Dispose();
                        byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse(@"multipart/form-data");
                        form.Add(byteContent, "avatar", file.Path);
                    }

                    if (curriculum != null)
                    {
                        // The picked file's bytes are sent as they are held in memory; nothing
                        // here limits their size.
                        var curriculumContent = new ByteArrayContent(curriculum.DataArray);
                        curriculumContent.Headers.ContentType = MediaTypeHeaderValue.Parse(@"multipart/form-data");
                        form.Add(curriculumContent, "curriculum", curriculum.FileName);
                    }

                    foreach (var item in parameters)
                    {
                        if (item.Value != null)
                        {
                            var content = new StringContent(item.Value.ToString(), Encoding.UTF8, "multipart/form-data");
                            form.Add(content, item.Key);
                        }
                    }

                    try
                    {
                        // PUT rather than POST, to the user detail update endpoint; the form
                        // carries only the fields and files supplied by the caller.
                        var response = await client.PutAsync(PATH_USER_DETAIL_UPDATE, form);

                        if (response.IsSuccessStatusCode)
                        {
                            var user = JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync(), json_settings);
                            return user;
                        }
                        else
                        {
                            var txt = "";

                            using (var jsonReader = new JsonTextReader(new StringReader(await response.Content.ReadAsStringAsync())))
                            {
                                while (jsonReader.Read())
                                {
                                    if (jsonReader.Value != null && jsonReader.TokenType != JsonToken.PropertyName)
                                    {
                                        txt += $"{jsonReader.Value}\n";
                                    }
                                }
                            }

                            var user = new User { error_txt = txt };
                            return user;
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// GET without setting Authorization; returns the deserialized list on 2xx, otherwise null.
        /// </summary>
        public async Task<ArtistList> ArtistListTopRated()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var response = await client.GetAsync(PATH_ARTIST_LIST_TOP);

                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<ArtistList>(await response.Content.ReadAsStringAsync(), json_settings);
                        return result;
                    }

                    return null;
                }
                catch (TaskCanceledException ex)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches one page of artists. A null url loads the first page; otherwise url is an
        /// absolute next-page link from a previous result, and removing HOST turns it into a
        /// relative path. For example HOST + "/api/artists/list/?page=2" becomes
        /// "/api/artists/list/?page=2".
        /// </summary>
        public async Task<ArtistList> ArtistList(string url)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var pathurl = PATH_ARTIST_LIST;
                if (url != null)
                {
                    // A link that does not contain HOST stays absolute, and HttpClient then
                    // requests it as given, ignoring BaseAddress.
                    pathurl = url.Replace(HOST, "");
                }

                try
                {
                    var response = await client.GetAsync(pathurl);

                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<ArtistList>(await response.Content.ReadAsStringAsync(), json_settings);
                        return result;
                    }

                    return null;
                }
                catch (TaskCanceledException ex)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Authenticated POST of the coordinates as a form-urlencoded body; returns the matching
        /// artists or null.
        /// </summary>
        public async Task<ArtistList> ArtistGeo(double lat, double lng)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);

                    // double.ToString follows the current culture, so a comma decimal separator is
                    // swapped for a dot. In a comma-decimal locale 45.46 and 9.19 come out as
                    // "lat=45.46&lng=9.19" instead of "45,46".
                    var content = new StringContent("lat=" + lat.ToString().Replace(",", ".") + "&" + "lng=" + lng.ToString().Replace(",", "."), Encoding.UTF8, "application/x-www-form-urlencoded");

                    try
                    {
                        var response = await client.PostAsync(PATH_ARTIST_GEO, content);

                        if (response.IsSuccessStatusCode)
                        {
                            var result = JsonConvert.DeserializeObject<ArtistList>(await response.Content.ReadAsStringAsync(), json_settings);
                            return result;
                        }

                        return null;
                    }
                    catch (TaskCanceledException ex)
                    {
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same shape as ArtistListTopRated for the latest-artists endpoint: GET without setting
        /// Authorization, list on 2xx, null otherwise.
        /// </summary>
        public async Task<ArtistList> ArtistLast()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var response = await client.GetAsync(PATH_ARTIST_LIST_LAST);
                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<ArtistList>(await response.Content.ReadAsStringAsync(), json_settings);
                        return result;
                    }

                    return null;
                }
                catch (TaskCanceledException ex)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public async Task<Artist> ArtistDetail(string pk)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // pk is appended as given between the detail path and a trailing slash, so
                    // "12" requests "/api/artists/detail/12/".
                    var response = await client.GetAsync(PATH_ARTIST_DETAIL + pk + "/");
                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<Artist>(await response.Content.ReadAsStringAsync(), json_settings);
                        return result;
                    }

                    return null;
                }
                catch (TaskCanceledException ex)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Authenticated POST of the search text that supersedes any search still running. Returns
        /// a plain list rather than a paged ArtistList. Non-success, cancellation and other
        /// exceptions all return null.
        /// </summary>
        public async Task<List<Artist>> ArtistSearch(string stringa)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    // The text is percent-escaped for the form body, so "van gogh" is sent as
                    // "stringa=van%20gogh".
                    var content = new StringContent("stringa=" + Uri.EscapeDataString(stringa), Encoding.UTF8, "application/x-www-form-urlencoded");

                    try
                    {
                        // Cancelling the previous source makes that earlier call's PostAsync
                        // throw; the single catch below turns it into null, so a superseded search
                        // returns null to its caller.
                        searchTokenSource?.Cancel();
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);
                        // Each search gets a fresh source, because a cancelled
                        // CancellationTokenSource cannot be reused.
                        searchTokenSource = new CancellationTokenSource();
                        var response = await client.PostAsync(PATH_ARTIST_SEARCH, content, searchTokenSource.Token);
                        // Cleared once a response arrives, so a later search does not cancel a
                        // request that has already finished.
                        searchTokenSource = null;

                        if (response.IsSuccessStatusCode)
                        {
                            var result = JsonConvert.DeserializeObject<List<Artist>>(await response.Content.ReadAsStringAsync(), json_settings);
                            return result;
                        }

                        return null;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Authenticated GET of the user's request list, returned exactly as the server orders it;
        /// null on any failure.
        /// </summary>
        public async Task<EvaluationList> Evaluation()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    try
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);
                        var response = await client.GetAsync(PATH_EVALUATION);

                        if (response.IsSuccessStatusCode)
                        {
                            var result = JsonConvert.DeserializeObject<EvaluationList>(await response.Content.ReadAsStringAsync(), json_settings);
                            return result;
                        }

                        return null;
                    }
                    catch (TaskCanceledException ex)
                    {
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Pages through the validated requests the same way ArtistList pages artists, with a null
        /// url meaning the first page. Needs a token and returns null on any failure.
        /// </summary>
        public async Task<EvaluationList> EvaluationValidated(string url)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    var pathurl = PATH_EVALUATION_VALIDATED;
                    if (url != null)
                    {
                        pathurl = url.Replace(HOST, "");
                    }

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);

                    try
                    {
                        var response = await client.GetAsync(pathurl);

                        if (response.IsSuccessStatusCode)
                        {
                            var result = JsonConvert.DeserializeObject<EvaluationList>(await response.Content.ReadAsStringAsync(), json_settings);
                            // Reorders only the entries of this page by pk, highest first, so pks
                            // 3, 7, 5 come back as 7, 5, 3. If the reply has no results list, the
                            // sort throws ArgumentNullException, which the catch below turns into
                            // null.
                            result.results = result.results.OrderByDescending(o => o.pk).ToList();

                            return result;
                        }

                        return null;
                    }
                    catch (TaskCanceledException ex)
                    {
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same as EvaluationValidated, for the queued list endpoint.
        /// </summary>
        public async Task<EvaluationList> EvaluationQueued(string url)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    var pathurl = PATH_EVALUATION_QUEUED;
                    if (url != null)
                    {
                        pathurl = url.Replace(HOST, "");
                    }

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);

                    try
                    {
                        var response = await client.GetAsync(pathurl);

                        if (response.IsSuccessStatusCode)
                        {
                            var result = JsonConvert.DeserializeObject<EvaluationList>(await response.Content.ReadAsStringAsync(), json_settings);
                            // The same per-page pk-descending sort, with the same null-results
                            // outcome.
                            result.results = result.results.OrderByDescending(o => o.pk).ToList();

                            return result;
                        }
                        return null;
                    }
                    catch (TaskCanceledException ex)
                    {
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Authenticated GET of one request; the int pk is formatted into the path, so 5 requests
        /// "/api/users/requests/detail/5/".
        /// </summary>
        public async Task<Evaluation> EvaluationDetail(int pk)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);

                    try
                    {
                        var response = await client.GetAsync(PATH_EVALUATION_DETAIL + pk.ToString() + "/");

                        if (response.IsSuccessStatusCode)
                        {
                            var result = JsonConvert.DeserializeObject<Evaluation>(await response.Content.ReadAsStringAsync(), json_settings);
                            return result;
                        }

                        return null;
                    }
                    catch (TaskCanceledException ex)
                    {
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the multipart evaluation request from the draft in
        /// Global.Instance.currentUser.request and posts it. Returns true only on a 2xx status.
        /// Offline, no token, a non-success status or a send exception give false. Errors while
        /// building the form are outside the try and reach the caller.
        /// </summary>
        public async Task<bool> EvaluationRequest()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);

                    var form = new MultipartFormDataContent();

                    if (Global.Instance.currentUser.request.Photo_Front != null)
                    {
                        // Each photo must be a StreamImageSource; the cast and the stream read
                        // happen before the try, so another ImageSource type throws to the caller.
                        // The default CancellationToken cannot be cancelled, so the read always
                        // runs to completion.
                        var theStream = new StreamContent(await ((StreamImageSource)Global.Instance.currentUser.request.Photo_Front).Stream(new System.Threading.CancellationToken()));
                        var byteContent = new ByteArrayContent(await theStream.ReadAsByteArrayAsync());
                        byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse(@"multipart/form-data");
                        // Each of the three photos uses the same steps: buffer the stream into
                        // bytes, then add the bytes under its own field name and stored file name.
                        form.Add(byteContent, "photo_front", Global.Instance.currentUser.request.Photo_Front_Name);
                    }

                    if (Global.Instance.currentUser.request.Photo_Back != null)
                    {
                        var theStream = new StreamContent(await ((StreamImageSource)Global.Instance.currentUser.request.Photo_Back).Stream(new System.Threading.CancellationToken()));
                        var byteContent = new ByteArrayContent(await theStream.ReadAsByteArrayAsync());
                        byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse(@"multipart/form-data");
                        form.Add(byteContent, "photo_back", Global.Instance.currentUser.request.Photo_Back_Name);
                    }

                    if (Global.Instance.currentUser.request.Photo_Signature != null)
                    {
                        var theStream = new StreamContent(await ((StreamImageSource)Global.Instance.currentUser.request.Photo_Signature).Stream(new System.Threading.CancellationToken()));
                        var byteContent = new ByteArrayContent(await theStream.ReadAsByteArrayAsync());
                        byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse(@"multipart/form-data");
                        form.Add(byteContent, "photo_signature", Global.Instance.currentUser.request.Photo_Signature_Name);
                    }

                    var request = Global.Instance.currentUser.request;
                    // Selected indexes are mapped to the key of the matching option, so Technique,
                    // Condition, Tipo and Catalogato must be valid indexes. printing_number is set
                    // to null when Tiratura is negative, and the loop below then leaves that field
                    // out.
                    var parameters = new Dictionary<string, string> { { "technique", request.technique_options[Global.Instance.currentUser.request.Technique].key }, { "base_artwork", request.Base_Artwork }, { "height_artwork", request.Height_Artwork }, { "depth_artwork", request.Depth_Artwork }, { "condition", request.condition_options[Global.Instance.currentUser.request.Condition].key }, { "type_artwork", request.tipo_options[Global.Instance.currentUser.request.Tipo].key }, { "printing_number", request.Tiratura < 0 ? null : request.tiratura_options[Global.Instance.currentUser.request.Tiratura].key }, { "cataloged", request.catalogato_options[Global.Instance.currentUser.request.Catalogato].key }, { "year_artwork", request.Year_Artwork }, { "artist_name", request.Artist_Name }, { "artist_pk", request.Artist_Pk } };
                    foreach (var item in parameters)
                    {
                        if (item.Value != null)
                        {
                            var content = new StringContent(item.Value.ToString(), Encoding.UTF8, "multipart/form-data");
                            form.Add(content, item.Key);
                        }
                    }

                    // Each selected checkbox adds another part with the same name "source", so two
                    // selected sources send two "source" fields. The four keys must differ,
                    // because Dictionary.Add throws on a duplicate.
                    var sources = new Dictionary<string, bool>();
                    sources.Add(request.SourceArtisti.key, request.SourceArtisti.selected);
                    sources.Add(request.SourcePrivati.key, request.SourcePrivati.selected);
                    sources.Add(request.SourceGallerie.key, request.SourceGallerie.selected);
                    sources.Add(request.SourceCollezioni.key, request.SourceCollezioni.selected);
                    foreach (var item in sources)
                    {
                        if (item.Value)
                        {
                            var content = new StringContent(item.Key, Encoding.UTF8, "multipart/form-data");
                            form.Add(content, "source");
                        }
                    }

                    // Same repeated-field scheme under the name "certification", with the same
                    // distinct-key requirement.
                    var certifications = new Dictionary<string, bool>();
                    certifications.Add(request.CertificationGalleria.key, request.CertificationGalleria.selected);
                    certifications.Add(request.CertificationAutentica.key, request.CertificationAutentica.selected);
                    certifications.Add(request.CertificationFondazione.key, request.CertificationFondazione.selected);
                    certifications.Add(request.CertificationNessuna.key, request.CertificationNessuna.selected);
                    foreach (var item in certifications)
                    {
                        if (item.Value)
                        {
                            var content = new StringContent(item.Key, Encoding.UTF8, "multipart/form-data");
                            form.Add(content, "certification");
                        }
                    }

                    // Declared outside the try so that only the send is guarded and the status
                    // check runs afterwards.
                    HttpResponseMessage response;
                    try
                    {
                        response = await client.PostAsync(PATH_EVALUATION_REQUEST, form);
                    }
                    catch (TaskCanceledException ex)
                    {
                        return false;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the email as JSON. Returns null both on success and when offline or on an
        /// exception. A non-success status returns the server's messages flattened one per line, so
        /// only a non-null value tells the caller something went wrong.
        /// </summary>
        public async Task<string> ForgotPassword(string email)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var parameters = new Dictionary<string, string> { { "email", email } };

                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(parameters, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                try
                {
                    var response = await client.PostAsync(PATH_PASSWORD_FORGOT, content);

                    if (response.IsSuccessStatusCode)
                    {
                        return null;
                    }

                    var txt = "";

                    // Same flattening as Signup: scalar values of the error JSON, skipping
                    // property names, each followed by a newline.
                    using (var jsonReader = new JsonTextReader(new StringReader(await response.Content.ReadAsStringAsync())))
                    {
                        while (jsonReader.Read())
                        {
                            if (jsonReader.Value != null && jsonReader.TokenType != JsonToken.PropertyName)
                            {
                                txt += $"{jsonReader.Value}\n";
                            }
                        }
                    }

                    return txt;
                }
                catch (TaskCanceledException ex)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Authenticated PUT of the old, new and confirmation passwords as JSON. Uses the
        /// ForgotPassword convention: null for success, offline, no token or an exception, and
        /// flattened error text for a non-success status.
        /// </summary>
        public async Task<string> ChangePassword(string old, string newpassword, string confirmpassword)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);

                    var parameters = new Dictionary<string, string> { { "password", old }, { "new_password", newpassword }, { "confirm_password", confirmpassword } };

                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(parameters, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    try
                    {
                        var response = await client.PutAsync(PATH_PASSWORD_CHANGE, content);

                        if (response.IsSuccessStatusCode)
                        {
                            return null;
                        }

                        var txt = "";

                        using (var jsonReader = new JsonTextReader(new StringReader(await response.Content.ReadAsStringAsync())))
                        {
                            while (jsonReader.Read())
                            {
                                if (jsonReader.Value != null && jsonReader.TokenType != JsonToken.PropertyName)
                                {
                                    txt += $"{jsonReader.Value}\n";
                                }
                            }
                        }

                        return txt;
                    }
                    catch (TaskCanceledException ex)
                    {
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Authenticated GET of another user's detail. On success it also switches push delivery on
        /// or off to match the returned receive_push flag. A non-success status, or a null token,
        /// falls through to the final return null.
        /// </summary>
        public async Task<UserDetail> UserDetail(string objectId)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);

                    try
                    {
                        var response = await client.GetAsync(PATH_USER_DETAIL + objectId + "/");
                        if (response.IsSuccessStatusCode)
                        {
                            var user = JsonConvert.DeserializeObject<UserDetail>(await response.Content.ReadAsStringAsync(), json_settings);

                            if (user != null)
                            {
                                // When push is enabled, the device is tagged with the signed-in
                                // user's object_id, not with the objectId that was requested.
                                if (user.receive_push)
                                {
                                    OneSignal.Default.PushEnabled = true;
                                    // The tag call is awaited inside the try, so if it throws, the
                                    // user detail that was already fetched is dropped and null is
                                    // returned.
                                    await OneSignal.Default.SendTag("userID", Global.Instance.currentUser.object_id);
                                }
                                else
                                {
                                    OneSignal.Default.PushEnabled = false;
                                }
                            }

                            return user;
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
            // Reached when the token is null or the status is not a success; offline returns
            // earlier.
            return null;
        }

        /// <summary>
        /// Sends {"receive_push": "1"} or "0" as JSON with PUT and returns true only on a 2xx
        /// status. It checks the token but does not set Authorization, so it relies on the header
        /// left on the shared client by an earlier authenticated call.
        /// </summary>
        public async Task<bool> PushNotification(bool toset)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    var data = new Dictionary<string, string>();
                    if (toset)
                    {
                        data.Add("receive_push", "1");
                    }
                    else
                    {
                        data.Add("receive_push", "0");
                    }

                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    HttpResponseMessage response;
                    try
                    {
                        response = await client.PutAsync(PATH_PUSH_NOTIFICATION, content);
                    }
                    catch (TaskCanceledException ex)
                    {
                        return false;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                }
            }

            // Covers offline, missing token and non-success status alike.
            return false;
        }

        /// <summary>
        /// Queries the Places autocomplete endpoint for city suggestions in Italian, using a fresh
        /// HttpClient without a base address or token header; returns the parsed result or null.
        /// </summary>
        public async Task<GooglePlace> GooglePlace(string search)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // A separate client, so the backend's BaseAddress, Timeout and Authorization
                // header do not apply to this request.
                var google = new HttpClient();

                try
                {
                    // The host can be overridden through an environment variable, and the search
                    // text is concatenated into the query string exactly as passed in.
                    var response = await google.GetAsync((Environment.GetEnvironmentVariable("CYROTRO_PLACES_HOST") ?? "https://maps.googleapis.com") + "/maps/api/place/autocomplete/json?input=" + search + "&types=(cities)&language=it_IT&key=YOUR_GOOGLE_PLACES_API_KEY");
                    if (response.IsSuccessStatusCode)
                    {
                        var place = JsonConvert.DeserializeObject<GooglePlace>(await response.Content.ReadAsStringAsync(), json_settings);
                        return place;
                    }

                    return null;
                }
                catch (TaskCanceledException ex)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Authenticated DELETE of the given user; true only on a 2xx status. Offline, a missing
        /// token, a non-success status and exceptions all give false.
        /// </summary>
        public async Task<bool> DeleteUser(string userId)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (Global.Instance.currentUser.token != null)
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);

                    try
                    {
                        // Fills the {0} placeholder of PATH_DELETE_USER with the given id.
                        var path = string.Format(PATH_DELETE_USER, userId);
                        var response = await client.DeleteAsync(path);
                        // The body is read and discarded; the result depends only on the status
                        // code checked next.
                        await response.Content.ReadAsStringAsync();
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                return true;
                            }
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        return false;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }

            // Reached for a null token or a non-success status; both count as failure.
            return false;
        }
    }
}
