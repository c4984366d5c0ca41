/*
 * Calls the models' server methods directly against a TestServer, with no handheld involved. xUnit
 * builds a new instance of the class for each test, so each test gets a fresh server through the
 * field, and Dispose removes it afterwards.
 */
using System;
using System.Data.SqlClient;
using ALTALIX.Models;
using Xunit;

namespace ALTALIX.Tests
{
    /// <summary>Rules the jobs rest on, through the models' own server calls.</summary>
    public class ServerCallTests : IDisposable
    {
        private static readonly Guid Employee = new Guid("60000000-0000-0000-0000-000000000001");
        private static readonly Guid OrderOne = new Guid("70000000-0000-0000-0000-000000000001");
        private readonly TestServer m_tsServer = new TestServer();

        public void Dispose() => m_tsServer.Dispose();

        [Fact]
        public void BagLookupLoadsUnjoinedBags()
        {
            using SqlConnection connection = m_tsServer.Open();

            // A lowercase ID still finds B002, so the lookup ignores case. Weight, product
            // description and location come from joined tables.
            Bag bBag = Bag.GetBagByBagID(connection, "b002");
            Assert.Equal("B002", bBag.BagID);
            Assert.Equal(480m, bBag.BagWeight);
            Assert.Equal("Wheat", bBag.ProductDescription);
            Assert.Equal("Main A1 R1", bBag.Location.Destination);
            // A bag that is not on a truck or an order line gets objects with Guid.Empty IDs
            // rather than null, so these property reads do not throw.
            Assert.Equal(Guid.Empty, bBag.Truck.TruckID);
            Assert.Equal(Guid.Empty, bBag.OrderDetail.OrderDetailID);
        }

        [Fact]
        public void LoadingInsertNumbersLoadingsFromZero()
        {
            using SqlConnection connection = m_tsServer.Open();

            // The first insert is given LoadingID 0 and the second is given 1, each with its own
            // new Guid.
            Loading lFirst = Loading.Insert(connection, DateTime.Now, null, 10.5m, 2m, DateTime.Now, Employee, OrderOne);
            Loading lSecond = Loading.Insert(connection, DateTime.Now, "note", 11m, 2m, DateTime.Now, Employee, OrderOne);

            Assert.Equal(0, lFirst.LoadingID);
            Assert.Equal(1, lSecond.LoadingID);
            Assert.NotEqual(Guid.Empty, lFirst.LoadingGuid);
            Assert.Equal(10.5m, Loading.GetLoading(connection, lFirst.LoadingGuid).LoadingNetWeight);
            // A range ending today holds the loadings made at any time today.
            Assert.Equal(2, Loading.GetLoadings(connection, DateTime.Today, DateTime.Today).Count);
        }
    }
}
