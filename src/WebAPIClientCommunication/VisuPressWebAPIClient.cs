/*
 * Wraps a VisuPress web API as async calls that move customers as JSON and their pictures as PNG
 * bytes. Each public method builds a route, and CreateUri joins it onto the host address and API
 * prefix given to the constructor. The request then goes through GetJsonAsync, SendAsync or an
 * image method of its own. All of them share one HttpClient, and any bearer token is set on it
 * once at construction. Failures are caught and logged, so callers get null or false instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Helpers;
using VisuPress.Authentication;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Serializing;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Talks HTTP to the VisuPress web API server: customers as JSON core data, their images as PNG.
    /// Routes under "serverHostAddress/apiPrefix/": connection, customers, customers/{accountNumber},
    /// customers/{accountNumber}/shortinfo and customers/{accountNumber}/image.
    /// </summary>
    public class VisuPressWebAPIClient : IMasterDataClient
    {
        #region Member

        /// <summary>
        /// One client per instance, so the default Authorization header set in the constructor
        /// rides on every request this object sends.
        /// </summary>
        private readonly HttpClient m_HttpClient = new HttpClient();
        private readonly string m_ServerHostAddress;

        #endregion Member

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serverHostAddress">The server, for example "http://127.0.0.1:5080/".</param>
        /// <param name="apiPrefix">The path of the web API on the server, for example "api/v1".</param>
        /// <param name="authorizedUser">The signed in user whose access token is sent with each request; null for none.</param>
        public VisuPressWebAPIClient(string serverHostAddress, string apiPrefix, UserModel authorizedUser)
        {
            m_ServerHostAddress = serverHostAddress;
            WebAPIPrefix = apiPrefix;
            // A null user or an empty token leaves the request unauthenticated; the header is
            // fixed here and never changes later.
            if (!string.IsNullOrEmpty(authorizedUser?.AccessToken))
            {
                m_HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authorizedUser.AccessToken);
            }
        }

        #endregion Constructors

        #region IMasterDataClient

        /// <inheritdoc/>
        public string WebAPIPrefix { get; }

        /// <inheritdoc/>
        public async Task<bool> CheckWebAPIServerConnection()
        {
            return await SendAsync(HttpMethod.Get, "connection");
        }

        /// <inheritdoc/>
        public async Task<List<CustomerShortInfo>> Http_GetCustomerListAsync()
        {
            return await GetJsonAsync<List<CustomerShortInfo>>("customers");
        }

        /// <inheritdoc/>
        public async Task<CustomerShortInfo> Http_GetCustomerShortInfoAsync(string accountNumber)
        {
            return await GetJsonAsync<CustomerShortInfo>(CustomerRoute(accountNumber) + "/shortinfo");
        }

        /// <inheritdoc/>
        public async Task<HumanPatientDataCore> Http_GetCustomerAsync(string accountNumber)
        {
            return await GetJsonAsync<HumanPatientDataCore>(CustomerRoute(accountNumber));
        }

        /// <inheritdoc/>
        public async Task<bool> Http_PostCustomerAsync(string accountNumber, HumanPatientDataCore customer)
        {
            string json = await CustomSerializer.SerializeJson(customer, false);
            // A null result from serialization short-circuits to false, so no request is sent.
            return json != null && await SendAsync(HttpMethod.Post, CustomerRoute(accountNumber), new StringContent(json, Encoding.UTF8, "application/json"));
        }

        /// <inheritdoc/>
        public async Task<bool> Http_DeleteCustomerAsync(string accountNumber)
        {
            return await SendAsync(HttpMethod.Delete, CustomerRoute(accountNumber));
        }

        /// <inheritdoc/>
        public async Task<BitmapImage> Http_GetCustomerImageAsync(string accountNumber)
        {
            try
            {
                // CustomerRoute is evaluated inside the try here, so a null account number is
                // logged and yields null. The JSON and delete methods evaluate it before their
                // helper's try, so there it reaches the caller.
                using (var response = await m_HttpClient.GetAsync(CreateUri(CustomerRoute(accountNumber) + "/image")))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // The raw response bytes are turned into Base64 and passed to ImageUtil
                        // for decoding; any non-success status falls through to null.
                        return ImageUtil.Base64StringToBitmap(Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync()));
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"{nameof(Http_GetCustomerImageAsync)}({accountNumber}) failed!", ex);
            }
            return null;
        }

        /// <inheritdoc/>
        public async Task<bool> Http_PutCustomerImageAsync(string accountNumber, BitmapImage image, string fileName)
        {
            try
            {
                // The image is re-encoded as a single PNG frame. A null image or an encoding error
                // lands in the catch and gives false.
                BitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(image));
                using (var stream = new MemoryStream())
                {
                    pngEncoder.Save(stream);
                    var content = new ByteArrayContent(stream.ToArray());
                    content.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                    // A null fileName is sent as an empty value. Escaping keeps characters such as
                    // '&' or '#' inside the query value; for example "a b.png" becomes
                    // "a%20b.png".
                    return await SendAsync(HttpMethod.Put, CustomerRoute(accountNumber) + "/image?fileName=" + Uri.EscapeDataString(fileName ?? ""), content);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"{nameof(Http_PutCustomerImageAsync)}({accountNumber}) failed!", ex);
            }
            return false;
        }

        /// <inheritdoc/>
        public async Task<bool> Http_DeleteCustomerImageAsync(string accountNumber)
        {
            return await SendAsync(HttpMethod.Delete, CustomerRoute(accountNumber) + "/image");
        }

        #endregion IMasterDataClient

        #region Methods

        private static string CustomerRoute(string accountNumber)
        {
            // Escaping keeps the account number to one path segment, so "A/7" becomes
            // "customers/A%2F7" and does not add a level. EscapeDataString throws
            // ArgumentNullException on null.
            return "customers/" + Uri.EscapeDataString(accountNumber);
        }

        private Uri CreateUri(string route)
        {
            return new Uri($"{m_ServerHostAddress.TrimEnd('/')}/{WebAPIPrefix.Trim('/')}/{route}");
        }

        /// <summary>
        /// Returns null for a failed status, a thrown exception or a null deserialization result
        /// alike, so callers cannot tell these cases apart.
        /// </summary>
        private async Task<T> GetJsonAsync<T>(string route) where T : class
        {
            try
            {
                using (var response = await m_HttpClient.GetAsync(CreateUri(route)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return await CustomSerializer.DeserializeJson<T>(await response.Content.ReadAsStringAsync(), false);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"GET {route} failed!", ex);
            }
            return null;
        }

        /// <summary>
        /// Reports only whether the status code was 2xx. Network errors and invalid URIs are logged
        /// and give false.
        /// </summary>
        private async Task<bool> SendAsync(HttpMethod method, string route, HttpContent content = null)
        {
            try
            {
                // Disposing the request also disposes the content given to it, so each call needs
                // fresh HttpContent.
                using (var request = new HttpRequestMessage(method, CreateUri(route)) { Content = content })
                using (var response = await m_HttpClient.SendAsync(request))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"{method} {route} failed!", ex);
            }
            return false;
        }

        #endregion Methods
    }
}
