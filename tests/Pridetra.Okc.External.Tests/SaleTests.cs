/*
 * Runs sale receipts end to end on registers from Register.Ready. It covers baskets with and
 * without discounts, item sales, voids, adjustments and voiding, the refusals for unknown
 * sections, PLUs, receipt ids and limits, each kind of payment, scaling of fractional quantities,
 * prices and foreign currency, and info receipts. beginSaleReceipt opens a receipt and returns its
 * id, which later calls must repeat. CacheOffTests is a class of its own so that the collection
 * orderer in Register.cs can run it last, because turning off the section/VAT cache lasts for the
 * whole process.
 */
using Pridetra.Okc.External;
using Xunit;

namespace Pridetra.Okc.External.Tests
{
    public class SaleTests
    {
        [Fact]
        public void BasketsAreCreatedFilledClearedAndDestroyed()
        {
            GMP3Protocol register = Register.Ready("BSK1");
            const int id = 3;
            // isBasketEmpty answers with the raw value 1 for an empty basket and with Success once
            // the basket holds an item.
            const ARStatus empty = (ARStatus)1;
            Assert.Equal(ARStatus.Success, register.createBasket(id));
            Assert.Equal(empty, register.isBasketEmpty(id));
            Assert.Equal(ARStatus.Success, register.addItem2Basket(id, new Item("TEA", 0, 10, SectionID.ID1)));
            // No section is given for VAT here, so the basket takes the section defined at 18 %
            // (DRINK); no section is defined at 5 %, so the next item is refused.
            Assert.Equal(ARStatus.Success, register.addItem2BasketByVat(id, new Item("COLA", 0, 5, SectionID.ID1, vatRate: 18)));
            Assert.Equal(ARStatus.AR_ERROR_SECTION_NOT_EXIST_FOR_TAX, register.addItem2BasketByVat(id, new Item("GUM", 0, 1, SectionID.ID1, vatRate: 5)));
            Assert.Equal(ARStatus.Success, register.isBasketEmpty(id));
            Assert.Equal(ARStatus.Success, register.clearBasket(id));
            Assert.Equal(empty, register.isBasketEmpty(id));
            Assert.Equal(ARStatus.Success, register.destroyBasket(id));
            // After destroyBasket the id is unknown, which counts as an invalid parameter and not
            // as empty.
            Assert.Equal(ARStatus.AR_ERROR_SYSTEM_INVALID_PARA, register.isBasketEmpty(id));

            // Baskets with discount are separate from plain baskets, so id 3 can be created again
            // here.
            Assert.Equal(ARStatus.Success, register.createBasketWithDiscount(id));
            Assert.Equal(empty, register.isBasketWithDiscountEmpty(id));
            // CAKE at 10 is taken down by 10 %, while the COLA below loses a flat 1.00.
            Assert.Equal(ARStatus.Success, register.addItem2BasketWithDiscount(id, new ItemWithDiscount("CAKE", 0, 10, SectionID.ID2, DiscountType.ByRate, 10)));
            Assert.Equal(ARStatus.Success, register.addItem2BasketWithDiscountByVat(id, new ItemWithDiscount("COLA", 0, 5, SectionID.ID1, DiscountType.ByAmount, 1, vatRate: 18)));
            Assert.Equal(ARStatus.Success, register.isBasketWithDiscountEmpty(id));
            Assert.Equal(ARStatus.Success, register.clearBasketWithDiscount(id));
            Assert.Equal(empty, register.isBasketWithDiscountEmpty(id));
            Assert.Equal(ARStatus.Success, register.destroyBasketWithDiscount(id));
            Assert.Equal(ARStatus.AR_ERROR_SYSTEM_INVALID_PARA, register.isBasketWithDiscountEmpty(id));
        }

