/*
 * Drives the Order Picking, View Bags and Loading jobs through a simulated handheld against a
 * TestServer. The tests check alert texts, the rendered screen text and rows read back through the
 * models. Each test starts its own server with the test rows and signs in. Server failures are
 * caused partway through a test by changing the schema with Execute, and the change is undone
 * before the next steps so that they see the normal schema.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using ALTALIX.Models;
using Phone;
using Xunit;

namespace ALTALIX.Tests
{
    /// <summary>Outgoing jobs: Order Picking, View Bags and Loading.</summary>
    public class OutgoingJobTests
    {
        private static readonly Guid OrderOne = new Guid("70000000-0000-0000-0000-000000000001");

        /// <summary>
        /// Every outgoing job is reached by the same sequence: sign in, open the job, choose row 1
        /// of the list named "4", then tap the button that opens the order.
        /// </summary>
        private static Handheld OpenOrder(TestServer server, string strJob, string strButton)
        {
            Handheld handheld = TestPhone.SignIn(server);
            handheld.Tap(strJob);
            handheld.Select("4", 1);
            handheld.Tap(strButton);
            return handheld;
        }

        /// <summary>
        /// The message is read before answering because answering "Ok" dismisses the alert. If no
        /// alert is showing, the result is null, which fails any Assert.Equal against expected
        /// text.
        /// </summary>
        private static string AnswerAlert(Handheld handheld)
        {
            string strMessage = handheld.Alert?.Message;
            handheld.Answer("Ok");
            return strMessage;
        }

        [Fact]
        public void OrderPickingListsOrdersInRangeAndPicksUntilComplete()
        {
            using var server = new TestServer();
            // This bag's product, P300, is on no line of the order, which produces the not-found
            // alert further down.
            server.Execute("INSERT INTO [Bag] ([BagID],[ProductCode],[BagWeight]) VALUES ('B300','P300',400);");
            Handheld handheld = TestPhone.SignIn(server);
            handheld.Tap("Order Picking");
            // ORD-OLD is outside the default date range, so it stays hidden until the start date
            // is moved earlier.
            Assert.DoesNotContain("ORD-OLD", handheld.Screen());
            // A range ending today holds the orders due at any time today.
            handheld.SetDate("#dpEndDate", DateTime.Today);
            Assert.Contains("ORD-1", handheld.Screen());
            // An earlier start date widens the range, so the older order appears.
            handheld.SetDate("#dpStartDate", new DateTime(2019, 12, 1));
            Assert.Contains("ORD-OLD", handheld.Screen());
            // The search narrows the list to matching orders, so ORD-OLD is hidden again even
            // though it is in range.
            handheld.Search("Search Orders", "ORD-1");
            Assert.DoesNotContain("ORD-OLD", handheld.Screen());
            handheld.Select("4", 1);
            handheld.Tap("Pick Order");

            handheld.Scan("B001");
            // A second scan of the same bag is refused with an alert and is not counted.
            handheld.Scan("B001");
            Assert.Equal("Bag Already scanned, Scan Aborted and not processed, please scan a new bag.", AnswerAlert(handheld));
            handheld.Scan("B300");
            Assert.Equal("Product Code (P300) not found in order.", AnswerAlert(handheld));
            // A pick the server refuses leaves the line's count as the server has it.
            server.Execute("CREATE UNIQUE INDEX [OneBagALine] ON [Bag] ([OrderDetailID]);");
            handheld.Scan("B002");
            Assert.Equal("Processing barcode has failed!", AnswerAlert(handheld));
            // The last figure on the line stays at 1, the single bag the server accepted.
            Assert.Contains("1. P100 | 2 | 1", handheld.Screen());
            server.Execute("DROP INDEX [OneBagALine];");
            // With the index dropped, the same bag is found by search and picked with Pick Bag
            // instead of a scan.
            handheld.Search("Search Bag", "B002");
            handheld.Tap("Pick Bag");
            Assert.Contains("1. P100 | 2 | 2", handheld.Screen());
            // B004 is refused with the same general failure alert, even though the schema is back
            // to normal.
            handheld.Scan("B004");
            Assert.Equal("Processing barcode has failed!", AnswerAlert(handheld));

            handheld.Scan("B003");
            // The last bag the order needs completes it, and the app returns to the order list
            // page.
            Assert.Equal("Order has been complete!", AnswerAlert(handheld));
            Assert.Contains("=== Order Picking ===", handheld.Screen());
            using SqlConnection connection = server.Open();
            // Reading the order back from the server, with a range from today to tomorrow, shows
            // that the Complete status was saved and not only shown on screen.
            Assert.Equal("Complete", Order.GetOrders(connection, DateTime.Today, DateTime.Today.AddDays(1)).Find(o => o.OrderGuid == OrderOne).Status.StatusDescription);
        }

        [Fact]
        public void ViewBagsDeletesTickedBagsAndClearUnpicksALine()
        {
            using var server = new TestServer();
            Handheld handheld = OpenOrder(server, "Order Picking", "Pick Order");
            handheld.Scan("B001");
            handheld.Scan("B002");

            // Swipe action 1 on row 1 of list "3" opens the bags picked for that line, each with
            // an unticked box.
            handheld.Swipe("3", 1, 1);
            Assert.Contains("2. B002 | [ ]", handheld.Screen());
            // With no box ticked, Delete only shows an alert and removes nothing.
            handheld.Tap("Delete");
            Assert.Equal("Select a record to delete!", AnswerAlert(handheld));
            handheld.Tick("1", 1);
            // A delete the server refuses leaves the picked count as it was.
            server.Execute("ALTER TABLE [OrderDetail] RENAME TO [OrderDetailAway];");
            handheld.Tap("Delete");
            handheld.Answer("Yes");
            Assert.Equal("Failed to delete selected records!", AnswerAlert(handheld));
            server.Execute("ALTER TABLE [OrderDetailAway] RENAME TO [OrderDetail];");
            handheld.Back();
            // Both bags are still counted after the failed delete.
            Assert.Contains("1. P100 | 2 | 2", handheld.Screen());
            handheld.Swipe("3", 1, 1);
            handheld.Tick("1", 1);
            handheld.Tap("Delete");
            handheld.Answer("Yes");
            // After a successful delete only B002 remains, now numbered 1, and the line's count
            // drops from 2 to 1.
            Assert.Equal("Bag's have been removed.", AnswerAlert(handheld));
            string strScreen = handheld.Screen();
            Assert.Contains("1. B002 | [ ]", strScreen);
            Assert.DoesNotContain("B001", strScreen);
            handheld.Back();
            Assert.Contains("1. P100 | 2 | 1", handheld.Screen());

            // Swipe action 2 clears the whole line: the count returns to 0, and the server holds
            // no scanned bags for it.
            handheld.Swipe("3", 1, 2);
            Assert.Contains("1. P100 | 2 | 0", handheld.Screen());
            using SqlConnection connection = server.Open();
            // GetScannedBags returns nothing for this Guid, which shows that the clear reached the
            // server.
            Assert.Empty(Bag.GetScannedBags(connection, new Guid("80000000-0000-0000-0000-000000000001")));
        }

        [Fact]
        public void LoadingPutsScannedBagsOnTheTrailerAndCountsThemPerProduct()
        {
            using var server = new TestServer();
            Handheld handheld = OpenOrder(server, "Loading", "Load Order");
            // Add Plate with an empty plate field only shows an alert.
            handheld.Tap("Add Plate");
            Assert.Equal("Plate No is invalid!", AnswerAlert(handheld));
            // With both the truck plate and the trailer plate typed, Add Plate saves the pair.
            handheld.Type("#sbPlateNo", "TRK1");
            handheld.Type("#eTrailerPlateNo", "TRL9");
            handheld.Tap("Add Plate");
            Assert.Equal("Plate No's added!", AnswerAlert(handheld));
            handheld.Tap("Select Plate No");
            // Selecting the plate opens the loading details for trailer TRL9.
            Assert.Contains("TRL9 24 Bags", handheld.Screen());

            handheld.Type("#eGross", "30000");
            handheld.Type("#eTare", "12000");
            handheld.Scan("B001");
            handheld.Scan("B002");
            handheld.Scan("B003");
            string strScreen = handheld.Screen();
            // Each product row shows the ordered and loaded counts: P100 has 2 loaded of 2, and
            // P200 has 1 of 1.
            Assert.Contains("P100 | 2 | 2", strScreen);
            Assert.Contains("P200 | 1 | 1", strScreen);

            using SqlConnection connection = server.Open();
            // Loading a bag links it on the server to the truck and to a loading detail row.
            Bag bBag = Bag.GetBagByBagID(connection, "B002");
            Assert.Equal("TRK1", bBag.Truck.TruckPlate);
            Assert.NotEqual(Guid.Empty, bBag.LoadingDetail.LoadingDetailID);
            // GetLoadings for today returns the loading this job created, and the net weight of
            // its first entry is checked.
            Assert.Equal(30000m, Loading.GetLoadings(connection, DateTime.Today, DateTime.Today.AddDays(1))[0].LoadingNetWeight);

            // Log Out is the way out of Loading Details; reopening the order's loading offers to resume it.
            handheld.Menu("Log Out");
            handheld.Answer("YES");
            Assert.Contains("=== Login ===", handheld.Screen());
            // Logging in again returns to the main container's top page, the Truck page.
            TestPhone.LogIn(handheld);
            // Selecting a plate on the same order finds the unfinished loading and asks whether to
            // resume it.
            handheld.Tap("Select Plate No");
            Assert.Equal("Loading record has been found, do you wish to resume?", handheld.Alert?.Message);
            handheld.Answer("Yes");
            // Resuming continues the same loading: B004 raises P100's loaded count from 2 to 3 and
            // is put on TRK1.
            handheld.Scan("B004");
            Assert.Contains("P100 | 2 | 3", handheld.Screen());
            Assert.Equal("TRK1", Bag.GetBagByBagID(connection, "B004").Truck.TruckPlate);
            // A single distinct LoadingGuid shows that resuming reused the existing loading and
            // did not insert a second one.
            Assert.Single(Loading.GetLoadings(connection, DateTime.Today, DateTime.Today.AddDays(1)).Select(l => l.LoadingGuid).Distinct());
        }

        [Fact]
        public void LoadingAlertsWhenTheTruckHasNoTrailer()
        {
            using var server = new TestServer();
            Handheld handheld = OpenOrder(server, "Loading", "Load Order");
            // Only the truck plate is typed, so Add Plate rejects the missing trailer plate.
            handheld.Type("#sbPlateNo", "TRK2");
            handheld.Tap("Add Plate");
            Assert.Equal("Trailer Plate No is invalid!", AnswerAlert(handheld));
            handheld.Tap("Select Plate No");

            // The plate can still be selected, but a scan then alerts because no trailer has been
            // chosen.
            handheld.Scan("B001");
            Assert.Equal("Trailer not selected!", AnswerAlert(handheld));
        }
    }
}
