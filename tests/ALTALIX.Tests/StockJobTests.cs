/*
 * Drives Stocktake, Move Bags and Sample Submission on the simulated handheld, then reads bags and
 * samples back from the TestServer to check what reached it. One test turns the scanner switch in
 * Settings so that a scan goes through the other scanner, and it turns the switch back before it
 * ends.
 */
using System;
using System.Data.SqlClient;
using ALTALIX.Models;
using Phone;
using Xunit;

namespace ALTALIX.Tests
{
    /// <summary>Stock jobs: Stocktake, Move Bags and Sample Submission, through both scanners.</summary>
    public class StockJobTests
    {
        /// <summary>
        /// The job's name is tapped twice: once on the main menu, and again on the warehouse page
        /// after row N of list "2" is chosen.
        /// </summary>
        private static Handheld OpenWarehouse(TestServer server, string strJob, int intWarehouseRow)
        {
            Handheld handheld = TestPhone.SignIn(server);
            handheld.Tap(strJob);
            handheld.Select("2", intWarehouseRow);
            handheld.Tap(strJob);
            return handheld;
        }

        /// <summary>
        /// The helper opens its own connection and closes it once the bag is read, so the asserts
        /// see what the server has stored.
        /// </summary>
        private static Bag ServerBag(TestServer server, string strBagID)
        {
            using SqlConnection connection = server.Open();
            return Bag.GetBagByBagID(connection, strBagID);
        }

        [Fact]
        public void StocktakeFindsABagUpdatesItsLocationAndRequestsBagIDs()
        {
            using var server = new TestServer();
            Handheld handheld = TestPhone.SignIn(server);
            handheld.Tap("Stocktake");
            // The search filters warehouses by name: "nor" leaves Main out, and an empty search
            // brings the full list back.
            handheld.Search("Search Warehouse", "nor");
            Assert.DoesNotContain("Main", handheld.Screen());
            handheld.Search("Search Warehouse", "");
            handheld.Select("2", 1);
            handheld.Tap("Stocktake");

            // Scanning shows the bag's location and sets the aisle and row pickers to match it.
            handheld.Scan("B001");
            string strScreen = handheld.Screen();
            Assert.Contains("Main A1 R1", strScreen);
            Assert.Contains("picker: Aisle 1 ", strScreen);
            Assert.Contains("picker: Row 1 ", strScreen);

            handheld.Pick("#pAisle", "Aisle 2");
            handheld.Pick("#pRow", "Row 1");
            // Update saves the location chosen in the pickers to the bag and sets its status to
            // Complete.
            handheld.Tap("Update");
            Bag bBag = ServerBag(server, "B001");
            Assert.Equal("Main A2 R1", bBag.Location.Destination);
            Assert.Equal("Complete", bBag.Status.StatusDescription);

            // The requested quantity of 3 is what the BagRequest row must hold.
            handheld.Type("#eQty", "3");
            handheld.Tap("Request Bag ID");
            Assert.Equal("Bag Request sent!", handheld.Alert.Message);
            handheld.Answer("Ok");
            using SqlConnection connection = server.Open();
            // The request goes to the location the pickers show, not the one the bag was scanned at.
            Assert.Equal(3, new SqlCommand("SELECT [BagRequestQty] FROM [BagRequest] WHERE [LocationID] = '40000000-0000-0000-0000-000000000004'", connection).ExecuteScalar());
        }

        [Fact]
        public void StocktakeAlertsOnAnotherWarehousesBagAndOnUpdateWithNoBagAndScansThroughHoneywell()
        {
            using var server = new TestServer();
            Handheld handheld = OpenWarehouse(server, "Stocktake", 1);
            // Update before any bag is found only shows an alert.
            handheld.Tap("Update");
            Assert.Equal("Bag has not been selected!", handheld.Alert.Message);
            handheld.Answer("Ok");

            // A bag that the lookup in the selected warehouse does not find raises the not-found
            // alert.
            handheld.Search("Search Bag", "B004");
            Assert.Equal("Bag ID (B004) not found - Check System Bag Data!", handheld.Alert.Message);
            handheld.Answer("Ok");

            handheld.Menu("Settings");
            // With the switch off, going back to the job page closes the first scanner, and the
            // next scan arrives through the other one.
            handheld.Toggle("#swtIsZebraScanner");
            handheld.Up();
            Assert.False(handheld.Zebra.IsOpen);
            handheld.Scan("B002");
            Assert.Contains("B002", handheld.Screen());
            handheld.Menu("Settings");
            handheld.Toggle("#swtIsZebraScanner");
        }

        [Fact]
        public void MoveBagsStoresTheLocationAndListsTheMovedBags()
        {
            using var server = new TestServer();
            Handheld handheld = OpenWarehouse(server, "Move Bags", 1);

            // A bag can be chosen by scan or by search. The pickers set its new place, and Move
            // Bag saves it.
            handheld.Scan("B002");
            handheld.Pick("#pAisle", "Aisle 2");
            handheld.Pick("#pRow", "Row 1");
            handheld.Tap("Move Bag");
            Assert.Equal("Bag Moved!", handheld.Alert.Message);
            handheld.Answer("Ok");
            handheld.Search("Search Bag", "B003");
            handheld.Pick("#pAisle", "Aisle 1");
            handheld.Pick("#pRow", "Row 2");
            handheld.Tap("Move Bag");
            handheld.Answer("Ok");

            string strScreen = handheld.Screen();
            // The moved list shows the latest move first: B003 at row 1, then B002.
            Assert.Contains("Bags Moved Count: 2", strScreen);
            Assert.Contains("1. B003 | Main A1 R2", strScreen);
            Assert.Contains("2. B002 | Main A2 R1", strScreen);
            Assert.Equal("Main A2 R1", ServerBag(server, "B002").Location.Destination);
        }

        [Fact]
        public void SampleSubmissionRefusesRepeatsRemovesOnSwipeAndSubmits()
        {
            using var server = new TestServer();
            Handheld handheld = TestPhone.SignIn(server);
            handheld.Tap("Sample Submission");
            // Scanning 1001 again is refused as a repeat, and 9999 is refused as unknown, so the
            // count stays at 2.
            handheld.Scan("1001");
            handheld.Scan("1002");
            handheld.Scan("1001");
            Assert.Equal("Sample ID: (1001) - Has already been scanned!", handheld.Alert.Message);
            handheld.Answer("Ok");
            handheld.Scan("9999");
            Assert.Equal("Sample ID: (9999) - Check System Sample Data.", handheld.Alert.Message);
            handheld.Answer("Ok");
            Assert.Contains("Sample Count: 2", handheld.Screen());

            // Row 2 holds 1001, since 1001 stays Received while 1002 is submitted, so the list
            // shows the latest scan first.
            handheld.Swipe("1", 2, 1);
            handheld.Answer("Yes");
            Assert.Contains("Sample Count: 1", handheld.Screen());

            // Submitting after the confirmation marks every listed sample Submitted and empties
            // the list.
            handheld.Tap("Submit");
            handheld.Answer("Yes");
            Assert.Equal("Samples have been submitted!", handheld.Alert.Message);
            handheld.Answer("Ok");
            Assert.Contains("Sample Count: 0", handheld.Screen());
            using SqlConnection connection = server.Open();
            Assert.Equal("Submitted", Sample.GetSample(connection, "1002").SampleState.SampleStateDescription);
            Assert.Equal("Received", Sample.GetSample(connection, "1001").SampleState.SampleStateDescription);
        }
    }
}
