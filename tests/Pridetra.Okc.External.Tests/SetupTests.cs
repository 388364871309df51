/*
 * These xUnit tests drive a GMP3Protocol register through its setup calls and check every returned
 * ARStatus along with the values read back. Each test gets its own register from Register.Paired
 * or Register.Ready, labelled with a distinct string. It writes a setting, reads it back by ref
 * into a fresh struct, and compares a tuple so one assertion covers several fields. Register.Text
 * turns the descr, password, unit and barcode fields into strings first. The tests also pin exact
 * error codes for missing logins, wrong credentials, unsupported pictures, overlong text and
 * undefined ids.
 */
using System.Collections.Generic;
using System.IO;
using Pridetra.Okc.External;
using Xunit;

namespace Pridetra.Okc.External.Tests
{
    public class SetupTests
    {
        [Fact]
        public void CashiersAreSetReadAndLoggedIn()
        {
            GMP3Protocol register = Register.Paired("CAS1");
            CashierInfo cashier = new CashierInfo();
            // The cashier is stored under CashierID.ID2, and the read-back tuple expects its
            // numeric id to be 2.
            Assert.Equal(ARStatus.Success, register.setCashier(CashierID.ID2, "BOB", "4321", CashierStatus.Active));
            Assert.Equal(ARStatus.Success, register.getCashier(CashierID.ID2, ref cashier));
            Assert.Equal(("BOB", 2, "4321", CashierStatus.Active),
                (Register.Text(cashier.descr), cashier.id, Register.Text(cashier.password), cashier.status));

            // Before any successful login, querying the active cashier reports that a login is
            // required. A wrong password also yields this code rather than a separate password
            // error, as does starting a sale receipt.
            Assert.Equal(ARStatus.AR_ERROR_CASHIER_LOGIN_REQUIRED, register.getActiveCashier(ref cashier));
            Assert.Equal(ARStatus.AR_ERROR_CASHIER_LOGIN_REQUIRED, register.loginCashier(2, "1111"));
            // The return value of beginSaleReceipt is cast to ARStatus so it can be compared with
            // the enum.
            Assert.Equal(ARStatus.AR_ERROR_CASHIER_LOGIN_REQUIRED, (ARStatus)register.beginSaleReceipt());
            Assert.Equal(ARStatus.Success, register.loginCashier(2, "4321"));
            // The struct is reset so that the id checked below can only have come from
            // getActiveCashier, not from the earlier getCashier.
            cashier = new CashierInfo();
            Assert.Equal(ARStatus.Success, register.getActiveCashier(ref cashier));
            Assert.Equal(2, cashier.id);

            // The admin PIN is numeric; the test expects 1111 to be refused and 1234 accepted.
            Assert.Equal(ARStatus.AR_ERROR_ADMIN_LOGIN_REQUIRED, register.loginAdmin(1111));
            Assert.Equal(ARStatus.Success, register.loginAdmin(1234));
        }

        [Fact]
        public void HeaderLinesAndTheMerchantLogoAreProgrammed()
        {
            GMP3Protocol register = Register.Paired("HDR1");
            HeaderInfo header = new HeaderInfo();
            Assert.Equal(ARStatus.Success, register.setHeaderLine(2, "PRIDETRA MARKET", HeaderStyle.Bold));
            Assert.Equal(ARStatus.Success, register.getHeaderLine(2, ref header));
            Assert.Equal(("PRIDETRA MARKET", 2, HeaderStyle.Bold), (Register.Text(header.descr), header.lineNo, header.style));

            // The logo file starts with the ASCII bytes "BM", the bitmap file signature. The text
            // file lacks it and must be rejected as an unsupported picture format.
            string logo = Path.GetTempFileName(), text = Path.GetTempFileName();
            File.WriteAllBytes(logo, new byte[] { (byte)'B', (byte)'M', 0, 0 });
            File.WriteAllText(text, "not a picture");
            Assert.Equal(ARStatus.Success, register.programMerchantLogo(logo, LogoStatus.Active, LogoLocation.Top));
            Assert.Equal(ARStatus.AR_ERROR_PRTBUF_PIC_FORMAT_NOT_SUPPORT, register.programMerchantLogo(text, LogoStatus.Active, LogoLocation.Top));
            File.Delete(logo);
            File.Delete(text);
        }

