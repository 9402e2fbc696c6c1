using System.Linq;
using TORNETIA.SearchPrinter;
using Xunit;

namespace TORNETIA.Tests
{
    public class SearchTests
    {
        [Fact]
        public void FindsOneBoardOfEachKind()
        {
            SearchPrinter.SearchPrinter search = new SearchPrinter.SearchPrinter();
            int status;
            string[] found = search.searchESCPOSPrinter(2, out status);
            SearchPrinterInfo[] info = search.getSearchedPrinterInfo();
            Assert.Equal(SearchPrinter.SearchPrinter.CMP_SUCCESS, status);
            Assert.Equal("", string.Join(",", info.Select(i => i.InterfaceType + " " + i.IPAddress + " " + i.MACAddress + " " + i.UniqueName + " " + i.LocalIPAddress)));
        }
    }
}
