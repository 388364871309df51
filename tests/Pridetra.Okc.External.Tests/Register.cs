/*
 * Test helpers. The driver and the registers it serves are process-wide, so the tests run one at a
 * time, each on its own terminal number, and the test that turns off the section/VAT cache for
 * the whole process runs last.
 */
using System.Collections.Generic;
using System.Linq;
using Pridetra.Okc.External;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Pridetra.Okc.External.Tests.CacheOffLast", "Pridetra.Okc.External.Tests")]

namespace Pridetra.Okc.External.Tests
{
    static class Register
    {
        /// <summary>Registers terminalNo and starts the service, which pairs it.</summary>
        public static GMP3Protocol Paired(string terminalNo)
        {
            Assert.Equal(ARStatus.Success, GMP3Protocol.addDevice(terminalNo));
            Assert.Equal(ARStatus.Success, GMP3Protocol.startService());
            return new GMP3Protocol(terminalNo);
        }

        /// <summary>
        /// A paired register ready to sell: VAT 1 is 8 % and VAT 2 is 18 %, section 1 (FOOD) sells
        /// at VAT 1 and section 2 (DRINK) at VAT 2, and cashier 1 is logged in.
        /// </summary>
        public static GMP3Protocol Ready(string terminalNo)
        {
            GMP3Protocol register = Paired(terminalNo);
            Assert.Equal(ARStatus.Success, register.setVATTable(VatID.ID1, 8));
            Assert.Equal(ARStatus.Success, register.setVATTable(VatID.ID2, 18));
            Assert.Equal(ARStatus.Success, register.setSectionTable("FOOD", SectionID.ID1, 0, 1, 0));
            Assert.Equal(ARStatus.Success, register.setSectionTable("DRINK", SectionID.ID2, 0, 2, 0));
            Assert.Equal(ARStatus.Success, register.setCashier(CashierID.ID1, "ALICE", "1234", CashierStatus.Active));
            Assert.Equal(ARStatus.Success, register.loginCashier(1, "1234"));
            return register;
        }

        public static int Begin(GMP3Protocol register)
        {
            int receiptId = register.beginSaleReceipt();
            Assert.True(receiptId > 0, "beginSaleReceipt returned " + (ARStatus)receiptId);
            return receiptId;
        }

        /// <summary>Sells FOOD 10.00 and DRINK 20.00 and pays the 30.00 in cash.</summary>
        public static int SellAndPay(GMP3Protocol register)
        {
            int receiptId = Begin(register);
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("TEA", 0, 10, SectionID.ID1)));
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("COLA", 0, 20, SectionID.ID2)));
            Assert.Equal(ARStatus.Success, register.paymentItem("", PaymentType.CASH, CurrencyID.TL, receiptId));
            return receiptId;
        }

        /// <summary>Fixed-width native text comes back with its zero padding.</summary>
        public static string Text(string s)
        {
            return s.TrimEnd('\0');
        }
    }

    public class CacheOffLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.Contains(nameof(CacheOffTests)));
        }
    }
}
