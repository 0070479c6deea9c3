using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using VisuPress.CoreTypes;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// The customer store on the VisuPress web API server.
    /// </summary>
    public interface IMasterDataClient
    {
        /// <summary>
        /// The path of the web API on the server, for example "api/v1".
        /// </summary>
        string WebAPIPrefix { get; }

        /// <summary>
        /// true if the server answers.
        /// </summary>
        Task<bool> CheckWebAPIServerConnection();

        /// <summary>
        /// The short infos of all customers; null on failure.
        /// </summary>
        Task<List<CustomerShortInfo>> Http_GetCustomerListAsync();

        /// <summary>
        /// The short info of a customer; null if it is unknown.
        /// </summary>
        Task<CustomerShortInfo> Http_GetCustomerShortInfoAsync(string accountNumber);

        /// <summary>
        /// A customer; null if it is unknown.
        /// </summary>
        Task<HumanPatientDataCore> Http_GetCustomerAsync(string accountNumber);

        /// <summary>
        /// Stores a customer, replacing an earlier one with the same account number.
        /// </summary>
        Task<bool> Http_PostCustomerAsync(string accountNumber, HumanPatientDataCore customer);

        /// <summary>
        /// Deletes a customer; false if it is unknown.
        /// </summary>
        Task<bool> Http_DeleteCustomerAsync(string accountNumber);

        /// <summary>
        /// The image of a customer; null if there is none.
        /// </summary>
        Task<BitmapImage> Http_GetCustomerImageAsync(string accountNumber);

        /// <summary>
        /// Stores the image of a customer as PNG.
        /// </summary>
        Task<bool> Http_PutCustomerImageAsync(string accountNumber, BitmapImage image, string fileName);

        /// <summary>
        /// Deletes the image of a customer.
        /// </summary>
        Task<bool> Http_DeleteCustomerImageAsync(string accountNumber);
    }
}
