/*
 * Checks the daily fiscal totals, X and Z reports, fiscal reports and electronic journal reads
 * after real sales on registers set up by Register.Ready. The managed structs give amounts as
 * doubles in currency units, while OldDailyResult gives totals as ints in hundredths. A daily Z
 * report closes the day: the Z number goes up, the day totals start again from zero, and the
 * closed day can be read back by its Z number. Journal reading first opens a handle over a range,
 * then pulls lines from it one at a time until an end status.
 */
using System;
using System.Collections.Generic;
using Pridetra.Okc.External;
using Xunit;

namespace Pridetra.Okc.External.Tests
{
    public class ReportTests
    {
        [Fact]
        public void DailyFiscalDataIsSummedAndKeptUnderItsZNumber()
        {
            // FIS1 is a new terminal, so its first sale is receipt 1 of Z 1.
            GMP3Protocol register = Register.Ready("FIS1");
            int receiptId = Register.SellAndPay(register), zNo = 0, receiptNo = 0;
            DailyData day = new DailyData(), old = new DailyData();
            OldDailyResult report = new OldDailyResult();
            Assert.Equal(ARStatus.Success, register.getZNo(receiptId, ref zNo));
            Assert.Equal(ARStatus.Success, register.getReceiptNo(receiptId, ref receiptNo));
            Assert.Equal((1, 1), (zNo, receiptNo));

            Assert.Equal(ARStatus.Success, register.getCurrentDailyFiscalData(ref day));
            // After SellAndPay the whole 30.00 is cash; section arrays start at index 0 for
            // section 1.
            Assert.Equal((1, 1, 30.0, 30.0), (day.z_no, day.sale_receipt_num, day.z_total, day.cash_total));
            Assert.Equal(("FOOD", 10.0, "DRINK", 20.0), (day.section_name[0], day.section_amount[0], day.section_name[1], day.section_amount[1]));
            // 10.00 at 8 % holds 0.74 VAT and 20.00 at 18 % holds 3.05.
            Assert.Equal((8.0, 18.0, 20.0), (day.vat_rate[0], day.vat_rate[1], day.vat_total[1]));
            // The figures match VAT taken out of VAT-inclusive amounts: 20.00 × 18 / 118 = 3.0508
            // and 10.00 × 8 / 108 = 0.7407, kept to the cent, so a tolerance of five places is
            // used for the doubles.
            Assert.Equal(3.05, day.vat_totalvat[1], 5);
            Assert.Equal(3.79, day.z_totalvat, 5);

            // The Z report closes day 1, which makes it readable through getOldDailyFiscalData.
            Assert.Equal(ARStatus.Success, register.printDailyZReport());
            Assert.Equal(ARStatus.Success, register.getOldDailyFiscalData(1, ref old));
            Assert.Equal((1, 30.0, 20.0), (old.z_no, old.z_total, old.section_amount[1]));
            Assert.Equal(ARStatus.Success, register.getFiscalReport(1, ref report));
            // The fiscal report gives hundredths: 3000 for 30.00 and 379 for the 3.79 VAT.
            Assert.Equal((1, 3000, 379), (report.z_index, report.z_total, report.z_total_vat));
            Assert.Equal(ARStatus.Success, register.getCurrentDailyFiscalData(ref day));
            // The new day is Z 2 with nothing sold yet, while the cumulative total still carries
            // the 30.00.
            Assert.Equal((2, 0.0, 30.0), (day.z_no, day.z_total, day.cumulative_total));
            // Z 2 is still open, so there is no closed day under that number.
            Assert.Equal(ARStatus.AR_INVALID_SALE_RECEIPT_NO_OR_ZNO, register.getOldDailyFiscalData(2, ref old));
        }

