/*
 * Checks that XSupportPrinter.UpdateList reads the printer folder's XML definitions, drops those
 * it cannot use, keeps one per printer name and returns how many remain.
 */
using System.Linq;
using Xunit;

namespace TORNETIA.Tests
{
    public class PrinterListTests
    {
        [Fact]
        public void UpdateListKeepsTheNewestValidDefinitionOfEachModelInNaturalOrder()
        {
            using (PrinterFolder folder = new PrinterFolder())
            {
                // The four Model 10 files differ in version and id: 1.00, 1.10, 1.05 and 1.9. Id
                // 11 wins, so 1.10 ranks above 1.9, and the comparison is not by decimal value.
                folder.Write("test1.xml", "<commands version=\"1.00\" modelid=\"10\" printer=\"Model 10\" type=\"1\" driver=\"D10\"/>");
                folder.Write("test2.xml", "<commands version=\"1.10\" modelid=\"11\" printer=\"Model 10\" type=\"1\" driver=\"D10, D10b\"/>");
                folder.Write("test3.xml", "<commands version=\"1.05\" modelid=\"12\" printer=\"Model 10\" type=\"1\" driver=\"D10\"/>");
                folder.Write("test4.xml", "<commands version=\"1.00\" modelid=\"9\" printer=\"Model 9\" type=\"1\" driver=\"D9\"/>");
                // Model 0 (id 0), Model 8 (no driver), Model 7 (unclosed element) and the .XML
                // file are all left out of the list.
                folder.Write("test5.xml", "<commands version=\"1.00\" modelid=\"0\" printer=\"Model 0\" type=\"1\" driver=\"D0\"/>");
                folder.Write("test6.xml", "<commands version=\"1.00\" modelid=\"8\" printer=\"Model 8\" type=\"1\"/>");
                folder.Write("test7.xml", "<commands version=\"1.00\" modelid=\"7\" printer=\"Model 7\"");
                folder.Write("test8.XML", "<commands version=\"1.00\" modelid=\"6\" printer=\"Model 6\" type=\"1\" driver=\"D6\"/>");
                folder.Write("test9.xml", "<commands version=\"1.9\" modelid=\"13\" printer=\"Model 10\" type=\"1\" driver=\"D10\"/>");
                XSupportPrinter support = new XSupportPrinter();
                // The return value equals the list's count: Model 9, Model 10, and Receipt-80 with
                // id 32.
                Assert.Equal(3, support.UpdateList());
                // The order is natural: Model 9 comes before Model 10, where ordinal order would
                // put "Model 1" first.
                Assert.Equal(new[] { "Model 9 9", "Model 10 11", "Receipt-80 32" }, support.xPrtInfoList.Select(x => x.sPrinter + " " + x.bModelId));
                // The driver attribute is split at commas, and the space after the comma is
                // dropped.
                Assert.Equal(new[] { "D10", "D10b" }, support.xPrtInfoList[1].sDrivers);
            }
        }
    }
}
