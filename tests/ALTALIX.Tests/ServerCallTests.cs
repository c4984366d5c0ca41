using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using ALTALIX.Models;
using Xunit;

namespace ALTALIX.Tests
{
    /// <summary>Rules the jobs rest on, through the models' own server calls.</summary>
    public class ServerCallTests : IDisposable
    {
        private static readonly Guid MainWarehouse = new Guid("30000000-0000-0000-0000-000000000001");
        private static readonly Guid Employee = new Guid("60000000-0000-0000-0000-000000000001");
        private static readonly Guid OrderOne = new Guid("70000000-0000-0000-0000-000000000001");
        private readonly TestServer m_tsServer = new TestServer();

        public void Dispose() => m_tsServer.Dispose();

        [Fact]
        public void BagLookupLoadsUnjoinedBagsAndFiltersByWarehouse()
        {
            using SqlConnection connection = m_tsServer.Open();

            Bag bBag = Bag.GetBagByBagID(connection, "b002");
            Assert.Equal("B002", bBag.BagID);
            Assert.Equal(480m, bBag.BagWeight);
            Assert.Equal("Main A1 R1", bBag.Location.Destination);
            Assert.Equal(Guid.Empty, bBag.Truck.TruckID);
            Assert.Equal(Guid.Empty, bBag.OrderDetail.OrderDetailID);

            Assert.NotNull(Bag.GetBagByBagID(connection, "B001", MainWarehouse));
            Assert.Null(Bag.GetBagByBagID(connection, "B004", MainWarehouse));
        }

        [Fact]
        public void LoadingInsertNumbersLoadingsFromZero()
        {
            using SqlConnection connection = m_tsServer.Open();

            Loading lFirst = Loading.Insert(connection, DateTime.Now, "", 10.5m, 2m, DateTime.Now, Employee, OrderOne);
            Loading lSecond = Loading.Insert(connection, DateTime.Now, "note", 11m, 2m, DateTime.Now, Employee, OrderOne);

            Assert.Equal(0, lFirst.LoadingID);
            Assert.Equal(1, lSecond.LoadingID);
            Assert.NotEqual(Guid.Empty, lFirst.LoadingGuid);
            Assert.Equal(10.5m, Loading.GetLoading(connection, lFirst.LoadingGuid).LoadingNetWeight);
        }

        [Fact]
        public void SampleInsertReadsBackGuidAndServerDates()
        {
            using SqlConnection connection = m_tsServer.Open();

            Sample sSample = Sample.Insert(connection, "2001", "new", new Guid("20000000-0000-0000-0000-000000000001"));

            Assert.NotEqual(Guid.Empty, sSample.SampleGuid);
            Assert.Equal("2001", sSample.SampleCode);
            Assert.Equal(DateTime.Today, sSample.SampleCreated.Date);
            Assert.Equal("Received", Sample.GetSample(connection, "2001").SampleState.SampleStateDescription);
        }

        [Fact]
        public void UnPickWithNoBagsChangesOnlyTheQuantity()
        {
            using SqlConnection connection = m_tsServer.Open();
            var odLine = new OrderDetail { OrderDetailID = new Guid("80000000-0000-0000-0000-000000000001"), PickedQty = 1 };
            Assert.Equal(2, OrderDetail.Pick(connection, "B001", odLine.OrderDetailID, 2));

            Assert.Equal(1, Bag.UnPick(connection, odLine, new List<Guid>()));

            Assert.Single(Bag.GetScannedBags(connection, odLine.OrderDetailID));
            Assert.Equal(1m, OrderDetail.GetOrderDetails(connection, OrderOne).Find(od => od.OrderDetailID == odLine.OrderDetailID).PickedQty);
        }

        [Fact]
        public void TestConnectionRefusesAWrongPassword()
        {
            Assert.True(General.TestConnection(m_tsServer.ConnectionString(), 5, false));
            Assert.False(General.TestConnection(m_tsServer.ConnectionString("wrong"), 5, false));
        }
    }
}
