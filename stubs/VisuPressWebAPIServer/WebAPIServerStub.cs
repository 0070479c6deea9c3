// Stand-in for the VisuPress web API server, which is outside code and not in this repository.
// It serves the routes that WebAPIClientCommunication.VisuPressWebAPIClient calls, keeping the
// customers and their images in memory by account number. It is not the real server: no sign-in,
// no database, no persistence.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.Serializing;

namespace VisuPressWebAPIServer
{
    /// <summary>
    /// Serves the VisuPress web API routes under "address/apiPrefix/": connection, customers,
    /// customers/{accountNumber}, customers/{accountNumber}/shortinfo and customers/{accountNumber}/image.
    /// </summary>
    public sealed class WebAPIServerStub : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_ApiPath;
        private readonly ConcurrentDictionary<string, HumanPatientDataCore> m_Customers = new ConcurrentDictionary<string, HumanPatientDataCore>();
        private readonly ConcurrentDictionary<string, byte[]> m_Images = new ConcurrentDictionary<string, byte[]>();

        /// <param name="address">The address to listen on, for example "http://127.0.0.1:5080/".</param>
        /// <param name="apiPrefix">The path of the web API, for example "api/v1".</param>
        public WebAPIServerStub(string address, string apiPrefix)
        {
            m_Listener.Prefixes.Add(address.TrimEnd('/') + "/");
            m_ApiPath = "/" + apiPrefix.Trim('/') + "/";
        }

        public void Start()
        {
            m_Listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        private async Task ServeAsync()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_Listener.GetContextAsync();
                }
                catch (Exception) when (!m_Listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var (status, body, contentType) = (404, (byte[])null, "text/plain");
                string path = context.Request.Url.AbsolutePath;
                if (path.StartsWith(m_ApiPath, StringComparison.Ordinal))
                {
                    string[] route = path.Substring(m_ApiPath.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
                    (status, body, contentType) = await RouteAsync(context.Request, route);
                }
                response.StatusCode = status;
                response.ContentType = contentType;
                if (body != null)
                {
                    await response.OutputStream.WriteAsync(body, 0, body.Length);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private async Task<(int, byte[], string)> RouteAsync(HttpListenerRequest request, string[] route)
        {
            string method = request.HttpMethod;
            if (route.Length == 1 && route[0] == "connection" && method == "GET")
            {
                return Text(200, "OK");
            }
            if (route.Length == 1 && route[0] == "customers" && method == "GET")
            {
                return await Json(m_Customers.Values.Select(CreateShortInfo).ToList());
            }
            if (route.Length < 2 || route[0] != "customers")
            {
                return Text(404, "Unknown route");
            }

            string accountNumber = route[1];
            m_Customers.TryGetValue(accountNumber, out HumanPatientDataCore customer);
            string part = route.Length == 3 ? route[2] : route.Length == 2 ? "" : null;
            switch ((part, method))
            {
                case ("", "GET"):
                    return customer == null ? Text(404, "Unknown customer") : await Json(customer);
                case ("", "POST"):
                    string json;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        json = await reader.ReadToEndAsync();
                    }
                    var posted = await CustomSerializer.DeserializeJson<HumanPatientDataCore>(json, false);
                    if (posted == null)
                    {
                        return Text(400, "No customer in the request");
                    }
                    m_Customers[accountNumber] = posted;
                    return Text(200, "OK");
                case ("", "DELETE"):
                    return m_Customers.TryRemove(accountNumber, out _) ? Text(200, "OK") : Text(404, "Unknown customer");
                case ("shortinfo", "GET"):
                    return customer == null ? Text(404, "Unknown customer") : await Json(CreateShortInfo(customer));
                case ("image", "GET"):
                    return m_Images.TryGetValue(accountNumber, out byte[] image) ? (200, image, "image/png") : Text(404, "No image");
                case ("image", "PUT"):
                    using (var stream = new MemoryStream())
                    {
                        await request.InputStream.CopyToAsync(stream);
                        m_Images[accountNumber] = stream.ToArray();
                    }
                    return Text(200, "OK");
                case ("image", "DELETE"):
                    // Deleting an image that is not there leaves no image either: it succeeds.
                    m_Images.TryRemove(accountNumber, out _);
                    return Text(200, "OK");
                default:
                    return Text(404, "Unknown route");
            }
        }

        private static CustomerShortInfo CreateShortInfo(HumanPatientDataCore customer)
        {
            DateTime.TryParse(customer.Birthday, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime birthday);
            return new CustomerShortInfo
            {
                Id = customer.Guid.ToString(),
                AccountNumber = customer.AccountNumber,
                GivenName = customer.GivenName,
                FamilyName = customer.FamilyName,
                Birthday = birthday,
                Gender = customer.Gender,
            };
        }

        private static (int, byte[], string) Text(int status, string text)
        {
            return (status, Encoding.UTF8.GetBytes(text), "text/plain");
        }

        private static async Task<(int, byte[], string)> Json<T>(T data)
        {
            return (200, Encoding.UTF8.GetBytes(await CustomSerializer.SerializeJson(data, false)), "application/json");
        }
    }
}