        [Fact]
        public void ASaleReceiptSellsVoidsAdjustsAndIsVoided()
        {
            GMP3Protocol register = Register.Ready("RCP1");
            int receiptId = Register.Begin(register);
            double rest = 0;
            ReceiptStatus status = new ReceiptStatus();
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("TEA", 0, 10, SectionID.ID1, qty: 2)));
            // One of the two TEAs at 10 is voided, which leaves 10 on the receipt.
            Assert.Equal(ARStatus.Success, register.printVoidItemMethod("TEA", 0, 10, SectionID.ID1));
            Assert.Equal(ARStatus.Success, register.printProductItemByVat(new Item("COLA", 0, 5, SectionID.ID1, vatRate: 18), receiptId));
            // The basket is created with the receipt id as its basket id, and printProductItems
            // then puts that basket's items on the receipt.
            Assert.Equal(ARStatus.Success, register.createBasket(receiptId));
            Assert.Equal(ARStatus.Success, register.addItem2Basket(receiptId, new Item("BREAD", 0, 3, SectionID.ID1)));
            Assert.Equal(ARStatus.Success, register.printProductItems(receiptId));
            Assert.Equal(ARStatus.Success, register.createBasketWithDiscount(receiptId));
            Assert.Equal(ARStatus.Success, register.addItem2BasketWithDiscount(receiptId, new ItemWithDiscount("CAKE", 0, 10, SectionID.ID2, DiscountType.ByRate, 10)));
            // The discounted basket goes onto the receipt with a further 1.00 off its whole
            // amount.
            Assert.Equal(ARStatus.Success, register.printProductItemsWithDiscount(receiptId, DiscountType.ByAmount, 1));
            Assert.Equal(ARStatus.Success, register.printPharmacyItem("12345678901", 1));
            Assert.Equal(ARStatus.Success, register.receiptAdjustment("SERVICE", AdjustmentMode.ByAmount, AdjustmentType.SurchargeSubTotal, 2, receiptId));

