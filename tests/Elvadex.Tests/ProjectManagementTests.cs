/*
 * Tests how order ids and order-detail numbers are taken from text and folder names, and how an
 * order folder on disk is read into an order with its detail folders. The second test builds a
 * real folder tree in a temporary path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elvadex.ProjectManagement;
using Elvadex.ProjectManagement.Data;
using Xunit;

namespace Elvadex.Tests
{
    public class ProjectManagementTests
    {
        [Fact]
        public void OrderIdsAndDetailNumbersAreParsed()
        {
            // The first id in the text is returned and the "PO" prefix is skipped; text without an
            // id gives null.
            Assert.Equal("AB-12", Utils.ParseOrderId("PO AB-12, CD-3"));
            Assert.Null(Utils.ParseOrderId("none"));
            Assert.Equal("AB-12_4", Utils.GetOrderDetail("AB-12", 4));
            Assert.Equal(7, Utils.GetDetailNumber("AB-12_7"));
            // A detail name is the order id, '_' and a number; a suffix that is not a number gives
            // 0.
            Assert.Equal(0, Utils.GetDetailNumber("AB-12_x"));
        }

        [Fact]
        public void OrderFoldersAreReadIntoOrdersAndDetails()
        {
            string order = Path.Combine(Path.GetTempPath(), "elvadex-" + Guid.NewGuid().ToString("N"), "A-123 Customer X");
            Directory.CreateDirectory(Path.Combine(order, "1_Probe v1.5"));
            File.WriteAllText(Path.Combine(order, "1_Probe v1.5", "detail_meta_data.cdf"), "");

            // Of the two listed names, only "1_Probe v1.5" exists on disk, so just one detail is
            // returned; the order id comes from the folder name before the customer part.
            var orderDir = new OrderDir(order, new List<string> { "1_Probe v1.5", "9_none" });
            Assert.Equal("A-123", orderDir.GetOrder().Id);
            List<OrderDetailDir> details = orderDir.GetOrderDetailDirs();
            Assert.Single(details);
            Assert.Equal("1_Probe v1.5", details[0].Name);
        }
    }
}
