/*
 * A caller's part of one sale: registers a terminal (first argument), pairs it, sets a VAT rate, a
 * section and a cashier, logs in with the password given as the second argument, sells two items,
 * pays the rest in cash and prints the receipt and Z numbers and the daily X report.
 */
using System;
using Pridetra.Okc.External;

static class Program
{
    static GMP3Protocol register;

    static bool Step(string name, ARStatus status)
    {
        Console.WriteLine("{0}: {1}", name, status == ARStatus.Success ? "Success" : register.strerror(status));
        return status == ARStatus.Success;
    }

    static int Main(string[] args)
    {
        string terminalNo = args.Length > 0 ? args[0] : "TERMINAL1";
        string password = args.Length > 1 ? args[1] : "1234";
        register = new GMP3Protocol(terminalNo);

        Step("addDevice", GMP3Protocol.addDevice(terminalNo));
        Step("startService", GMP3Protocol.startService());
        if (!Step("waitForDevicePaired", register.waitForDevicePaired(5))
            || !Step("setVATTable", register.setVATTable(VatID.ID1, 8))
            || !Step("setSectionTable", register.setSectionTable("FOOD", SectionID.ID1, 0, 1, 1000))
            || !Step("setCashier", register.setCashier(CashierID.ID1, "ALICE", "1234", CashierStatus.Active))
            || !Step("loginCashier", register.loginCashier(1, password)))
            return 1;

        int receiptId = register.beginSaleReceipt();
        if (!Step("beginSaleReceipt", receiptId > 0 ? ARStatus.Success : (ARStatus)receiptId))
            return 1;
        double rest = 0;
        int receiptNo = 0, zNo = 0;
        Step("printProductItem", register.printProductItem(new Item("TEA", 0, 2.5, SectionID.ID1, qty: 2)));
        Step("printProductItem", register.printProductItem(new Item("BREAD", 0, 4.75, SectionID.ID1)));
        Step("receiptSubtotal", register.receiptSubtotal(receiptId, ref rest));
        Step("paymentItem", register.paymentItem("CASH", PaymentType.CASH, CurrencyID.TL, receiptId, rest));
        Step("getReceiptNo", register.getReceiptNo(receiptId, ref receiptNo));
        Step("getZNo", register.getZNo(receiptId, ref zNo));
        Console.WriteLine("receipt no {0}, Z no {1}, total {2}", receiptNo, zNo, rest);
        return Step("printDailyXReport", register.printDailyXReport()) ? 0 : 1;
    }
}