            // 10 (2 teas, one voided) + 5 + 3 + (10 - 10 %) - 1 - 1 (pharmacy) + 2
            Assert.Equal(ARStatus.Success, register.receiptSubtotal(receiptId, ref rest));
            Assert.Equal(27, rest);
            Assert.Equal(ARStatus.Success, register.queryReceiptStatus(receiptId, ref status));
            // The receipt status text is zero padded as well; an open receipt reports code 1.
            Assert.Equal(("OPEN", 1), (Register.Text(status.descr), status.statusCode));
            Assert.Equal(ARStatus.Success, register.printReceiptVoid());
            Assert.Equal(ARStatus.Success, register.queryReceiptStatus(receiptId, ref status));
            // The voided receipt can still be queried by its id and reports code 4.
            Assert.Equal(("VOIDED", 4), (Register.Text(status.descr), status.statusCode));
        }

        [Fact]
        public void SalesRefuseUnknownIdsLimitsAndOtherReceipts()
        {
            GMP3Protocol register = Register.Ready("RUL1");
            int receiptId = Register.Begin(register);
            double rest = 0;
            // While a receipt is open, beginSaleReceipt returns an error code in place of an id,
            // so casting the int back to ARStatus names the error.
            Assert.Equal(ARStatus.AR_ERROR_BUSY, (ARStatus)register.beginSaleReceipt());
            // Register.Ready defines sections 1 and 2 only, so section 5 is refused, and so is PLU
            // 99 on the next line.
            Assert.Equal(ARStatus.AR_ERROR_SECTION_NOT_DEFINED, register.printProductItem(new Item("TEA", 0, 10, SectionID.ID5)));
            Assert.Equal(ARStatus.AR_ERROR_PLU_NOT_DEFINED, register.printProductItem(new Item("", 99, 0, SectionID.ID1)));
            // Calls that take a receipt id refuse any id other than the open receipt's.
            Assert.Equal(ARStatus.AR_ERROR_RECEIPT_ID_MATCH_FAILED, register.receiptSubtotal(receiptId + 1, ref rest));
            Assert.Equal(ARStatus.Success, register.setReceiptLimit(15));
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("TEA", 0, 10, SectionID.ID1)));
            // With a limit of 15, the 10.00 TEA fits but 10 + 6 = 16 would exceed it.
            Assert.Equal(ARStatus.AR_ERROR_RECEIPT_LIMIT, register.printProductItem(new Item("COLA", 0, 6, SectionID.ID2)));
        }

        [Fact]
        public void PaymentsOfEveryKindCloseTheReceipt()
        {
            GMP3Protocol register = Register.Ready("PAY1");
            int receiptId = Register.Begin(register);
            PaymentDetails details = new PaymentDetails(), credit = new PaymentDetails();
            ARStatus creditResult = ARStatus.AR_ERROR_GENERIC, detailedResult = ARStatus.AR_ERROR_GENERIC;
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("TEA", 0, 10, SectionID.ID1)));
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("COLA", 0, 20, SectionID.ID2)));

            // Each partial payment lowers the 30.00 still due: cash 5, card 5, food card 5, then
            // credit 5, and the last call pays the rest.
            Assert.Equal(ARStatus.Success, register.paymentItem("", PaymentType.CASH, CurrencyID.TL, receiptId, 5));
            Assert.Equal(ARStatus.Success, register.paymentItemDetailed("", PaymentType.CREDIT_CARD, CurrencyID.TL, receiptId, ref details, 5, BankOperatorId.AKBANK));
            // The detailed call reports the state after the card payment: 10 of 30 paid, so the
            // receipt is not yet complete.
            Assert.Equal((false, 5.0, 5.0, 30.0, 2), (details.is_payment_completed, details.payment_cash, details.payment_ccard, details.net_total, details.item_count));
            Assert.Equal(ARStatus.Success, register.paymentItemFoodCard("", CurrencyID.TL, receiptId, 5));
            // The result callback has already run when paymentItemCredit returns, which is why
            // creditResult can be checked on the next line.
            Assert.Equal(ARStatus.Success, register.paymentItemCredit("", CurrencyID.TL, receiptId, r => creditResult = r, 5));
            Assert.Equal(ARStatus.Success, creditResult);
            Assert.Equal(ARStatus.Success, register.paymentItemCreditDetailed("", CurrencyID.TL, receiptId, (r, d) => { detailedResult = r; credit = d; }));
            Assert.Equal(ARStatus.Success, detailedResult);
            // Without an amount, the credit payment takes the remaining 10, giving credit 5 + 10 =
            // 15; card and food card together make payment_ccard 10.
            Assert.Equal((true, 15.0, 10.0, 1), (credit.is_payment_completed, credit.payment_credit, credit.payment_ccard, credit.receipt_no));
            Assert.Equal(ARStatus.Success, register.bankBatchClose());
        }

        [Fact]
        public void PaymentsAreBoundedByWhatIsLeftExceptCash()
        {
            GMP3Protocol register = Register.Ready("PAY2");
            int receiptId = Register.Begin(register);
            PaymentDetails details = new PaymentDetails();
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("TEA", 0, 30, SectionID.ID1)));
            // A card payment of 31 on a 30.00 receipt is refused, since only cash may go over what
            // is left.
            Assert.Equal(ARStatus.AR_ERROR_PAYMENT_AMOUNT_ON_PAYMENT_TYPE, register.paymentItem("", PaymentType.CREDIT_CARD, CurrencyID.TL, receiptId, 31));
            Assert.Equal(ARStatus.AR_ERROR_RECEIPT_ID_MATCH_FAILED, register.paymentItem("", PaymentType.CASH, CurrencyID.TL, receiptId + 1, 30));
            Assert.Equal(ARStatus.Success, register.paymentItemDetailed("", PaymentType.CASH, CurrencyID.TL, receiptId, ref details, 50));
            // Cash of 50 on 30.00 closes the receipt with 20 in change and the full 50 recorded as
            // cash.
            Assert.Equal((true, 20.0, 50.0), (details.is_payment_completed, details.change, details.payment_cash));
        }

        [Fact]
        public void FractionalQuantitiesPricesAndForeignCurrencyAreRescaled()
        {
            GMP3Protocol register = Register.Ready("SCL1");
            int receiptId = Register.Begin(register);
            double rest = 0;
            SaleReceiptDetails sale = new SaleReceiptDetails();
            DailyData day = new DailyData();
            // One C_ID1 unit is set to 30.5 in local currency.
            Assert.Equal(ARStatus.Success, register.setCurrencyTable(CurrencyID.C_ID1, "USD", 30.5));
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("CHEESE", 0, 2.35, SectionID.ID1, qty: 1.5)));
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("WINE", 0, 30.5, SectionID.ID2)));
            // Paying 1 USD counts as 30.5 against the total: 1.5 × 2.35 = 3.525, kept as 3.53,
            // plus 30.5 makes 34.03, which leaves 3.53 to pay.
            Assert.Equal(ARStatus.Success, register.paymentItem("", PaymentType.CASH, CurrencyID.C_ID1, receiptId, 1));
            Assert.Equal(ARStatus.Success, register.receiptSubtotal(receiptId, ref rest));
            Assert.Equal(3.53, rest);
            Assert.Equal(ARStatus.Success, register.paymentItem("", PaymentType.CASH, CurrencyID.TL, receiptId));

            Assert.Equal(ARStatus.Success, register.getSaleReceiptDetails(receiptId, ref sale));
            // Quantity and price are stored natively as scaled ints, but they come back as the 1.5
            // and 2.35 that were sold.
            Assert.Equal(1.5, sale.items[0].qty);
            Assert.Equal(2.35, sale.items[0].price, 5);
            Assert.Equal(34.03, sale.net_total, 5);
            // payment_currency holds the local value of the foreign payment, not the 1 USD.
            Assert.Equal(30.5, sale.payment_currency);
            Assert.Equal(ARStatus.Success, register.getCurrentDailyFiscalData(ref day));
            // The day keeps the foreign total both in the currency itself (1.0) and in local money
            // (30.5).
            Assert.Equal(("USD", 1.0, 30.5), (day.currency_name[0], day.currency_total[0], day.currency_totalinlocal[0]));
        }

        [Fact]
        public void ALongItemNameIsCutToItsFortyEightByteField()
        {
            // The 50-character name comes back from the 48-byte description field with its last
            // two characters cut off.
            byte[] name = new __Item(new string('A', 50), 0, 1, SectionID.ID1).getDecsr();
            Assert.Equal(new string('A', 48), System.Text.Encoding.ASCII.GetString(name));
        }

        [Fact]
        public void InfoReceiptsAreIssuedAndCounted()
        {
            GMP3Protocol register = Register.Ready("INF1");
            int receiptId = Register.Begin(register);
            DailyData day = new DailyData();
            Assert.Equal(ARStatus.Success, register.printProductItem(new Item("TEA", 0, 10, SectionID.ID1)));
            // A three-digit tax id is refused for its length, while the ten-digit one on the next
            // line is accepted.
            Assert.Equal(ARStatus.AR_ERROR_TAXID_LENGTH, register.billInfoReceipt("123", "A", 12));
            Assert.Equal(ARStatus.Success, register.billInfoReceipt("1234567890", "A", 12));
            Assert.Equal(ARStatus.Success, register.e_BillInfoReceipt("12345678901", dispatchSelection.Electronic));
            Assert.Equal(ARStatus.Success, register.e_ArchiveInfoReceipt("1234567890", dispatchSelection.Paper));
            Assert.Equal(ARStatus.Success, register.paymentItem("", PaymentType.CASH, CurrencyID.TL, receiptId));
            // The advance and collection receipts are issued after the sale receipt has been paid
            // and closed.
            Assert.Equal(ARStatus.Success, register.advanceInfoReceipt("1234567890", "BOB", 50));
            Assert.Equal(ARStatus.Success, register.collectionInfoReceipt("SUB1", "B-77", 75, "POWER CO", new BillDate(1, 12, 2026)));

            Assert.Equal(ARStatus.Success, register.getCurrentDailyFiscalData(ref day));
            // The day counts one invoice receipt of 10.00, which is the sale, and two non-fiscal
            // receipts, as many as the advance and collection receipts above.
            Assert.Equal((1, 10.0, 2), (day.invoice_receipt_num, day.invoice_receipt_total, day.nonfiscal_receipt_num));
        }
    }

    public class CacheOffTests
    {
        [Fact]
        public void WithTheSectionVatCacheOffItemsCannotBeSoldByVat()
        {
            GMP3Protocol register = Register.Ready("VCO1");
            int receiptId = Register.Begin(register);
            // The cache is turned off while a receipt is open; from then on an item sold by VAT
            // rate cannot find its section and is refused.
            Assert.Equal(ARStatus.Success, register.disableSectionVatCache());
            Assert.Equal(ARStatus.AR_ERROR_SECTION_VAT_CACHE_DISABLED, register.printProductItemByVat(new Item("COLA", 0, 5, SectionID.ID1, vatRate: 18), receiptId));
        }
    }
}