        [Fact]
        public void PrinterDrawerAndDisplaysTakeTheirText()
        {
            GMP3Protocol register = Register.Paired("PRN1");
            Assert.Equal(ARStatus.Success, register.printMainLcdText("WELCOME", "NEXT CUSTOMER", LcdInfoMode.ClearScreenBeforePrint));
            Assert.Equal(ARStatus.Success, register.printCustomerLcdText("HELLO"));
            Assert.Equal(ARStatus.Success, register.closeLcdInfoScreen());
            Assert.Equal(ARStatus.Success, register.feedPrinterPaper(2));
            Assert.Equal(ARStatus.Success, register.openDrawer());
            Assert.Equal(ARStatus.Success, register.printBarcode(BarcodeType.Standart1D, "8690000000001"));
            Assert.Equal(ARStatus.Success, register.printInfoLines(InfoLineLocation.Top, InfoLineStyle.Bold, "THANK YOU"));
            // Five characters are accepted but 21 are refused, so the customer display limit is
            // below 21 characters.
            Assert.Equal(ARStatus.AR_ERROR_CUSTOMER_LCD_TEXT_LENGTH, register.printCustomerLcdText(new string('X', 21)));
        }

        [Fact]
        public void PaymentTimeoutAndReceiptLimitReadBack()
        {
            GMP3Protocol register = Register.Paired("SET1");
            double limit = 0;
            Assert.Equal(ARStatus.Success, register.setPaymentTimeout(45));
            // The payment timeout is returned directly, while the receipt limit below comes back
            // through a ref with a status as the return value.
            Assert.Equal(45, register.getPaymentTimeout());
            Assert.Equal(ARStatus.Success, register.setReceiptLimit(250.75));
            Assert.Equal(ARStatus.Success, register.getReceiptLimit(ref limit));
            // Exact equality works because 250.75 is exactly representable as a double.
            Assert.Equal(250.75, limit);
        }

        [Fact]
        public void SectionsAreSetAndReadOneByOneAndAsATable()
        {
            GMP3Protocol register = Register.Ready("SEC1");
            Section section = new Section();
            SectionsTable table = new SectionsTable();
            Assert.Equal(ARStatus.Success, register.setSectionTable("BAKERY", SectionID.ID3, 2.5, 1, 100.25));
            Assert.Equal(ARStatus.Success, register.getSection(SectionID.ID3, ref section));
            Assert.Equal(("BAKERY", 3, 2.5, 1, 100.25),
                (Register.Text(section.descr), section.sectionId, section.price, section.vatId, section.limit));

            Assert.Equal(ARStatus.Success, register.getSectionsTable(ref table));
            // Only ID3 was set, yet the test expects a count of 3 and finds BAKERY at index 2,
            // which is ID3's position counted from zero.
            Assert.Equal(3, table.section_count);
            Assert.Equal(("BAKERY", 2.5, 100.25), (Register.Text(table.section[2].descr), table.section[2].price, table.section[2].limit));

            Assert.Equal(ARStatus.AR_ERROR_SECTION_NOT_DEFINED, register.getSection(SectionID.ID4, ref section));
            // VAT id 1 was accepted above, but 7 is refused because no such VAT is defined.
            Assert.Equal(ARStatus.AR_ERROR_VAT_NOT_DEFINED, register.setSectionTable("MEAT", SectionID.ID4, 0, 7, 0));
        }

