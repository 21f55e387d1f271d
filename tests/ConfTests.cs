using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using CatChecker.conf;
using CatChecker.Library;
using CatChecker.Library.StateViewer;
using Xunit;

namespace CatChecker.TestLibrary.Tests
{
    public class ConfTests : IDisposable
    {
        private readonly string _name = "test_" + Guid.NewGuid().ToString("N");

        public ConfTests()
        {
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "conf"));
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "conf", _name + ".xml"),
                "<conf>" +
                "<item id=\"datAge\" value=\"7\" />" +
                "<item id=\"space\"><criteria value=\"10\" state=\"ok\" /><criteria value=\"0\" state=\"error\" /><criteria value=\"5\" state=\"WARN\" /></item>" +
                "<nonvalueitem logFileType=\"System\" showError=\"true\" />" +
                "<nonvalueitem logFileType=\"Security\" showError=\"false\" />" +
                "</conf>");
        }

        public void Dispose()
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, "conf", _name + ".xml"));
        }

        [Fact]
        public void itemsAndCriteriaAreReadById()
        {
            XMLConfParser parser = new XMLConfParser(_name, true);

            Assert.True(parser.initialized);
            Assert.Equal("7", parser.getItemById("datAge"));
            Assert.Null(parser.getItemById("missing"));
            List<ConfCriteriaItem> criteria = parser.getCriteriaList("space");
            Assert.Equal(new[] { "10", "0", "5" }, criteria.ConvertAll(c => c.Value));
            Assert.Equal(new[] { state.ok, state.error, state.warn }, criteria.ConvertAll(c => c.State));
        }

        [Fact]
        public void checkStatePropertyTakesTheHighestThresholdReached()
        {
            XMLConfParser parser = new XMLConfParser(_name, true);

            Assert.Equal(state.undefined, parser.checkStateProperty("space", -1));
            Assert.Equal(state.error, parser.checkStateProperty("space", 4.9));
            Assert.Equal(state.warn, parser.checkStateProperty("space", 5));
            Assert.Equal(state.ok, parser.checkStateProperty("space", 120));
        }

        [Fact]
        public void nonvalueItemsAreFoundByAttribute()
        {
            XMLConfParser parser = new XMLConfParser(_name, false);

            Assert.Equal(2, parser.getNonvalueItemList().Count);
            Hashtable security = parser.getNonvalueItem("logFileType", "Security");
            Assert.Equal("false", security["showError"]);
            Assert.Null(parser.getNonvalueItem("logFileType", "Applications"));
        }

        [Fact]
        public void missingFileIsAnErrorOnlyWhenItMustExist()
        {
            XMLConfParser optional = new XMLConfParser("services_0.0", false);

            Assert.False(optional.initialized);
            Assert.Null(optional.getItemById("datAge"));
            Assert.Empty(optional.getNonvalueItemList());
            Assert.Throws<FileNotFoundException>(() => new XMLConfParser("services_0.0", true));
        }
    }

    public class FunctionsTests
    {
        [Fact]
        public void ipAddressesAreToldApartFromHostNames()
        {
            Assert.True(Functions.isIPAddress("10.1.2.3"));
            Assert.True(Functions.isIPAddress("::1"));
            Assert.False(Functions.isIPAddress("12"));
            Assert.False(Functions.isIPAddress("localhost"));
            Assert.False(Functions.isIPAddress(""));
        }

        [Fact]
        public void domainIsCutFromHostNamesOnly()
        {
            Assert.Equal("abcdbec123", Functions.getDomainlessHost("abcdbec123.corp.example"));
            Assert.Equal("abcdbec123", Functions.getDomainlessHost("abcdbec123"));
            Assert.Equal("10.1.2.3", Functions.getDomainlessHost("10.1.2.3"));
        }

        [Fact]
        public void wmiDateHonoursItsUtcOffset()
        {
            DateTime local = Functions.WMIDateStringToDate("20261201143005.250000+060");

            Assert.Equal(new DateTime(2026, 12, 1, 13, 30, 5, 250, DateTimeKind.Utc), local.ToUniversalTime());
        }

        [Fact]
        public void largeIntegerIsAFileTime()
        {
            DateTime date = Functions.getDateTimeFromLargeInteger(134088804000000000L);

            Assert.Equal(new DateTime(2025, 11, 29, 9, 0, 0, DateTimeKind.Utc), date.ToUniversalTime());
        }
    }
}
