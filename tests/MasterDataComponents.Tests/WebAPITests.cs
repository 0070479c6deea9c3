/*
 * Runs the master-data web API client against an in-process server stub on a freshly picked
 * loopback port. It first checks that the client reports failure while nothing listens, then
 * round-trips one customer through post, list, short-info, full read, replacement and delete. The
 * stub is stopped by disposal when the using block ends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPressWebAPIServer;
using WebAPIClientCommunication;
using Xunit;

namespace MasterDataComponents.Tests
{
    public class WebAPITests
    {
        private const string APIPREFIX = "api/v1";

        /// <summary>
        /// Binding to port 0 makes the OS choose a free port; the listener is stopped again so the
        /// port is released for the stub to bind.
        /// </summary>
        private static string FreeLocalAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// The caller owns the returned stub and disposes it, as the test's using block does.
        /// </summary>
        private static WebAPIServerStub StartServer(string address)
        {
            var server = new WebAPIServerStub(address, APIPREFIX);
            server.Start();
            return server;
        }

        [Fact]
        public async Task VisuPressWebAPIClient_StoresListsReadsAndDeletesCustomers()
        {
            // CustomerDataCollection.LoadCollectionAsync cannot be reached here: its state machine casts to
            // HumanPatientData, which needs WPF (PresentationCore). Its calls are tested on the client.
            string address = FreeLocalAddress();
            IMasterDataClient client = new VisuPressWebAPIClient(address, APIPREFIX, null);
            // With no server started, the connection check yields false and the list request
            // yields null instead of throwing.
            Assert.False(await client.CheckWebAPIServerConnection());
            Assert.Null(await client.Http_GetCustomerListAsync());

            using (StartServer(address))
            {
                var customer = CoreSamples.CreateCustomer();
                Assert.True(await client.CheckWebAPIServerConnection());
                // A freshly started stub holds no customers, so the list is empty rather than
                // null.
                Assert.Empty(await client.Http_GetCustomerListAsync());

                Assert.True(await client.Http_PostCustomerAsync(customer.AccountNumber, customer));

                // The birthday and gender are fixed values that the sample customer must carry for
                // the strict comparisons below to pass.
                var expectedShortInfo = new CustomerShortInfo
                {
                    Id = customer.Guid.ToString(),
                    AccountNumber = customer.AccountNumber,
                    GivenName = customer.GivenName,
                    FamilyName = customer.FamilyName,
                    Birthday = new DateTime(1964, 8, 12, 0, 0, 0, DateTimeKind.Utc),
                    Gender = (int)EGenderType.Female,
                };
                // With strict set, extra members on the actual object also fail the comparison.
                Assert.Equivalent(new[] { expectedShortInfo }, await client.Http_GetCustomerListAsync(), strict: true);
                Assert.Equivalent(expectedShortInfo, await client.Http_GetCustomerShortInfoAsync(customer.AccountNumber), strict: true);
                Assert.Equivalent(customer, await client.Http_GetCustomerAsync(customer.AccountNumber), strict: true);

                // A second post replaces the customer.
                customer.FamilyName = "Musterfrau";
                Assert.True(await client.Http_PostCustomerAsync(customer.AccountNumber, customer));
                Assert.Single(await client.Http_GetCustomerListAsync());
                Assert.Equal("Musterfrau", (await client.Http_GetCustomerAsync(customer.AccountNumber)).FamilyName);

                Assert.True(await client.Http_DeleteCustomerAsync(customer.AccountNumber));
                Assert.Null(await client.Http_GetCustomerAsync(customer.AccountNumber));
                Assert.Null(await client.Http_GetCustomerShortInfoAsync(customer.AccountNumber));
                // A second delete of the same account reports false rather than throwing.
                Assert.False(await client.Http_DeleteCustomerAsync(customer.AccountNumber));
                Assert.Empty(await client.Http_GetCustomerListAsync());
            }
        }
    }
}