        [Fact]
        public void PlusAreSetReadPagedAndCached()
        {
            GMP3Protocol register = Register.Ready("PLU1");
            Plu plu = new Plu();
            PlusTable table = new PlusTable();
            Assert.Equal(ARStatus.Success, register.setPLU("GREEN TEA", 7, 12.5, SectionID.ID1, "KG", "8690000000007"));
            Assert.Equal(ARStatus.Success, register.getPLU(7, ref plu));
            Assert.Equal(("GREEN TEA", 7, 12.5, 1, "KG", "8690000000007"),
                (Register.Text(plu.descr), plu.plu, plu.price, plu.section, Register.Text(plu.unit), Register.Text(plu.barcode)));

            // This one Plu object is staged twice, first as PLU 8 in cache slot 5 and then as PLU
            // 9 in slot 6.
            Plu cached = new Plu { descr = "WATER", plu = 8, price = 1.25, section = 2 };
            Assert.Equal(ARStatus.Success, register.addPluEntry2Cache(5, cached));
            // A cached entry stays invisible until setPluEntries commits its slot.
            Assert.Equal(ARStatus.AR_ERROR_PLU_NOT_DEFINED, register.getPLU(8, ref plu));
            Assert.Equal(ARStatus.Success, register.setPluEntries(5));
            cached.plu = 9;
            Assert.Equal(ARStatus.Success, register.addPluEntry2Cache(6, cached));
            // Clearing slot 6 empties it, so committing that slot fails with an invalid parameter,
            // and PLU 9 is never defined.
            Assert.Equal(ARStatus.Success, register.clearPluCache(6));
            Assert.Equal(ARStatus.AR_ERROR_SYSTEM_INVALID_PARA, register.setPluEntries(6));

            // With argument 1, the table holds the two committed PLUs, 7 and 8, with WATER at
            // index 1.
            Assert.Equal(ARStatus.Success, register.getPlusTable(1, ref table));
            Assert.Equal(2, table.plu_count);
            Assert.Equal(("WATER", 8, 1.25, 2), (Register.Text(table.plu[1].descr), table.plu[1].plu, table.plu[1].price, table.plu[1].section));
            Assert.Equal(ARStatus.AR_ERROR_PLU_NOT_DEFINED, register.getPLU(9, ref plu));
        }

        [Fact]
        public void CurrenciesAreSetReadAndEnumerated()
        {
            GMP3Protocol register = Register.Paired("CUR1");
            CurrencyTable currency = new CurrencyTable();
            Assert.Equal(ARStatus.Success, register.setCurrencyTable(CurrencyID.C_ID1, "USD", 32.1234));
            Assert.Equal(ARStatus.Success, register.setCurrencyTable(CurrencyID.C_ID3, "EUR", 35.5));
            Assert.Equal(ARStatus.Success, register.getCurrencyTable(CurrencyID.C_ID1, ref currency));
            Assert.Equal(("USD", CurrencyID.C_ID1, 32.1234), (Register.Text(currency.descr), currency.currencyId, currency.rate));
            // The unset C_ID2 reports an invalid currency id instead of returning an empty entry.
            Assert.Equal(ARStatus.AR_ERROR_INVALID_CURRENCY_ID, register.getCurrencyTable(CurrencyID.C_ID2, ref currency));

            // The return value is ignored. Enumerating the register itself afterwards yields the
            // currency entries in id order and skips the unset C_ID2.
            register.queryAllCurrencyTable();
            var all = new List<CurrencyTable>();
            foreach (CurrencyTable table in register)
                all.Add(table);
            Assert.Equal(new[] { CurrencyID.C_ID1, CurrencyID.C_ID3 }, all.ConvertAll(c => c.currencyId));
            Assert.Equal(35.5, all[1].rate);
        }

        [Fact]
        public void VatRatesAreSetAndReadOneByOneAndAsATable()
        {
            GMP3Protocol register = Register.Paired("VAT1");
            double rate = 0;
            VatsTable table = new VatsTable();
            Assert.Equal(ARStatus.Success, register.setVATTable(VatID.ID2, 18));
            Assert.Equal(ARStatus.Success, register.setVATTable(VatID.ID5, 1.5));
            Assert.Equal(ARStatus.Success, register.getVATRate(VatID.ID5, ref rate));
            Assert.Equal(1.5, rate);
            Assert.Equal(ARStatus.Success, register.getVATsTable(ref table));
            // Unlike the sections table, vat_count counts only the rates that were set. Entry 0 is
            // therefore ID2 and entry 1 is ID5.
            Assert.Equal(2, table.vat_count);
            Assert.Equal((2, 18.0, 5, 1.5), (table.vat[0].vatId, table.vat[0].vatRate, table.vat[1].vatId, table.vat[1].vatRate));
        }
    }
}