        [Fact]
        public void XAndZReportsAndFiscalReportsArePrinted()
        {
            GMP3Protocol register = Register.Ready("REP1");
            FiscalReportDate today = new FiscalReportDate(DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year);
            // PLU 1 costs 10 in section 1 and PLU 20 costs 2 in section 2.
            Assert.Equal(ARStatus.Success, register.setPLU("GREEN TEA", 1, 10, SectionID.ID1, "", ""));
            Assert.Equal(ARStatus.Success, register.setPLU("WATER", 20, 2, SectionID.ID2, "", ""));
            int receiptId = Register.Begin(register);
            // An item with an empty name and a zero price is sold by its PLU number, so its price
            // comes from the table set above.
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("", 1, 0, SectionID.ID1)));
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("", 20, 0, SectionID.ID1)));
            Assert.Equal(ARStatus.Success, register.paymentItem("", PaymentType.CASH, CurrencyID.TL, receiptId));

            Assert.Equal(ARStatus.Success, register.printDailyXReport());
            Assert.Equal(ARStatus.Success, register.printXReportAllPLUs());
            Assert.Equal(ARStatus.Success, register.printXReportBetweenPLUs(1, 10));
            // A range whose first PLU is above its last is refused.
            Assert.Equal(ARStatus.AR_ERROR_SYSTEM_INVALID_PARA, register.printXReportBetweenPLUs(10, 1));
            Assert.Equal(ARStatus.Success, register.printCurrentFiscalReport());
            // A Z report of PLUs sets their counters back.
            Assert.Equal(ARStatus.Success, register.printZReportBetweenPLUs(1, 10));
            // After the PLU Z report for 1 to 10, an X report of the same range finds nothing; the
            // Z of all PLUs then also clears PLU 20.
            Assert.Equal(ARStatus.AR_ERROR_NO_RECORD_FOUND_FOR_REPORT, register.printXReportBetweenPLUs(1, 10));
            Assert.Equal(ARStatus.Success, register.printZReportAllPLUs());
            Assert.Equal(ARStatus.AR_ERROR_NO_RECORD_FOUND_FOR_REPORT, register.printXReportAllPLUs());

            // No day has been closed on REP1 yet, so there is no past fiscal report until the
            // daily Z below creates Z 1.
            Assert.Equal(ARStatus.AR_ERROR_NO_RECORD_FOUND_FOR_REPORT, register.printPastFiscalReport());
            Assert.Equal(ARStatus.Success, register.printDailyZReport());
            Assert.Equal(ARStatus.Success, register.printPastFiscalReport());
            Assert.Equal(ARStatus.Success, register.printPastFiscalReportBetweenZNo(1, 1));
            // As with PLU ranges, a reversed Z range is refused.
            Assert.Equal(ARStatus.AR_ERROR_SYSTEM_INVALID_PARA, register.printPastFiscalReportBetweenZNo(2, 1));
            Assert.Equal(ARStatus.Success, register.printPastFiscalReportBetweenDates(today, today));
        }

        [Fact]
        public void TheElectronicJournalIsReadBackLineByLineAndByReceipt()
        {
            GMP3Protocol register = Register.Ready("EJ1");
            DateTime now = DateTime.Now;
            // The first two arguments are minute then hour, so the range covers today from 00:00
            // to 23:59.
            EJReportDate from = new EJReportDate(0, 0, now.Day, now.Month, now.Year), to = new EJReportDate(59, 23, now.Day, now.Month, now.Year);
            Assert.Equal(ARStatus.Success, register.setPLU("GREEN TEA", 3, 10, SectionID.ID1, "", ""));
            int receiptId = Register.Begin(register);
            // Two of PLU 3 at 10 plus a COLA at 5 make the 25.00 total found in the journal lines.
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("", 3, 0, SectionID.ID1, qty: 2)));
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("COLA", 0, 5, SectionID.ID2)));
            Assert.Equal(ARStatus.Success, register.paymentItem("", PaymentType.CASH, CurrencyID.TL, receiptId));
            Assert.Equal(ARStatus.Success, register.printDailyZReport());

            EJDetailsData details = new EJDetailsData();
            Assert.Equal(ARStatus.Success, register.getEJDetailReport(ref details));
            // All three numbers are 1 because this terminal has one sale receipt and one Z report.
            Assert.Equal((1, 1, 1), (details.first_sale_receipt_no, details.last_sale_z_no, details.last_z_z_no));

            EJReportHandle handle = new EJReportHandle();
            var lines = new List<string>();
            string line = null;
            ARStatus status;
            // The first pair of numbers gives the Z range and the second the receipt range: Z 1,
            // receipt 1.
            Assert.Equal(ARStatus.Success, register.getEJReportHandleBetweenZReceiptNo(EJReportMode.SaleReceipt, 1, 1, 1, 1, ref handle));
            // The handle is passed by ref so that each call moves it on to the next line.
            while ((status = register.getNextEJLine(ref handle, ref line)) == ARStatus.Success)
                lines.Add(line);
            // Checking the final status shows the loop stopped at the end of the report and not on
            // an error.
            Assert.Equal(ARStatus.AR_EJ_REPORT_END, status);
            Assert.Contains("GREEN TEA 2 x 10.00 %8.00 20.00", lines);
            Assert.Contains("TOTAL 25.00", lines);
            // Z 2 holds no receipts yet, so no handle is given for it.
            Assert.Equal(ARStatus.AR_ERROR_NO_RECORD_FOUND_FOR_REPORT, register.getEJReportHandleBetweenZReceiptNo(EJReportMode.SaleReceipt, 2, 2, 1, 1, ref handle));

            EJReportHandle byDate = new EJReportHandle();
            Assert.Equal(ARStatus.Success, register.getEJReportHandleBetweenDates(EJReportMode.All, from, to, ref byDate));
            // Mode All over the whole day also takes in the Z report, so the range ends on a later
            // line than the one sale receipt fills.
            Assert.True(byDate.endline_no > lines.Count);
            Assert.Equal(ARStatus.Success, register.printEJReport(EJReportMode.ZReport));
            Assert.Equal(ARStatus.Success, register.printfEJReportBetweenDates(EJReportMode.All, from, to));
            // A from date later than the to date is refused.
            Assert.Equal(ARStatus.AR_ERROR_SYSTEM_INVALID_PARA, register.printfEJReportBetweenDates(EJReportMode.All, to, from));
            Assert.Equal(ARStatus.Success, register.printEJReportBetweenZReceiptNo(EJReportMode.All, 1, 1, 1, 1));

            SaleReceiptDetails byId = new SaleReceiptDetails(), byNumber = new SaleReceiptDetails();
            PluSaleRecord record = new PluSaleRecord();
            Assert.Equal(ARStatus.Success, register.getSaleReceiptDetails(receiptId, ref byId));
            // The receipt read by id keeps its items in sale order, and each name comes back zero
            // padded to its fixed field.
            Assert.Equal((2, "GREEN TEA", 3, 2.0, 25.0), (byId.item_count, Register.Text(byId.items[0].descr), byId.items[0].plu, byId.items[0].qty, byId.payment_cash));
            // The same receipt is found again by its Z and receipt numbers, both 1 here.
            Assert.Equal(ARStatus.Success, register.getSaleReceiptDetails(1, 1, ref byNumber));
            Assert.Equal((1, 1, 25.0, "COLA"), (byNumber.receipt_no, byNumber.z_no, byNumber.net_total, Register.Text(byNumber.items[1].descr)));
            // The daily Z report above did not reset the PLU counters, because only the PLU Z
            // reports do that; PLU 3 still shows 2 sold for 20.00.
            Assert.Equal(ARStatus.Success, register.getPluSaleRecord(3, ref record));
            Assert.Equal((3, 2.0, 20.0), (record.plu_no, record.qty, record.amount));
        }
    }
}
