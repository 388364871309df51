/*
 * Wraps a native fiscal-register driver for .NET. Each wrapper looks up a C export by name in one
 * statically loaded NativeLibrary and calls it through a Cdecl delegate built with
 * GetDelegateForFunctionPointer. Static methods cover process-wide setup: adding devices and
 * serial interfaces, starting the service and monitoring devices. Instance methods send the
 * terminal number given to the constructor as their first native argument, so one object drives
 * one register. Reads allocate an unmanaged block sized from a Pack = 1 mirror struct, let native
 * code fill it, copy it back with PtrToStructure and rescale fixed-point integers into doubles and
 * floats before freeing the block. Outgoing text goes as zero-terminated UTF-8 copies from
 * string2UTF8Ptr, and returned text is read with utf82string.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;

namespace Pridetra.Okc.External
{
    /// <summary>
    /// Each instance is bound to one terminal number held in terminalNo. The loaded library and
    /// every callback holder are static, so all instances share them. A callback registered through
    /// one instance replaces the managed handler that earlier registrations, from any instance,
    /// forward to.
    /// </summary>
    public class GMP3Protocol
    {
        /// <summary>
        /// Mirrors the native VAT table: an int count followed by a fixed block of 8 VAT_TABLE
        /// entries. Pack = 1 keeps fields byte-adjacent so each offset matches the native struct.
        /// getVATsTable reads back only the first vat_count entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VATS_TABLE
        {
            /// <summary>
            /// Number of valid entries. getVATsTable indexes table and its own 8-slot array up to
            /// this value, so it must stay between 0 and 8.
            /// </summary>
            public int vat_count;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public VAT_TABLE[] table;
        }

        /// <summary>
        /// One VAT entry of two ints. vat_rate is in hundredths: 1800 becomes 18 when getVATsTable
        /// divides by 100F.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VAT_TABLE
        {
            public int vat_id;
            public int vat_rate;
        }

        /// <summary>
        /// Mirrors the native section table: an int count followed by 8 SECTION_TABLE entries.
        /// getSectionsTable copies only the first section_count of them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SECTIONS_TABLE
        {
            public int section_count;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public SECTION_TABLE[] table;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SECTION_TABLE
        {
            /// <summary>
            /// A fixed 32-byte name that getSection and getSectionsTable decode whole as UTF-8.
            /// Zero bytes after the text therefore arrive as '\0' characters at the end of the
            /// string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] descr;

            public int sectionId;
            /// <summary>
            /// price and limit are integers in hundredths. getSection turns a price of 1250 into
            /// 12.5 and a limit of 50000 into 500.
            /// </summary>
            public int price;
            public int vatId;
            public int limit;
        }

        /// <summary>
        /// Mirrors one native currency entry: a 32-byte name, an id and a rate. getCurrencyTable
        /// casts id to CurrencyID and divides rate by 10000.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CURRENCY_TABLE
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] descr;

            public int id;
            /// <summary>
            /// Rate in ten-thousandths: 123456 reads back as 12.3456.
            /// </summary>
            public int rate;
        }



        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EX_VAT_TABLE
        {
            public int vatID;
        }

        /// <summary>
        /// Mirrors the native cashier record: 32-byte name, numeric id, 4-byte password and status.
        /// getCashier and getActiveCashier decode both byte fields as UTF-8, so trailing zero bytes
        /// stay in the strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CASHIER_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] descr;

            public int id;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] password;

            public CashierStatus status;
        }

        /// <summary>
        /// Mirrors one receipt header line as a 32-byte text, its line number and a HeaderStyle.
        /// getHeaderLine copies all three into a HeaderInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HEADER_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] descr;

            public int lineNo;
            public HeaderStyle style;
        }


        /// <summary>
        /// Has no StructLayout attribute, so it uses the default sequential layout of C# structs.
        /// Every field is an int or an inline byte array whose length is a multiple of 4, so no
        /// padding arises. The result is a 4-byte count followed by 30 entries of 48 bytes, 1444
        /// bytes in all.
        /// </summary>
        public struct PLUS_TABLE
        {
            public int plu_count;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public PLU_TABLE[] table;
        }

        /// <summary>
        /// Field offsets are descr 0, plu 16, price 20, section 24, unit 28 and barcode 32, giving
        /// 48 bytes. price is in hundredths, so getPLU turns 2599 into 25.99.
        /// </summary>
        public struct PLU_TABLE
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] descr;

            public int plu;
            public int price;
            public int section;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] unit;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] barcode;
        };

        /// <summary>
        /// Per-PLU sale totals. qty is in thousandths and amount in hundredths, so getPluSaleRecord
        /// turns qty 2500 and amount 1999 into 2.5 and 19.99.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct PLU_SALE_RECORD
        {
            public int plu_no;
            public int qty;
            public int amount;
        };

        /// <summary>
        /// A date as three ints (12 bytes, no padding). collectionInfoReceipt fills it from
        /// BillDate and printPastFiscalReportBetweenDates from FiscalReportDate; each passes it to
        /// native code by pointer.
        /// </summary>
        public struct FISCAL_REPORT_DATE
        {
            public int day;
            public int month;
            public int year;
        }

        /// <summary>
        /// Electronic-journal cursor. With Pack = 1 the three ints take 12 bytes and terminal_no 13
        /// more, 25 bytes in total. getNextEJLine sends it to native code, and the handle getters
        /// receive it from native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct EJ_REPORT_HANDLE
        {
            public int beginline_no;
            public int endline_no;
            public int mode;

            /// <summary>
            /// The marshaler copies this array into a fixed 13-byte inline field. The array
            /// assigned here is therefore expected to be 13 bytes long.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            public byte[] terminal_no;
        }

        /// <summary>
        /// A journal time point to the minute, five ints in this order. The EJ methods copy an
        /// EJReportDate into it field by field before passing it by pointer.
        /// </summary>
        public struct EJ_REPORT_DATE{
            public int minute;
            public int hour;
            public int day;       
            public int month;
            public int year;

        }
        // PROTOCOL PARAMS
        const int P_RECEIPT_ITEM              =0;
	    const int P_PAYMENT_ITEM              =1;
	    const int P_RECEIPT_ADJUSTMENT        =2;
	    const int P_RECEIPT_VOID              =3;
	    const int P_RECEIPT_SUBTOTAL          =4;
	    const int P_VOID_ITEM                 =5;
	    const int P_INFO_RECEIPT		      =6;
	    const int P_RECEIPT_ITEMS 		      =7;
	    const int BEGIN_SALE_RECEIPT		  =8;
	    const int SALE_RECEIPT_STATUS		  =9;
	    const int P_Z_REPORT                  =10;
	    const int P_REPORT                    =11;
	    const int P_EJ_REPORT                 =12;
	    const int P_FISCAL_MEMORY_REPORT      =13;

        const int P_VAT_VALUE                 =14;
	    const int P_SECTION_TABLE             =15;
	    const int P_PLU_TABLE                 =16;
	    const int P_HEADER_TABLE              =17;
	    const int P_ADJUSTMENT                =18;
	    const int P_CURRENCY_TABLE  		  =19;
	    const int P_RECEIPT_LIMIT	          =20;	 
	    const int P_SETTINGS_CASHIER	      =21;
	    const int P_SETTINGS_DATETIME	      =22;


        const int G_VAT_TABLE                 =23;
        const int G_SECTION_TABLE             =24;   
        const int G_PLU_TABLE                 =25;   
        const int G_HEADER_TABLE              =26;  
        const int G_ADJUSTMENT                =27;
        const int G_CURRENCY                  =28;   
        const int G_RECEIPT_LIMIT             =29;
        const int G_SETTINGS_CASHIER          =30;
        const int G_SETTINGS_DATETIME         =31;
        const int G_FISCAL_DATA               =32;

        const int O_CURRENT_DAILY_DATA 	      =11;
	    const int O_OLD_DAILY_DATA		      =12;
	    const int O_PLU_SALE_RECORD		      =15;
	    const int O_OLD_DAILY_RESULT	      =16;
	    const int O_EJ_DETAILS                =17;
	    const int O_EJ_QUERY                  =18;
	    const int O_EJ_LINE                   =19;
        const int O_CURRENT_RECEIPT_NO        =20;
        const int O_CURRENT_Z_INDEX           =21;

        const int O_SALE_RECEIPT_STATUS       =9;

        /// <summary>
        /// queryAllCurrencyTable queries currency ids 1 to 7, below this count.
        /// </summary>
        public const int MAX_CURRENCY_COUNT = 8;
    
        /// <summary>
        /// One loaded driver shared by every instance and every static method. The static
        /// constructor assigns it before any member can run.
        /// </summary>
        private static NativeLibrary library;

        /// <summary>
        /// Only stores the terminal number; nothing is validated or sent to the device here. Every
        /// instance wrapper later passes it as the first native argument.
        /// </summary>
        public GMP3Protocol(string terminalNo)
        {
            this.terminalNo = terminalNo;
        }

        /// <summary>
        /// Runs once before the first instance is created or any static member is used, and loads
        /// the native library. On failure it prints a message and ends the whole process with exit
        /// code 1 rather than throwing. No code in this class can run without the library.
        /// </summary>
        static GMP3Protocol()
        {
            library = new NativeLibrary();
            bool result = library.loadLibrary();

            if (!result)
            {
                Console.WriteLine("Native library loading problem");
                Environment.Exit(1);
            }
        }

       /// <summary>
       /// Each delegate type mirrors one native export. The Cdecl attribute makes the marshaler use
       /// the C calling convention, and LPStr sends the string as a zero-terminated ANSI copy that
       /// lives only for the call.
       /// </summary>
       [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
       delegate int AR_config_add_device([MarshalAs(UnmanagedType.LPStr)] String terminal_no );

       /// <summary>
       /// Static, so it needs no instance or bound terminal. It resolves AR_config_add_device by
       /// name and casts the returned int straight to ARStatus. Like every wrapper here, it repeats
       /// the lookup on each call; nothing is cached.
       /// </summary>
       public static ARStatus addDevice(String terminalNo)
       {
           /* Call native function */

           IntPtr pfunc = library.GetProcAddress("AR_config_add_device");
           AR_config_add_device fun =
               (AR_config_add_device)Marshal.GetDelegateForFunctionPointer
               (pfunc, typeof(AR_config_add_device));

           /* Send result */
           return (ARStatus)fun(terminalNo);
       }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_config_add_serial_interface([MarshalAs(UnmanagedType.LPStr)] String iface);

        /// <summary>
        /// Registers one serial interface name with the driver through
        /// AR_config_add_serial_interface. The native int result is returned as ARStatus.
        /// </summary>
        public static ARStatus addSerialPort(String iface)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_config_add_serial_interface");
            AR_config_add_serial_interface fun =
                (AR_config_add_serial_interface)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_config_add_serial_interface));

            /* Send result */
            return (ARStatus)fun(iface);
        }

        /// <summary>
        /// Resolves the export once and reuses the delegate for each interface. The loop stops at
        /// the first status other than Success and returns it, so interfaces after the failing one
        /// are not added. An empty list returns Success without any native call.
        /// </summary>
        public static ARStatus addSerialPorts(List<String> ifaces)
        {
            ARStatus ret = ARStatus.Success;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_config_add_serial_interface");
            AR_config_add_serial_interface fun =
                (AR_config_add_serial_interface)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_config_add_serial_interface));

            foreach (String iface in ifaces)
            {
                ret = (ARStatus)fun(iface);
                if (ret != ARStatus.Success)
                    break;
            }

            /* Return OK */
            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_okc_model([MarshalAs(UnmanagedType.LPStr)] String terminal_no, ref IntPtr model);

        /// <summary>
        /// Native code sets buffer to a UTF-8 string pointer. model is replaced only when that
        /// pointer is non-zero, and it is read even if the status is not Success. On an error,
        /// check the returned status before using model.
        /// </summary>
        public ARStatus getOKCModel(ref String model)
        {
            ARStatus ret;
            IntPtr buffer = IntPtr.Zero;
            IntPtr pfunc = library.GetProcAddress("AR_get_okc_model");
            AR_get_okc_model fun = (AR_get_okc_model)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_okc_model));

            /* Send result */
            ret = (ARStatus)fun(terminalNo, ref buffer);
            if (buffer != IntPtr.Zero)
            {
                model = utf82string(buffer);
            }
            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_device_list(DeviceStatus status, IntPtr list);

        /// <summary>
        /// Appends the ids reported for the given status to list, which is not cleared first.
        /// Native code writes a count and a run of ids into an unmanaged block sized by
        /// Marshal.SizeOf on DEVICE_LIST. Only the first count ids are copied out.
        /// </summary>
        public ARStatus getDeviceList(DeviceStatus status, List<String> list)
        {
            ARStatus stat = ARStatus.Success;

            DEVICE_LIST buffer = new DEVICE_LIST();

            /* allocate space for worstcase */
            buffer.ids = new TERMINAL_ID[1024];
            // The 1024-entry array must exist before Marshal.SizeOf and StructureToPtr read the
            // struct. Each id starts as an empty string so the unmanaged copy starts blank.
            for (int i = 0; i < 1024; i++)
                buffer.ids[i].terminal_id = "";
            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("CS_AR_get_device_list");
            CS_AR_get_device_list fun =
                (CS_AR_get_device_list)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_device_list));

            stat = (ARStatus)fun(status, ptr);

            if (stat != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return stat;
            }

            /* Retrieve the data */
            buffer = (DEVICE_LIST)Marshal.PtrToStructure(ptr, typeof(DEVICE_LIST));

            /* Fill list */
            int count = buffer.count;
            // count comes from the native block and decides how many ids are added. Entries past
            // it are ignored.
            for (int i = 0; i < count; i++)
            {
                list.Add(buffer.ids[i].terminal_id);
            }

            Marshal.FreeHGlobal(ptr);

            return stat;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr CS_AR_get_bank_list();

        /// <summary>
        /// AR_get_bank_list returns a pointer to a native bank list. The count and
        /// OPERATOR_ID_BANK_PAIR entries are read from it with PtrToStructure. Each pair is
        /// appended to list as a new OperatorIdBankPair with the same id and name.
        /// </summary>
        public ARStatus getBankList(List<OperatorIdBankPair> list)
        {
            ARStatus stat = ARStatus.Success;

            BANK_LIST_HANDLE buffer = new BANK_LIST_HANDLE();

            buffer.banks = new OPERATOR_ID_BANK_PAIR[256];

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("CS_AR_get_bank_list");
            CS_AR_get_bank_list fun =
                (CS_AR_get_bank_list)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_bank_list));

            IntPtr ptr = fun();

            if (stat != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ARStatus.AR_ERROR_GENERIC;
            }

            /* Retrieve the data */
            buffer = (BANK_LIST_HANDLE)Marshal.PtrToStructure(ptr, typeof(BANK_LIST_HANDLE));

            int count = buffer.count;
            // One managed pair is created per native entry, so list gains exactly count items. The
            // list is not cleared beforehand.
            for (int i = 0; i < count; i++)
            {
                OperatorIdBankPair pair = new OperatorIdBankPair();
                pair.id = buffer.banks[i].id;
                pair.name = buffer.banks[i].name;
                list.Add(pair);
            }
            return stat;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_config_insert_device([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Read by every instance wrapper. insertDevice, isDeviceRegistered and removeDevice take a
        /// parameter of the same name, which hides this field inside those methods.
        /// </summary>
        private String terminalNo = "";

        /// <summary>
        /// Sends its terminalNo argument, not the instance's own terminal number, so one object can
        /// insert any terminal into the driver configuration.
        /// </summary>
        public ARStatus insertDevice(String terminalNo)
        {
            IntPtr pfunc = library.GetProcAddress("AR_config_insert_device");
            AR_config_insert_device fun = (AR_config_insert_device)Marshal.GetDelegateForFunctionPointer(pfunc, typeof(AR_config_insert_device));

            return (ARStatus)fun(terminalNo);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_is_device_registered([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Returns true only when the native call returns 0. Any other value, including an error
        /// code, gives false.
        /// </summary>
        public bool isDeviceRegistered(String terminalNo)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_is_device_registered");
            AR_is_device_registered fun = (AR_is_device_registered)Marshal.GetDelegateForFunctionPointer(pfunc, typeof(AR_is_device_registered));

            return fun(terminalNo) == 0;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_config_remove_device([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Removes the terminal named by the argument, which may differ from this instance's own.
        /// The native result is returned unchanged as ARStatus.
        /// </summary>
        public ARStatus removeDevice(String terminalNo)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_config_remove_device");
            AR_config_remove_device fun = (AR_config_remove_device)Marshal.GetDelegateForFunctionPointer(pfunc, typeof(AR_config_remove_device));

            return (ARStatus)fun(terminalNo);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_config_insert_serial_interface([MarshalAs(UnmanagedType.LPStr)] String iface);

        /// <summary>
        /// Adds the named serial interface through AR_config_insert_serial_interface. The int
        /// result is returned as ARStatus.
        /// </summary>
        public ARStatus insertSerialInterface(String iface)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_config_insert_serial_interface");
            AR_config_insert_serial_interface fun = (AR_config_insert_serial_interface)Marshal.GetDelegateForFunctionPointer(pfunc, typeof(AR_config_insert_serial_interface));
            return (ARStatus)fun(iface);
        }



        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr AR_strerror(ARStatus code);

        /// <summary>
        /// Turns a status code into text. AR_strerror returns a pointer that utf82string reads up
        /// to its zero byte, so that pointer must be non-zero.
        /// </summary>
        public String strerror(ARStatus code)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_strerror");
            AR_strerror fun = (AR_strerror)Marshal.GetDelegateForFunctionPointer(pfunc, typeof(AR_strerror));

            return utf82string(fun(code));
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr AR_get_last_error([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Fetches the driver's last error text for this instance's terminal. The returned pointer
        /// is decoded like strerror's.
        /// </summary>
        public String getLastError()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_last_error");
            AR_get_last_error fun = (AR_get_last_error)Marshal.GetDelegateForFunctionPointer(pfunc, typeof(AR_get_last_error));

            return utf82string(fun(terminalNo));
        }

        ~GMP3Protocol()
        {
        }

        /// <summary>
        /// Copies str as UTF-8 plus one zero byte into a new AllocHGlobal block and returns its
        /// address. For example, "Çay" encodes to 4 bytes and yields a 5-byte block. A null str
        /// makes Encoding.GetBytes throw ArgumentNullException before anything is allocated.
        /// </summary>
        private IntPtr string2UTF8Ptr(string str)
        {
            /* allocate space for conversion */
            byte[] utf8 = Encoding.UTF8.GetBytes(str);
            // One byte longer than the encoding. New arrays start zeroed, so the final byte is
            // already the terminator that native code scans for.
            byte[] nullTerminatedUtf8 = new byte[utf8.Length + 1];
            Array.Copy(utf8, nullTerminatedUtf8, utf8.Length);
            nullTerminatedUtf8[nullTerminatedUtf8.Length - 1] = 0; //null terminated byte

            /* Copy the null terminated result to unmanaged memory */
            IntPtr ptr = Marshal.AllocHGlobal(nullTerminatedUtf8.Length);
            Marshal.Copy(nullTerminatedUtf8, 0, ptr, nullTerminatedUtf8.Length);

            /* return an IntPtr to the null terminated string */
            return ptr;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_receipt_product_item([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                IntPtr description, int plu, double qty, int section, double price);

        /// <summary>
        /// Prints a single item right away from section, PLU, quantity and price. The description
        /// is sent as a UTF-8 pointer, while qty and price go as doubles with no scaling.
        /// </summary>
        public ARStatus printProductItem(Item item)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_receipt_product_item");
            AR_print_receipt_product_item fun =
                (AR_print_receipt_product_item)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_receipt_product_item));

            /* Send result */
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(item.descr), item.plu, item.qty, item.section, item.price);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_receipt_product_item_by_vat([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                 int receiptid, double vat, IntPtr description, int plu, double qty, double price);

        /// <summary>
        /// Same as printProductItem, but it sends item.vatRate and a receipt id instead of a
        /// section. The native argument order is receipt id, VAT, description, PLU, qty, price,
        /// which differs from the section variant.
        /// </summary>
        public ARStatus printProductItemByVat(Item item, int receiptID)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_receipt_product_item_by_vat");
            AR_print_receipt_product_item_by_vat fun =
                (AR_print_receipt_product_item_by_vat)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_receipt_product_item_by_vat));

            /* Send result */
            return (ARStatus)fun(terminalNo, receiptID, item.vatRate, string2UTF8Ptr(item.descr), item.plu, item.qty, item.price);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_add_item_to_basket([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                int receiptid, IntPtr descr, int plu, double qty, int section, double price);

        /// <summary>
        /// Adds an item to the native basket keyed by receiptID rather than printing it.
        /// createBasket, clearBasket, destroyBasket and isBasketEmpty take the same id.
        /// </summary>
        public ARStatus addItem2Basket(int receiptID, Item item)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("CS_AR_add_item_to_basket");
            CS_AR_add_item_to_basket fun =
                (CS_AR_add_item_to_basket)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_add_item_to_basket));

            ret = (ARStatus)fun(terminalNo, receiptID, string2UTF8Ptr(item.descr), item.plu, item.qty, item.section, item.price);

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int CS_AR_add_item_to_basket_by_vat([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                int receiptid, IntPtr descr, int plu, double qty, double vat, double price);

        /// <summary>
        /// Basket add that sends item.vatRate in place of a section. The argument order is
        /// description, PLU, qty, VAT, price.
        /// </summary>
        public ARStatus addItem2BasketByVat(int receiptID, Item item)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("CS_AR_add_item_to_basket_by_vat");
            CS_AR_add_item_to_basket_by_vat fun =
                (CS_AR_add_item_to_basket_by_vat)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_add_item_to_basket_by_vat));

            ret = (ARStatus)fun(terminalNo, receiptID, string2UTF8Ptr(item.descr), item.plu, item.qty, item.vatRate, item.price);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_destroy_basket([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid);

        /// <summary>
        /// Calls AR_destroy_basket for receiptID and passes its status through.
        /// </summary>
        public ARStatus destroyBasket(int receiptID)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("AR_destroy_basket");
            AR_destroy_basket fun =
                (AR_destroy_basket)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_destroy_basket));

            ret = (ARStatus)fun(terminalNo, receiptID);

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_clear_basket([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid);

        /// <summary>
        /// Calls AR_clear_basket for receiptID. The native result is returned as ARStatus.
        /// </summary>
        public ARStatus clearBasket(int receiptID)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("AR_clear_basket");
            AR_clear_basket fun =
                (AR_clear_basket)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_clear_basket));

            ret = (ARStatus)fun(terminalNo, receiptID);

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_create_basket([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid);

        /// <summary>
        /// Calls AR_create_basket for receiptID. The item-adding and basket-query methods above
        /// take the same id.
        /// </summary>
        public ARStatus createBasket(int receiptID)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("AR_create_basket");
            AR_create_basket fun =
                (AR_create_basket)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_create_basket));

            ret = (ARStatus)fun(terminalNo, receiptID);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_basket_is_empty([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid);

        /// <summary>
        /// Emptiness comes back through the returned ARStatus itself, not a bool. Callers compare
        /// the status against the driver's codes to tell an empty basket from a non-empty one.
        /// </summary>
        public ARStatus isBasketEmpty(int receiptID)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("AR_basket_is_empty");
            AR_basket_is_empty fun =
                (AR_basket_is_empty)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_basket_is_empty));

            ret = (ARStatus)fun(terminalNo, receiptID);

            return ret;
        }





        /**********************************************************
         *                                                        *
         *                                                        *
         *                  BASKET WITH DISCOUNT                  *
         *                                                        *
         *                                                        *
         * ********************************************************/





        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_add_item_to_basket_with_discount([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                int receiptid, IntPtr descr, int plu, double qty, int section, double price, int discountType, double discountValue);

        /// <summary>
        /// Like addItem2Basket, with two more arguments: the discount type as the enum's numeric
        /// value and the discount value as a double.
        /// </summary>
        public ARStatus addItem2BasketWithDiscount(int receiptID, ItemWithDiscount item)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("CS_AR_add_item_to_basket_with_discount");
            CS_AR_add_item_to_basket_with_discount fun =
                (CS_AR_add_item_to_basket_with_discount)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_add_item_to_basket_with_discount));

            ret = (ARStatus)fun(terminalNo, receiptID, string2UTF8Ptr(item.descr), item.plu, item.qty, item.section, item.price, (int)item.discountType, item.discountValue);

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_add_item_to_basket_with_discount_by_vat([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                 int receiptid, IntPtr descr, int plu, double qty, double vat, double price, int discountType, double discountValue);

        /// <summary>
        /// Sends a discounted item through the by-VAT basket export for receiptID, using the same
        /// argument conversion as addItem2BasketWithDiscount.
        /// </summary>
        public ARStatus addItem2BasketWithDiscountByVat(int receiptID, ItemWithDiscount item)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("CS_AR_add_item_to_basket_with_discount_by_vat");
            CS_AR_add_item_to_basket_with_discount_by_vat fun =
                (CS_AR_add_item_to_basket_with_discount_by_vat)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_add_item_to_basket_with_discount_by_vat));

            ret = (ARStatus)fun(terminalNo, receiptID, string2UTF8Ptr(item.descr), item.plu, item.qty, item.vatRate, item.price, (int)item.discountType, item.discountValue);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_destroy_basket_with_discount([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid);

        /// <summary>
        /// The *WithDiscount basket calls use their own native exports, separate from the plain
        /// basket calls. Each takes only the receipt id.
        /// </summary>
        public ARStatus destroyBasketWithDiscount( int receiptID)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("AR_destroy_basket_with_discount");
            AR_destroy_basket_with_discount fun =
                (AR_destroy_basket_with_discount)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_destroy_basket_with_discount));

            ret = (ARStatus)fun(terminalNo, receiptID);

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_clear_basket_with_discount([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid);

        /// <summary>
        /// Calls AR_clear_basket_with_discount for receiptID and returns its status.
        /// </summary>
        public ARStatus clearBasketWithDiscount( int receiptID)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("AR_clear_basket_with_discount");
            AR_clear_basket_with_discount fun =
                (AR_clear_basket_with_discount)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_clear_basket_with_discount));

            ret = (ARStatus)fun(terminalNo, receiptID);

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_create_basket_with_discount([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid);

        /// <summary>
        /// Calls AR_create_basket_with_discount for receiptID. The discounted add methods take the
        /// same id.
        /// </summary>
        public ARStatus createBasketWithDiscount(int receiptID)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("AR_create_basket_with_discount");
            AR_create_basket_with_discount fun =
                (AR_create_basket_with_discount)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_create_basket_with_discount));

            ret = (ARStatus)fun(terminalNo, receiptID);

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_basket_with_discount_is_empty([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid);

        /// <summary>
        /// As with isBasketEmpty, the answer is the returned ARStatus.
        /// </summary>
        public ARStatus isBasketWithDiscountEmpty( int receiptID)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("AR_basket_with_discount_is_empty");
            AR_basket_with_discount_is_empty fun =
                (AR_basket_with_discount_is_empty)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_basket_with_discount_is_empty));

            ret = (ARStatus)fun(terminalNo, receiptID);

            return ret;
        }




        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]

        delegate int AR_begin_sale_receipt([MarshalAs(UnmanagedType.LPStr)] String terminal_no );

        /// <summary>
        /// Returns the raw int from AR_begin_sale_receipt without converting it to ARStatus, unlike
        /// most wrappers. Callers decide how to read the value.
        /// </summary>
        public int beginSaleReceipt()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_begin_sale_receipt");
            AR_begin_sale_receipt fun =
                (AR_begin_sale_receipt)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_begin_sale_receipt));

            /* Send result */
            return fun (terminalNo );
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_query_receipt_status([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid, IntPtr rstatus);

        /// <summary>
        /// rstatus is filled only when the native call succeeds. Its descr is RECEIPIT_STATUS.descr
        /// decoded whole as UTF-8, and statusCode is copied unchanged. On failure the block is
        /// freed and rstatus keeps its old contents.
        /// </summary>
        public ARStatus queryReceiptStatus(int receiptid, ref ReceiptStatus rstatus)
        {
            ARStatus ret = ARStatus.Success;

            RECEIPIT_STATUS buffer = new RECEIPIT_STATUS();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_query_receipt_status");
            AR_query_receipt_status fun =
                (AR_query_receipt_status)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_query_receipt_status));

            ret = (ARStatus)fun (terminalNo, receiptid, ptr );

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ret;
            }

            /* Retrieve the data */
            buffer = (RECEIPIT_STATUS)Marshal.PtrToStructure(ptr, typeof(RECEIPIT_STATUS));
            rstatus.descr = System.Text.Encoding.UTF8.GetString (buffer.descr);
            rstatus.statusCode = buffer.status_code;
            /* Free unmanaged memory */
            Marshal.FreeHGlobal(ptr);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_receipt_adjustment([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
              IntPtr description, AdjustmentMode mode, AdjustmentType type, double value, int receiptid);

        /// <summary>
        /// Applies a receipt-level adjustment to receiptid. The description goes as UTF-8, the mode
        /// and type enums as their values, and value as an unscaled double.
        /// </summary>
        public ARStatus receiptAdjustment(String desciption, AdjustmentMode mode, AdjustmentType type, Double value, int receiptid)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_receipt_adjustment");
            AR_receipt_adjustment fun =
                (AR_receipt_adjustment)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_receipt_adjustment));

            /* Send result */
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(desciption), mode, type, value, receiptid);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_bill_info_receipt([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                           [MarshalAs(UnmanagedType.LPStr)] String taxid,
                                           [MarshalAs(UnmanagedType.LPStr)] String invoice_serial, int invoice_no);

        /// <summary>
        /// Sends tax id, invoice serial and invoice number. Both strings use the LPStr marshaler
        /// rather than string2UTF8Ptr.
        /// </summary>
        public ARStatus billInfoReceipt(String taxid, String invoiceSerial, int invoiceNo)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_bill_info_receipt");
            AR_bill_info_receipt fun =
                (AR_bill_info_receipt)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_bill_info_receipt));

            /* Send result */
            return (ARStatus)fun(terminalNo, taxid, invoiceSerial, invoiceNo);

        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_ebill_info_receipt([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                           [MarshalAs(UnmanagedType.LPStr)] String taxid, dispatchSelection selection);

        /// <summary>
        /// Passes the tax id and a dispatchSelection value to AR_ebill_info_receipt for this
        /// terminal.
        /// </summary>
        public ARStatus e_BillInfoReceipt(String taxid, dispatchSelection selection)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_ebill_info_receipt");
            AR_ebill_info_receipt fun =
                (AR_ebill_info_receipt)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_ebill_info_receipt));

            /* Send result */
            return (ARStatus)fun(terminalNo, taxid, selection);

        }

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_earchive_info_receipt([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                          [MarshalAs(UnmanagedType.LPStr)] String taxid, dispatchSelection selection);

        /// <summary>
        /// Same argument shape as e_BillInfoReceipt, sent to the e-archive export.
        /// </summary>
        public ARStatus e_ArchiveInfoReceipt(String taxid, dispatchSelection selection)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_earchive_info_receipt");
            AR_earchive_info_receipt fun =
                (AR_earchive_info_receipt)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_earchive_info_receipt));

            /* Send result */
            return (ARStatus)fun(terminalNo, taxid,selection);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_advance_info_receipt([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
             [MarshalAs(UnmanagedType.LPStr)] String taxid, IntPtr customer_name, double advance_amount);

        /// <summary>
        /// The customer name goes through string2UTF8Ptr, while the tax id uses LPStr. The advance
        /// amount is an unscaled double.
        /// </summary>
        public ARStatus advanceInfoReceipt(String taxid, String customerName, double advanceAmount)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_advance_info_receipt");
            AR_advance_info_receipt fun =
                (AR_advance_info_receipt)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_advance_info_receipt));

            /* Send result */
            return (ARStatus)fun(terminalNo, taxid, string2UTF8Ptr(customerName), advanceAmount);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_collection_info_receipt([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
            [MarshalAs(UnmanagedType.LPStr)] String subscriber_id,
             [MarshalAs(UnmanagedType.LPStr)] String bill_no, double amount, IntPtr company_name, IntPtr bill_date);

        /// <summary>
        /// The date is copied into a 12-byte FISCAL_REPORT_DATE block and passed by pointer. That
        /// block is freed right after the native call, whatever status comes back.
        /// </summary>
        public ARStatus collectionInfoReceipt(String subscriberId, String billNo, double amount, String companyName, BillDate date)
        {
            ARStatus result;
            FISCAL_REPORT_DATE fiscal_report_date = new FISCAL_REPORT_DATE();
            fiscal_report_date.day = date.day;
            fiscal_report_date.month = date.month;
            fiscal_report_date.year = date.year;

            /* Create a managed memory buffer for fiscal_report_date */
            IntPtr fiscal_report_date_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(fiscal_report_date));
            Marshal.StructureToPtr(fiscal_report_date, fiscal_report_date_ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_collection_info_receipt");
            AR_collection_info_receipt fun =
                (AR_collection_info_receipt)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_collection_info_receipt));

            result = (ARStatus)fun(terminalNo, subscriberId, billNo, amount, string2UTF8Ptr(companyName), fiscal_report_date_ptr);

            Marshal.FreeHGlobal(fiscal_report_date_ptr);

            /* Send result */
            return result;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_receipt_product_items([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid);

        /// <summary>
        /// Sends only the receipt id to AR_print_receipt_product_items and returns its status.
        /// </summary>
        public ARStatus printProductItems(int receiptID)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_receipt_product_items");
            AR_print_receipt_product_items fun =
                (AR_print_receipt_product_items)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_receipt_product_items));

            /* Send result */
            return (ARStatus)fun(terminalNo, receiptID);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_receipt_product_items_with_discount([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptid, int discount_type, double discount_value);
        /// <summary>
        /// With defaults, it sends NoDiscount as an int and 0.0 as the value, so a call with just a
        /// receipt id passes no discount figure.
        /// </summary>
        public ARStatus printProductItemsWithDiscount(int receiptID, DiscountType discountType = DiscountType.NoDiscount, double discountValue = 0.0)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_receipt_product_items_with_discount");
            AR_print_receipt_product_items_with_discount fun =
                (AR_print_receipt_product_items_with_discount)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_receipt_product_items_with_discount));

            /* Send result */
            return (ARStatus)fun(terminalNo, receiptID, (int)discountType, discountValue);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_payment_item([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
            IntPtr descr, PaymentType ptype, double amount, CurrencyID cid, int receiptid);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_payment_item([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
            IntPtr descr, PaymentType ptype, double amount, CurrencyID cid, int receiptid, int operator_id);

        /// <summary>
        /// Uses the same CS_AR_payment_item export as paymentItem, but fixes the payment type to
        /// FOOD_CARD and sends a FoodCardOperatorId as an int. Unless given, amount is 0.0 and the
        /// operator id is SHOW_FOOD_OPERATOR_LIST.
        /// </summary>
        public ARStatus paymentItemFoodCard(String descr, CurrencyID currencyId, int receiptId,
            double amount = 0.0, FoodCardOperatorId operatorId = FoodCardOperatorId.SHOW_FOOD_OPERATOR_LIST)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("CS_AR_payment_item");
            CS_AR_payment_item fun =
                (CS_AR_payment_item)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_payment_item));

            /* Send result */
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(descr), PaymentType.FOOD_CARD, amount,
                                  currencyId, receiptId, (int)operatorId);
        }

        /// <summary>
        /// General payment entry. ptype and the BankOperatorId cast to int go to
        /// CS_AR_payment_item, and amount defaults to 0.0.
        /// </summary>
        public ARStatus paymentItem(String descr, PaymentType ptype,
            CurrencyID currencyId, int receiptId,
            double amount = 0.0, BankOperatorId operatorId = BankOperatorId.SHOW_BANK_OPERATOR_LIST)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("CS_AR_payment_item");
            CS_AR_payment_item fun =
                (CS_AR_payment_item)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_payment_item));

            /* Send result */
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(descr), ptype, amount,
                                  currencyId, receiptId, (int)operatorId);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_payment_item_detailed([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr descr, PaymentType ptype,
                                             double amount, CurrencyID cid, int receiptid, IntPtr payment_details, int operator_id);

        /// <summary>
        /// Like paymentItem, but native code also fills a PAYMENT_DETAILS block. On success its
        /// fields are copied into details; on failure the block is freed and details keeps its
        /// previous contents.
        /// </summary>
        public ARStatus paymentItemDetailed(String descr, PaymentType ptype,
            CurrencyID currencyId, int receiptId, ref PaymentDetails details,
            double amount = 0.0, BankOperatorId operatorId = BankOperatorId.SHOW_BANK_OPERATOR_LIST)
        {
            ARStatus result;
            PAYMENT_DETAILS buffer = new PAYMENT_DETAILS();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("CS_AR_payment_item_detailed");
            CS_AR_payment_item_detailed fun =
                (CS_AR_payment_item_detailed)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_payment_item_detailed));

          
            result = (ARStatus)fun(terminalNo, string2UTF8Ptr(descr), ptype, amount,
                                  currencyId, receiptId, ptr, (int)operatorId);


            if (result != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return result;
            }

            buffer = (PAYMENT_DETAILS)Marshal.PtrToStructure(ptr, typeof(PAYMENT_DETAILS));

            // Only a native value of exactly 1 counts as completed; any other value gives false.
            details.is_payment_completed = buffer.is_payment_completed == 1;
            // Money fields are hundredths converted with 100F, so change 250 becomes 2.5. Receipt
            // and Z numbers, date, time and item_count are copied unscaled.
            details.change               = buffer.change / 100F;
            details.date                 = buffer.date;
            details.time                 = buffer.time;
            details.timestamp            = buffer.timestamp;
            details.receipt_no           = buffer.receipt_no;
            details.z_no                 = buffer.z_no;
            details.receipt_id           = buffer.receipt_id;
            details.total_vat            = buffer.total_vat / 100F;
            details.net_total            = buffer.net_total / 100F;
            details.payment_cash         = buffer.payment_cash / 100F;
            details.payment_ccard        = buffer.payment_ccard / 100F;
            details.payment_credit       = buffer.payment_credit / 100F;
            details.payment_currency     = buffer.payment_currency / 100F;
            details.item_count           = buffer.item_count;

            Marshal.FreeHGlobal(ptr);

            return result;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_receipt_void([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Carries no receipt id, only the terminal number, to AR_print_receipt_void.
        /// </summary>
        public ARStatus printReceiptVoid()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_receipt_void");
            AR_print_receipt_void fun =
                (AR_print_receipt_void)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_receipt_void));

            /* Send result */
            return (ARStatus)fun(terminalNo);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_receipt_subtotal([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
            int receipt_id, ref double rest_amount, SubtotalType type);

        /// <summary>
        /// Native code writes the remaining amount into restAmount through the ref double. The
        /// default SubtotalType.OnlyRead is sent unless a type is given.
        /// </summary>
        public ARStatus receiptSubtotal(int receiptID, ref double restAmount, SubtotalType type = SubtotalType.OnlyRead)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_receipt_subtotal");
            AR_receipt_subtotal fun =
                (AR_receipt_subtotal)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_receipt_subtotal));

            /* Send result */
            return (ARStatus)fun(terminalNo, receiptID, ref restAmount, type);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_item_void([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr description, int pluid,
                 double price, int section, double qty);

        /// <summary>
        /// qty defaults to 1.0. The native argument order is description, PLU, price, section as an
        /// int, qty; the method's own parameter order differs.
        /// </summary>
        public ARStatus printVoidItemMethod(String descr, int pluid, double price, SectionID section, double qty = 1.0)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_item_void");
            AR_print_item_void fun =
                (AR_print_item_void)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_item_void));

            /* Send result */
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(descr), pluid, price, (int)section, qty);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_set_section_table([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr descr, SectionID id,
                       double price, int vat_id, double limit);

        /// <summary>
        /// Price and limit are sent as plain doubles. getSection reads them back as hundredths
        /// integers and divides by 100.
        /// </summary>
        public ARStatus setSectionTable(string descr, SectionID id, double price, int vatId, double limit)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_set_section_table");
            AR_set_section_table fun =
                (AR_set_section_table)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_set_section_table));

            /* Send result */
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(descr), id, price, vatId, limit);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_section_table([MarshalAs(UnmanagedType.LPStr)] String terminal_no, SectionID id, IntPtr table);
        /// <summary>
        /// table is filled only on success, from a SECTION_TABLE block the native call writes. On
        /// failure the block is freed and table is left unchanged.
        /// </summary>
        public ARStatus getSection(SectionID sectionid, ref Section table)
        {
            ARStatus result;
            SECTION_TABLE buffer = new SECTION_TABLE();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("CS_AR_get_section_table");
            CS_AR_get_section_table fun =
                (CS_AR_get_section_table)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_section_table));

           

            result = (ARStatus)fun(terminalNo, sectionid, ptr);
            

            if (result != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return result;
            }

            buffer = (SECTION_TABLE)Marshal.PtrToStructure(ptr, typeof(SECTION_TABLE));

            table.sectionId = buffer.sectionId;
            table.descr = System.Text.Encoding.UTF8.GetString(buffer.descr);
            table.price = Convert.ToDouble (buffer.price )/ 100;
            table.vatId = buffer.vatId;
            table.limit = Convert.ToDouble (buffer.limit )/ 100;
            Marshal.FreeHGlobal(ptr);

            return result;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_set_plu_entry([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr descr,
                               int plu, double price, SectionID section,
                               IntPtr unit, IntPtr barcode);

        /// <summary>
        /// Three strings go through string2UTF8Ptr: description, unit and barcode. The price is a
        /// double and the section the SectionID value.
        /// </summary>
        public ARStatus setPLU(string descr, int plu, double price, SectionID section, string unit, string barcode)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_set_plu_entry");
            AR_set_plu_entry fun =
                (AR_set_plu_entry)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_set_plu_entry));

            /* Send result */
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(descr), plu, price, section,
                                        string2UTF8Ptr(unit), string2UTF8Ptr(barcode));
        }

 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_plu_entry([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int plu_id, IntPtr table);

        // get_plu
        public ARStatus getPLU(int pluId, ref Plu plu)
        {
            // plu is filled only on success. Text fields are decoded whole from their fixed arrays
            // (16, 16 and 4 bytes), so padding zeros remain in the strings.
            ARStatus result;
            PLU_TABLE buffer = new PLU_TABLE();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("CS_AR_get_plu_entry");
            CS_AR_get_plu_entry fun =
                (CS_AR_get_plu_entry)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_plu_entry));


            result = (ARStatus)fun(terminalNo, pluId, ptr);

            if (result != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return result;
            }

            buffer = (PLU_TABLE)Marshal.PtrToStructure(ptr, typeof(PLU_TABLE));
            plu.descr   = System.Text.Encoding.UTF8.GetString(buffer.descr);
            plu.barcode = System.Text.Encoding.UTF8.GetString(buffer.barcode);
            plu.unit    = System.Text.Encoding.UTF8.GetString(buffer.unit);
            // Price in hundredths: 2599 becomes 25.99.
            plu.price   = Convert.ToDouble(buffer.price) / 100;
            plu.section = buffer.section;
            plu.plu     = buffer.plu;

            Marshal.FreeHGlobal(ptr);

            return result;
        }


[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_plu_entries([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                             int begin_plu_id, IntPtr plus_table);
        /// <summary>
        /// Reads one page of up to 30 PLU entries starting at beginPlu, together with the count the
        /// native side reports. On failure, table is left as it was.
        /// </summary>
        public ARStatus getPlusTable(int beginPlu, ref PlusTable table)
        {
            ARStatus result;
            PLUS_TABLE buffer = new PLUS_TABLE();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("CS_AR_get_plu_entries");
            CS_AR_get_plu_entries fun =
                (CS_AR_get_plu_entries)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_plu_entries));

            result = (ARStatus)fun(terminalNo, beginPlu, ptr);

            if (result != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return result;
            }

            buffer = (PLUS_TABLE)Marshal.PtrToStructure(ptr, typeof(PLUS_TABLE));
            table.plu_count = buffer.plu_count;

            // Always 30 slots, the size of PLUS_TABLE.table. Slots past plu_count stay as new Plu
            // objects.
            table.plu = new Plu[30];
            for (int k = 0; k < 30; k++)
            {
                table.plu[k] = new Plu();
            }
            // Relies on native plu_count being at most 30, since both the source and target arrays
            // hold 30 entries.
            for (int i = 0; i < buffer.plu_count; i++)
            {
                table.plu[i].descr = System.Text.Encoding.UTF8.GetString(buffer.table[i].descr);
                table.plu[i].plu = buffer.table[i].plu;
                // The price is divided as a float: 2599 becomes about 25.99, with float precision.
                table.plu[i].price = (float)buffer.table[i].price / 100;
                table.plu[i].section = buffer.table[i].section;
                table.plu[i].unit = System.Text.Encoding.UTF8.GetString(buffer.table[i].unit);
                table.plu[i].barcode = System.Text.Encoding.UTF8.GetString(buffer.table[i].barcode);

            }
            Marshal.FreeHGlobal(ptr);

            return result;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_add_plu_entry_to_cache([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptID,
                                            IntPtr descr, int plu, double price,
                                             int id, IntPtr unit, IntPtr barcode);

        /// <summary>
        /// Adds one PLU to the native cache for receiptID. setPluEntries and clearPluCache take the
        /// same id. The description, unit and barcode are sent as UTF-8 pointers.
        /// </summary>
        public ARStatus addPluEntry2Cache(int receiptID, Plu plu)
        {
            ARStatus ret = ARStatus.Success;

            IntPtr pfunc = library.GetProcAddress("CS_AR_add_plu_entry_to_cache");
            CS_AR_add_plu_entry_to_cache fun =
                (CS_AR_add_plu_entry_to_cache)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_add_plu_entry_to_cache));

            ret = (ARStatus)fun(terminalNo, receiptID, string2UTF8Ptr(plu.descr), plu.plu,
                plu.price, plu.section, string2UTF8Ptr(plu.unit), string2UTF8Ptr(plu.barcode));

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_set_plu_entries([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptID);

        /// <summary>
        /// Calls AR_set_plu_entries with the same receipt id that addPluEntry2Cache used.
        /// </summary>
        public ARStatus setPluEntries(int receiptID)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_set_plu_entries");
            AR_set_plu_entries fun =
                (AR_set_plu_entries)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_set_plu_entries));

            /* Send result */
            return (ARStatus)fun(terminalNo, receiptID);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_clear_plu_cache([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receiptID);

        /// <summary>
        /// Calls AR_clear_plu_cache for receiptID and returns its status.
        /// </summary>
        public ARStatus clearPluCache(int receiptID)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_clear_plu_cache");
            AR_clear_plu_cache fun =
                (AR_clear_plu_cache)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_clear_plu_cache));

            /* Send result */
            return (ARStatus)fun(terminalNo, receiptID);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_sections_table([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr table);

        /// <summary>
        /// Reads all sections in one call into an 8-slot result. section_count is copied before the
        /// slots, and only that many are filled.
        /// </summary>
        public ARStatus getSectionsTable(ref SectionsTable table)
        {
            ARStatus ret = ARStatus.Success;

            SECTIONS_TABLE buffer = new SECTIONS_TABLE();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("CS_AR_get_sections_table");
            CS_AR_get_sections_table fun =
                (CS_AR_get_sections_table)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_sections_table));

            ret = (ARStatus)fun(terminalNo, ptr);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ret;
            }

            /* Retrieve the data */
            buffer = (SECTIONS_TABLE)Marshal.PtrToStructure(ptr, typeof(SECTIONS_TABLE));
            table.section_count = buffer.section_count;
            // Eight slots, matching SECTIONS_TABLE's 8 entries. Slots at or beyond section_count
            // remain as new, empty Section objects.
            table.section = new Section[8];
            for (int i = 0; i < 8; i++)
                table.section[i] = new Section();
            for (int i = 0; i < buffer.section_count; i++)
            {
                table.section[i].descr = System.Text.Encoding.UTF8.GetString(buffer.table[i].descr);
                table.section[i].sectionId = buffer.table[i].sectionId;
                // Price and limit are in hundredths, divided as floats; a limit of 100000 becomes
                // 1000.
                table.section[i].price = (float)buffer.table[i].price / 100;
                table.section[i].vatId = buffer.table[i].vatId;
                table.section[i].limit = (float)buffer.table[i].limit / 100;
            }
            Marshal.FreeHGlobal(ptr);

            return ret;
        }


        /// <summary>
        /// Lets callers foreach over the instance directly. It yields what queryAllCurrencyTable
        /// last stored and nothing before the first query.
        /// </summary>
        public IEnumerator<CurrencyTable> GetEnumerator()
        {
            foreach (var table in currencyList)
            {
                yield return table;
            }
        }

        /// <summary>
        /// Holds the currencies found by the last queryAllCurrencyTable call. Each query clears it
        /// first.
        /// </summary>
        private List<CurrencyTable> currencyList = new List<CurrencyTable>();
        /// <summary>
        /// Queries currency ids 1 through 7 in ascending order; id 0 is never asked for. Ids whose
        /// query fails are skipped silently, so the list holds only successful reads, possibly
        /// none.
        /// </summary>
        public void queryAllCurrencyTable()
        {
            currencyList.Clear();
            ARStatus status;
            CurrencyTable table = new CurrencyTable();
            for (int i = 1; i < MAX_CURRENCY_COUNT; i++)
            {
                status = getCurrencyTable((CurrencyID)i, ref table);
                if (status != ARStatus.Success)
                    continue;
                currencyList.Add(table);
                // Starts a new CurrencyTable after each successful add, so the next query writes
                // into a fresh instance rather than the one just stored.
                table = new CurrencyTable();
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_set_currency_table([MarshalAs(UnmanagedType.LPStr)] String terminal_no, CurrencyID id, IntPtr descr, double rate);

        /// <summary>
        /// The description is sent as UTF-8 and rate as an unscaled double. getCurrencyTable reads
        /// rates back in ten-thousandths.
        /// </summary>
        public ARStatus setCurrencyTable(CurrencyID id, string descr, double rate)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_set_currency_table");
            AR_set_currency_table fun =
                (AR_set_currency_table)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_set_currency_table));

            /* Send result */
            return (ARStatus)fun(terminalNo, id, string2UTF8Ptr(descr), rate);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_currency_table([MarshalAs(UnmanagedType.LPStr)] String terminal_no, CurrencyID id, IntPtr table);

        /// <summary>
        /// table is filled only on success. currencyId is cast from the native int, descr is
        /// decoded from the 32-byte field, and rate is rescaled.
        /// </summary>
        public ARStatus getCurrencyTable(CurrencyID currencyid, ref CurrencyTable table)
        {
            ARStatus ret = ARStatus.Success;

            CURRENCY_TABLE buffer = new CURRENCY_TABLE();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("CS_AR_get_currency_table");
            CS_AR_get_currency_table fun =
                (CS_AR_get_currency_table)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_currency_table));

            ret = (ARStatus)fun(terminalNo, currencyid, ptr);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ret;
            }

            /* Retrieve the data */
            buffer = (CURRENCY_TABLE)Marshal.PtrToStructure(ptr, typeof(CURRENCY_TABLE));

            table.currencyId = (CurrencyID)buffer.id;
            table.descr = Encoding.UTF8.GetString(buffer.descr);

            // Division by 10000: a stored 345678 reads back as 34.5678.
            table.rate = Convert.ToDouble(buffer.rate) / 10000;

            Marshal.FreeHGlobal(ptr);

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_set_vat_table([MarshalAs(UnmanagedType.LPStr)] String terminal_no, VatID id, double vatRate);

        /// <summary>
        /// Sends the VAT id and a double rate. getVATsTable reads rates back as hundredths.
        /// </summary>
        public ARStatus setVATTable(VatID id, double rate)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_set_vat_table");
            AR_set_vat_table fun =
                (AR_set_vat_table)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_set_vat_table));

            /* Send result */
            return (ARStatus)fun(terminalNo, id, rate);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_vat_rate([MarshalAs(UnmanagedType.LPStr)] String terminal_no, VatID id, ref double vatRate);

        /// <summary>
        /// The result reaches the caller through the ref double that AR_get_vat_rate writes. The
        /// status is returned as is.
        /// </summary>
        public ARStatus getVATRate(VatID id, ref double rate)
        {
            ARStatus result;
            EX_VAT_TABLE buffer = new EX_VAT_TABLE();
            buffer.vatID = (int)id;

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false);

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_vat_rate");
            AR_get_vat_rate fun =
                (AR_get_vat_rate)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_vat_rate));

            result = (ARStatus)fun(terminalNo, id, ref rate);

            Marshal.FreeHGlobal(ptr);

            return result;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_vats_table([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr table);

        /// <summary>
        /// Reads every VAT entry in one call into an 8-slot result. On failure the block is freed
        /// and table is untouched.
        /// </summary>
        public ARStatus getVATsTable(ref VatsTable table)
        {
            ARStatus result;
            VATS_TABLE buffer = new VATS_TABLE();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false);

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("CS_AR_get_vats_table");
            CS_AR_get_vats_table fun =
                (CS_AR_get_vats_table)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_vats_table));

            result = (ARStatus)fun(terminalNo, ptr);

            if (result != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return result;
            }

            buffer = (VATS_TABLE)Marshal.PtrToStructure(ptr, typeof(VATS_TABLE));
            table.vat_count = buffer.vat_count;

            // Eight slots, matching VATS_TABLE's 8 entries. Entries past vat_count stay as new
            // VatTable objects.
            table.vat = new VatTable[8];
            for (int i = 0; i < 8; i++)
                table.vat[i] = new VatTable();
            for (int i = 0; i < buffer.vat_count; i++)
            {
                // Rates are hundredths divided by 100F: 800 gives 8 and 1800 gives 18.
                table.vat[i].vatRate = buffer.table[i].vat_rate / 100F;
                table.vat[i].vatId = buffer.table[i].vat_id;
            }

            Marshal.FreeHGlobal(ptr);

            return result;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_start_service();

        /// <summary>
        /// Static, takes no terminal number, and returns AR_start_service's result as ARStatus.
        /// </summary>
        public static ARStatus startService()
        {
        
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_start_service");
            AR_start_service fun =
                (AR_start_service)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_start_service));

            /* Send result */
            return (ARStatus) fun();
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_is_device_paired([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Static form for any terminal. It is true only when the native result is exactly 1; any
        /// other value, including errors, gives false.
        /// </summary>
        public static bool isDevicePaired(string terminalNo)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_is_device_paired");
            AR_is_device_paired fun =
                (AR_is_device_paired)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_is_device_paired));

            /* Send result */
            return fun(terminalNo) == 1;
        }

        /// <summary>
        /// Same test for this instance's terminal: true only for a native result of 1.
        /// </summary>
        public bool isDevicePaired()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_is_device_paired");
            AR_is_device_paired fun =
                (AR_is_device_paired)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_is_device_paired));

            /* Send result */
            return fun(terminalNo) == 1;
        }

        /// <summary>
        /// Polls once a second until the terminal reports paired. secs counts checks: 90 allows up
        /// to 90, 3 allows 3, and 0 or 1 still make one check. -1, or any value below it, waits
        /// indefinitely.
        /// </summary>
        public ARStatus waitForDevicePaired(int secs = 90)
        {
            int try_count = 0;
            // Values below -1 are folded into -1, so a negative timeout such as -5 also waits
            // without limit.
            secs = secs < -1 ? -1 : secs;

            do
            {
                // The sleep comes before the first check, so even an already paired device returns
                // Success only after about one second.
                System.Threading.Thread.Sleep(1000);

                if (isDevicePaired())
                    return ARStatus.Success;

                // try_count starts at 0 and is incremented before printing, so the messages read
                // 1, 2, 3 and so on for each failed check.
                Console.WriteLine("[{0}. try] waiting for device to be paired\n", ++try_count);

            } while (secs == -1 || --secs > 0);
            return ARStatus.AR_ERROR_DEVICE_NOT_PAIRED;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_device_status([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Casts the native int straight to DeviceStatus for this terminal. The monitoring
        /// callbacks also shift status values above 255 before casting; this call does not.
        /// </summary>
        public DeviceStatus getDeviceStatus()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_device_status");
            AR_get_device_status fun =
                (AR_get_device_status)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_device_status));

            /* Send result */
            return (DeviceStatus)fun(terminalNo);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_disable_section_vat_cache();

        /// <summary>
        /// Sends no terminal number, so the call is not tied to this instance's register.
        /// </summary>
        public ARStatus disableSectionVatCache()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_disable_section_vat_cache");
            AR_disable_section_vat_cache fun =
                (AR_disable_section_vat_cache)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_disable_section_vat_cache));

            /* Send result */
            return (ARStatus)fun();
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_set_cashier([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int id, IntPtr description,
                             String password, CashierStatus status);

        /// <summary>
        /// CashierID is sent as its int value. The description goes as UTF-8, while password is
        /// passed as a managed string with the delegate's default string marshaling.
        /// </summary>
        public ARStatus setCashier(CashierID id, string description, string password, CashierStatus status)
        {
            ARStatus result;


            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_set_cashier");
            AR_set_cashier fun =
                (AR_set_cashier)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_set_cashier));

            /* Send result */
            result = (ARStatus)fun(terminalNo, (int)id, string2UTF8Ptr(description), password, status);

            return result;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_cashier([MarshalAs(UnmanagedType.LPStr)] String terminal_no, CashierID id, IntPtr cashier);

        /// <summary>
        /// cashier is filled only on success. The 32-byte name and 4-byte password are decoded as
        /// UTF-8, keeping any trailing zero bytes as characters.
        /// </summary>
        public ARStatus getCashier(CashierID id, ref CashierInfo cashier)
        {
            ARStatus result;
            CASHIER_INFO buffer = new CASHIER_INFO();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_cashier");
            AR_get_cashier fun =
                (AR_get_cashier)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_cashier));

            result = (ARStatus)fun(terminalNo, id, ptr);

            if (result != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return result;
            }

            buffer = (CASHIER_INFO)Marshal.PtrToStructure(ptr, typeof(CASHIER_INFO));
            cashier.descr = Encoding.UTF8.GetString(buffer.descr);
            cashier.id = buffer.id;
            cashier.password = Encoding.UTF8.GetString(buffer.password);
            cashier.status = buffer.status;
            Marshal.FreeHGlobal(ptr);

            return result;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_active_cashier([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr cashier);

        /// <summary>
        /// Same copy-back as getCashier, but native code chooses the cashier, so no id is sent.
        /// </summary>
        public ARStatus getActiveCashier(ref CashierInfo cashier)
        {
            ARStatus result;
            CASHIER_INFO buffer = new CASHIER_INFO();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_active_cashier");
            AR_get_active_cashier fun =
                (AR_get_active_cashier)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_active_cashier));
            result = (ARStatus)fun(terminalNo, ptr);

            if (result != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return result;
            }

            buffer = (CASHIER_INFO)Marshal.PtrToStructure(ptr, typeof(CASHIER_INFO));
            cashier.descr = Encoding.UTF8.GetString(buffer.descr);
            cashier.id = buffer.id;
            cashier.password = Encoding.UTF8.GetString(buffer.password);
            cashier.status = buffer.status;
            Marshal.FreeHGlobal(ptr);
            return result;

        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_login_cashier([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int id, String password);

        /// <summary>
        /// Unlike getCashier and setCashier, this takes a plain int id. The password string goes
        /// with default marshaling.
        /// </summary>
        public ARStatus loginCashier(int id, String password)
        {
            ARStatus result;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_login_cashier");
            AR_login_cashier fun =
                (AR_login_cashier)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_login_cashier));

            /* Send result */
            result = (ARStatus)fun(terminalNo, id, password);

            return result;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_login_admin([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int password);

        /// <summary>
        /// The admin password is sent as an int, not a string.
        /// </summary>
        public ARStatus loginAdmin(int password)
        {
            ARStatus result;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_login_admin");
            AR_login_admin fun =
                (AR_login_admin)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_login_admin));

            /* Send result */
            result = (ARStatus)fun(terminalNo, password);

            return result;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_header_line([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int line_no, IntPtr header);

        /// <summary>
        /// header is filled only on success, with line number, style and the 32-byte text decoded
        /// as UTF-8.
        /// </summary>
        public ARStatus getHeaderLine(int lineNo, ref HeaderInfo header)
        {
            ARStatus result;
            HEADER_INFO buffer = new HEADER_INFO();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_header_line");
            AR_get_header_line fun =
                (AR_get_header_line)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_header_line));

            result = (ARStatus)fun(terminalNo, lineNo, ptr);

            if (result != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return result;
            }

            buffer = (HEADER_INFO)Marshal.PtrToStructure(ptr, typeof(HEADER_INFO));

            header.lineNo = buffer.lineNo;
            header.style = buffer.style;
            header.descr = Encoding.UTF8.GetString(buffer.descr);

            Marshal.FreeHGlobal(ptr);

            return result;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_set_header_line([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int line_no, IntPtr descr, HeaderStyle style);

        /// <summary>
        /// Text goes as UTF-8 with the line number and the HeaderStyle value.
        /// </summary>
        public ARStatus setHeaderLine(int lineNo, String descr, HeaderStyle style)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_set_header_line");
            AR_set_header_line fun =
                (AR_set_header_line)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_set_header_line));

            /* Send result */
            return (ARStatus)fun(terminalNo, lineNo, string2UTF8Ptr(descr), style);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_main_lcd_text([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                              IntPtr title, IntPtr text, LcdInfoMode mode);

        /// <summary>
        /// Title and text are each copied to separate UTF-8 blocks; mode is sent as the LcdInfoMode
        /// value.
        /// </summary>
        public ARStatus printMainLcdText(String title, String text, LcdInfoMode mode)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_main_lcd_text");
            AR_print_main_lcd_text fun =
                (AR_print_main_lcd_text)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_main_lcd_text));

            /* Send result */
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(title), string2UTF8Ptr(text), mode);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_customer_lcd_text([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr text);

        /// <summary>
        /// Sends one UTF-8 text for the customer display of this terminal.
        /// </summary>
        public ARStatus printCustomerLcdText(String text)
        {

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_customer_lcd_text");
            AR_print_customer_lcd_text fun =
                (AR_print_customer_lcd_text)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_customer_lcd_text));

            /* Send result */
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(text));
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_close_lcd_info_screen([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Calls AR_close_lcd_info_screen with only the terminal number.
        /// </summary>
        public ARStatus closeLcdInfoScreen()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_close_lcd_info_screen");
            AR_close_lcd_info_screen fun =
                (AR_close_lcd_info_screen)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_close_lcd_info_screen));

            /* Send result */
            return (ARStatus)fun(terminalNo);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_feed_printer_paper([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int line_feed_count);

        /// <summary>
        /// Sends the line count unchanged. No range check is made here, so the native side decides
        /// what counts are accepted.
        /// </summary>
        public ARStatus feedPrinterPaper(int lineFeedCount)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_feed_printer_paper");
            AR_feed_printer_paper fun =
                (AR_feed_printer_paper)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_feed_printer_paper));

            /* Send result */
            return (ARStatus)fun(terminalNo, lineFeedCount);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_open_drawer([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Calls AR_open_drawer with only the terminal number and returns its status.
        /// </summary>
        public ARStatus openDrawer()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_open_drawer");
            AR_open_drawer fun =
                (AR_open_drawer)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_open_drawer));

            /* Send result */
            return (ARStatus)fun(terminalNo);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_bank_batch_close([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Calls AR_bank_batch_close for this terminal and returns its status.
        /// </summary>
        public ARStatus bankBatchClose()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_bank_batch_close");
            AR_bank_batch_close fun =
                (AR_bank_batch_close)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_bank_batch_close));

            /* Send result */
            return (ARStatus)fun(terminalNo);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_set_payment_timeout(uint timeout);

        /// <summary>
        /// Takes no terminal number; the timeout goes as an unsigned int. getPaymentTimeout reads
        /// the setting back.
        /// </summary>
        public ARStatus setPaymentTimeout(uint timeout)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_set_payment_timeout");
            AR_set_payment_timeout fun =
                (AR_set_payment_timeout)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_set_payment_timeout));

            /* Send result */
            return (ARStatus)fun(timeout);
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_payment_timeout();

        /// <summary>
        /// Returns the native int as is, not as an ARStatus.
        /// </summary>
        public int getPaymentTimeout()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_payment_timeout");
            AR_get_payment_timeout fun =
                (AR_get_payment_timeout)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_payment_timeout));

            /* Send result */
            return fun();
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_program_merchant_logo([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr logo_bmp_path, int status, int location);

        /// <summary>
        /// The bitmap path goes as a UTF-8 string. The LogoStatus and LogoLocation enums are sent
        /// as ints.
        /// </summary>
        public ARStatus programMerchantLogo(String logoBmpPath, LogoStatus status, LogoLocation location)
        {
            ARStatus ret = ARStatus.Success;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_program_merchant_logo");
            AR_program_merchant_logo fun =
                (AR_program_merchant_logo)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_program_merchant_logo));

            ret = (ARStatus)fun(terminalNo, string2UTF8Ptr(logoBmpPath), (int)status, (int)location);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_receipt_limit([MarshalAs(UnmanagedType.LPStr)] String terminal_no, ref double limit);

        /// <summary>
        /// Native code writes the limit into the ref double directly, with no scaling here.
        /// </summary>
        public ARStatus getReceiptLimit(ref double limit)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_receipt_limit");
            AR_get_receipt_limit fun =
                (AR_get_receipt_limit)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_receipt_limit));

            /* Send result */
            return (ARStatus)fun(terminalNo, ref limit);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_set_receipt_limit([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int limit);

        /// <summary>
        /// Converts to hundredths before sending: 150.75 becomes 15075. The int cast truncates
        /// toward zero, so 0.999 gives 99, and any double rounding error in limit * 100 can lose
        /// one unit.
        /// </summary>
        public ARStatus setReceiptLimit(double limit)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("CS_AR_set_receipt_limit");
            CS_AR_set_receipt_limit fun =
                (CS_AR_set_receipt_limit)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_set_receipt_limit));

            /* Send result */
            return (ARStatus)fun(terminalNo, (int)(limit * 100));
        }

        /// <summary>
        /// Chooses which native export __getDailyData calls: current-day totals, or a past day
        /// picked by Z number.
        /// </summary>
        internal enum DailyDataType
        {
            Current,
            Old
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_old_daily_fiscal_data([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
            int z_no, IntPtr result);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_current_daily_fiscal_data([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr result);

        /// <summary>
        /// Shared body for the two public daily-data getters. ZNo is sent only for Old; Current
        /// ignores it. Apart from the arrays, result is filled only on success.
        /// </summary>
        internal ARStatus __getDailyData(DailyDataType type, ref DailyData result, int ZNo = 0)
        {
            ARStatus ret = ARStatus.Success;
            DAILY_DATA buffer = new DAILY_DATA();

            // The arrays are allocated before the native call, so on failure result still gets
            // fresh zeroed arrays. Sizes are 12 sections, 6 currencies and 8 VAT rates.
            result.section_amount = new double[12];
            result.section_name = new String[12];
            result.section_quantity = new double[12];
            result.currency_total = new double[6];
            result.currency_name = new String[6];
            result.currency_totalinlocal = new double[6];
            result.vat_total = new double[8];
            result.vat_rate = new double[8];
            result.vat_totalvat = new double[8];

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            IntPtr pfunc;
            // Exactly one of the two exports runs. Each writes the same DAILY_DATA layout into
            // ptr.
            if (type == DailyDataType.Current)
            {
                /* Call native function */
                pfunc = library.GetProcAddress("CS_AR_get_current_daily_fiscal_data");
                CS_AR_get_current_daily_fiscal_data fun =
                    (CS_AR_get_current_daily_fiscal_data)Marshal.GetDelegateForFunctionPointer
                    (pfunc, typeof(CS_AR_get_current_daily_fiscal_data));

                ret = (ARStatus)fun(terminalNo, ptr);
            }
            else if (type == DailyDataType.Old)
            {
                /* Call native function */
                pfunc = library.GetProcAddress("CS_AR_get_old_daily_fiscal_data");
                CS_AR_get_old_daily_fiscal_data fun =
                    (CS_AR_get_old_daily_fiscal_data)Marshal.GetDelegateForFunctionPointer
                    (pfunc, typeof(CS_AR_get_old_daily_fiscal_data));

                ret = (ARStatus)fun(terminalNo, ZNo, ptr);
            }

            // On failure the block is freed and the status returned. Only the array allocations
            // above have touched result.
            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ret;
            }

            /* Retrieve the data */
            buffer = (DAILY_DATA)Marshal.PtrToStructure(ptr, typeof(DAILY_DATA));

            result.date = buffer.date;
            result.time = buffer.time;
            result.receipt_no = buffer.receipt_no;
            result.z_no = buffer.z_no;
            result.ej_no = buffer.ej_no;
            // Counts and totals in hundredths are cast to float before dividing, which keeps about
            // seven significant digits. For example, 12345 becomes 123.45.
            result.surcharge_quantity = (float)buffer.surcharge_quantity / 100;
            result.discount_quantity = (float)buffer.discount_quantity / 100;
            result.itemcancel_quantity = (float)buffer.itemcancel_quantity / 100;
            result.fiscal_receipt_num = buffer.fiscal_receipt_num;
            result.nonfiscal_receipt_num = buffer.nonfiscal_receipt_num;
            result.sale_receipt_num = buffer.sale_receipt_num;
            result.void_receipt_num = buffer.void_receipt_num;
            result.invoice_receipt_num = buffer.invoice_receipt_num;
            result.food_receipt_num = buffer.food_receipt_num;
            result.parking_receipt_num = buffer.parking_receipt_num;
            result.surcharge_total = (float)buffer.surcharge_total / 100;
            result.discount_total = (float)buffer.discount_total / 100;
            result.cash_total = (float)buffer.cash_total / 100;
            result.credit_total = (float)buffer.credit_total / 100;
            result.creditcard_total = (float)buffer.creditcard_total / 100;
            result.void_receipt_total = (float)buffer.void_receipt_total / 100;
            result.itemcancel_total = (float)buffer.itemcancel_total / 100;
            result.invoice_receipt_total = (float)buffer.invoice_receipt_total / 100;
            result.food_receipt_total = (float)buffer.food_receipt_total / 100;
            result.z_total = (float)buffer.z_total / 100;
            result.z_totalvat = (float)buffer.z_totalvat / 100;
            result.cumulative_total = (float)buffer.cumulative_total / 100;
            result.cumulative_vat = (float)buffer.cumulative_vat / 100;

            // Copies all 12 section slots whatever the device has defined. Section names are
            // copied from the nested name field.
            for (int i = 0; i < 12; i++)
            {
                result.section_amount[i] = (float)buffer.section_amount[i] / 100;
                result.section_name[i] = buffer.section_name[i].name;
                result.section_quantity[i] = (float)buffer.section_quantity[i] / 100;
            }
            // Currency totals use ten-thousandths, unlike the other amounts: 1500000 becomes 150.
            for (int i = 0; i < 6; i++)
            {
                result.currency_total[i] = (float)buffer.currency_total[i] / 10000;
                result.currency_name[i] = buffer.currency_name[i].name;
                result.currency_totalinlocal[i] = (float)buffer.currency_totalinlocal[i] / 10000;
            }

            // VAT totals, rates and VAT amounts are all hundredths; a rate of 1800 becomes 18.
            for (int i = 0; i < 8; i++)
            {
                result.vat_total[i] = (float)buffer.vat_total[i] / 100;
                result.vat_rate[i] = (float)buffer.vat_rate[i] / 100;
                result.vat_totalvat[i] = (float)buffer.vat_totalvat[i] / 100;
            }

            Marshal.FreeHGlobal(ptr);

            return ret;
        }

        /// <summary>
        /// Reads the stored daily data of the Z report numbered ZNo.
        /// </summary>
        public ARStatus getOldDailyFiscalData(int ZNo, ref DailyData result)
        {
            return __getDailyData(DailyDataType.Old, ref result, ZNo);
        }

        /// <summary>
        /// Reads the running totals of the current day; no Z number is involved.
        /// </summary>
        public ARStatus getCurrentDailyFiscalData(ref DailyData result)
        {
            return __getDailyData(DailyDataType.Current, ref result);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_fiscal_report([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int z_no, IntPtr result);

        /// <summary>
        /// OldDailyResult is marshaled directly as the native layout. Its fields are copied one by
        /// one with no rescaling, unlike DailyData. result changes only on success.
        /// </summary>
        public ARStatus getFiscalReport(int ZNo, ref OldDailyResult result)
        {
            ARStatus ret;
            OldDailyResult buffer = new OldDailyResult();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_get_fiscal_report");
            AR_get_fiscal_report fun =
                (AR_get_fiscal_report)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_fiscal_report));

            ret = (ARStatus)fun(terminalNo, ZNo, ptr);
            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ret;
            }

            buffer = (OldDailyResult)Marshal.PtrToStructure(ptr, typeof(OldDailyResult));

            result.z_index = buffer.z_index;
            result.ej_no = buffer.ej_no;
            result.date = buffer.date;
            result.time = buffer.time;
            result.z_total = buffer.z_total;
            result.z_total_vat = buffer.z_total_vat;
            result.cumulative_total = buffer.cumulative_total;
            result.cumulative_vat = buffer.cumulative_vat;

            Marshal.FreeHGlobal(ptr);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_past_fiscal_report([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Calls AR_print_past_fiscal_report with only the terminal number.
        /// </summary>
        public ARStatus printPastFiscalReport()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_past_fiscal_report");
            AR_print_past_fiscal_report fun =
                (AR_print_past_fiscal_report)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_past_fiscal_report));

            /* Send result */
            return (ARStatus)fun(terminalNo);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_fiscal_report_between_dates([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                        IntPtr start, IntPtr end);

        /// <summary>
        /// Each date is copied into its own 12-byte block. Both blocks are freed after the call,
        /// whatever the status.
        /// </summary>
        public ARStatus printPastFiscalReportBetweenDates(FiscalReportDate start, FiscalReportDate end)
        {
            ARStatus ret;
            FISCAL_REPORT_DATE buffer1 = new FISCAL_REPORT_DATE();
            FISCAL_REPORT_DATE buffer2 = new FISCAL_REPORT_DATE();

            buffer1.day = start.day;
            buffer1.month = start.month;
            buffer1.year = start.year;

            buffer2.day = end.day;
            buffer2.month = end.month;
            buffer2.year = end.year;

            /* Create a managed memory buffer for fiscal_report_date */
            IntPtr ptr1 = Marshal.AllocHGlobal(Marshal.SizeOf(buffer1));
            Marshal.StructureToPtr(buffer1, ptr1, false); //
            IntPtr ptr2 = Marshal.AllocHGlobal(Marshal.SizeOf(buffer2));
            Marshal.StructureToPtr(buffer2, ptr2, false); //
            /* Call native function */
            IntPtr pfunc =
                library.GetProcAddress("AR_print_fiscal_report_between_dates");
            AR_print_fiscal_report_between_dates fun =
                (AR_print_fiscal_report_between_dates)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_fiscal_report_between_dates));

            ret = (ARStatus)fun(terminalNo, ptr1, ptr2);

            Marshal.FreeHGlobal(ptr1);
            Marshal.FreeHGlobal(ptr2);

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_fiscal_report_between_ZNo([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                        int z_no1, int z_no2);
        /// <summary>
        /// Sends the two Z numbers as given; this code does not order or check them.
        /// </summary>
        public ARStatus printPastFiscalReportBetweenZNo(int ZNo1, int ZNo2)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_print_fiscal_report_between_ZNo");
            AR_print_fiscal_report_between_ZNo fun =
                (AR_print_fiscal_report_between_ZNo)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_fiscal_report_between_ZNo));

            return (ARStatus)fun(terminalNo, ZNo1, ZNo2);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_current_fiscal_report([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Calls AR_print_current_fiscal_report for this terminal.
        /// </summary>
        public ARStatus printCurrentFiscalReport()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_current_fiscal_report");
            AR_print_current_fiscal_report fun =
                (AR_print_current_fiscal_report)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_current_fiscal_report));

            return (ARStatus)fun(terminalNo);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_daily_Xreport([MarshalAs(UnmanagedType.LPStr)] String terminal_no);
        /// <summary>
        /// Calls AR_print_daily_Xreport for this terminal.
        /// </summary>
        public ARStatus printDailyXReport()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_daily_Xreport");
            AR_print_daily_Xreport fun =
                (AR_print_daily_Xreport)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_daily_Xreport));

            return (ARStatus)fun(terminalNo);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_Xreport_all_PLUs([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Calls AR_print_Xreport_all_PLUs with only the terminal number.
        /// </summary>
        public ARStatus printXReportAllPLUs()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_Xreport_all_PLUs");
            AR_print_Xreport_all_PLUs fun =
                (AR_print_Xreport_all_PLUs)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_Xreport_all_PLUs));

            return (ARStatus)fun(terminalNo);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_Xreport_between_PLUs([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                        int plu1, int plu2);

        /// <summary>
        /// Sends both PLU bounds as given, with no ordering check.
        /// </summary>
        public ARStatus printXReportBetweenPLUs(int plu1, int plu2)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_Xreport_between_PLUs");
            AR_print_Xreport_between_PLUs fun =
                (AR_print_Xreport_between_PLUs)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_Xreport_between_PLUs));

            return (ARStatus)fun(terminalNo, plu1, plu2);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_daily_Zreport([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Calls AR_print_daily_Zreport and returns its status.
        /// </summary>
        public ARStatus printDailyZReport()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_daily_Zreport");
            AR_print_daily_Zreport fun =
                (AR_print_daily_Zreport)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_daily_Zreport));

            return (ARStatus)fun(terminalNo);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_Zreport_all_PLUs([MarshalAs(UnmanagedType.LPStr)] String terminal_no);

        /// <summary>
        /// Calls AR_print_Zreport_all_PLUs for this terminal.
        /// </summary>
        public ARStatus printZReportAllPLUs()
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_Zreport_all_PLUs");
            AR_print_Zreport_all_PLUs fun =
                (AR_print_Zreport_all_PLUs)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_Zreport_all_PLUs));

            return (ARStatus)fun(terminalNo);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_Zreport_between_PLUs([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                        int plu1, int plu2);

        /// <summary>
        /// Sends both PLU bounds unchanged to AR_print_Zreport_between_PLUs.
        /// </summary>
        public ARStatus printZReportBetweenPLUs(int plu1, int plu2)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_Zreport_between_PLUs");
            AR_print_Zreport_between_PLUs fun =
                (AR_print_Zreport_between_PLUs)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_Zreport_between_PLUs));

            return (ARStatus)fun(terminalNo, plu1, plu2);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_EJ_detail_report([MarshalAs(UnmanagedType.LPStr)] String terminal_no, IntPtr result);

        /// <summary>
        /// Copies the first and last Z and first and last sale records (Z number, receipt number,
        /// date, time) from the native block without rescaling. result is untouched on failure.
        /// </summary>
        public ARStatus getEJDetailReport(ref EJDetailsData result)
        {
            ARStatus ret;
            EJDetailsData buffer = new EJDetailsData();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc =
                library.GetProcAddress("AR_get_EJ_detail_report");
            AR_get_EJ_detail_report fun =
                (AR_get_EJ_detail_report)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_EJ_detail_report));

            ret = (ARStatus)fun(terminalNo, ptr);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ret;
            }

            buffer = (EJDetailsData)Marshal.PtrToStructure(ptr, typeof(EJDetailsData));

            result.first_z_z_no = buffer.first_z_z_no;
            result.first_z_receipt_no = buffer.first_z_receipt_no;
            result.first_z_date = buffer.first_z_date;
            result.first_z_time = buffer.first_z_time;
            result.last_z_z_no = buffer.last_z_z_no;
            result.last_z_receipt_no = buffer.last_z_receipt_no;
            result.last_z_date = buffer.last_z_date;
            result.last_z_time = buffer.last_z_time;
            result.first_sale_z_no = buffer.first_sale_z_no;
            result.first_sale_receipt_no = buffer.first_sale_receipt_no;
            result.first_sale_date = buffer.first_sale_date;
            result.first_sale_time = buffer.first_sale_time;
            result.last_sale_z_no = buffer.last_sale_z_no;
            result.last_sale_receipt_no = buffer.last_sale_receipt_no;
            result.last_sale_date = buffer.last_sale_date;
            result.last_sale_time = buffer.last_sale_time;

            Marshal.FreeHGlobal(ptr);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_EJ_report([MarshalAs(UnmanagedType.LPStr)] String terminal_no, EJReportMode mode);

        /// <summary>
        /// Sends the EJReportMode value with the terminal number.
        /// </summary>
        public ARStatus printEJReport(EJReportMode mode)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_EJ_report");
            AR_print_EJ_report fun =
                (AR_print_EJ_report)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_EJ_report));

            /* Send result */
            return (ARStatus)fun(terminalNo, mode);
        }



        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_barcode([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                    BarcodeType type,
                                   [MarshalAs(UnmanagedType.LPStr)] String barcode);

        /// <summary>
        /// The barcode text uses the LPStr marshaler, not string2UTF8Ptr, so it goes as ANSI rather
        /// than UTF-8.
        /// </summary>
        public ARStatus printBarcode(BarcodeType type, String barcode)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_barcode");
            AR_print_barcode fun =
                (AR_print_barcode)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_barcode));

            /* Send result */
            return (ARStatus)fun(terminalNo, type, barcode);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_info_lines([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                       InfoLineLocation type, InfoLineStyle style, IntPtr text);

        /// <summary>
        /// Location and style go as enum values, and the text as a UTF-8 copy.
        /// </summary>
        public ARStatus printInfoLines(InfoLineLocation type, InfoLineStyle style, String text)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_print_info_lines");
            AR_print_info_lines fun =
                (AR_print_info_lines)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_info_lines));

            /* Send result */
            return (ARStatus)fun(terminalNo, type, style, string2UTF8Ptr(text));
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_pharmacy_item([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                          [MarshalAs(UnmanagedType.LPStr)] String tckn, double amount);

        /// <summary>
        /// The identity number uses LPStr; the amount is an unscaled double.
        /// </summary>
        public ARStatus printPharmacyItem(String tckn, double amount)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_print_pharmacy_item");
            AR_print_pharmacy_item fun =
                (AR_print_pharmacy_item)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_pharmacy_item));

            /* Send result */
            return (ARStatus)fun(terminalNo, tckn, amount);
        }


        /// <summary>
        /// Scans one byte at a time until a zero byte, copies that many bytes and decodes them as
        /// UTF-8. pntr must point at zero-terminated data; getOKCModel, getBankName and the version
        /// getters check for IntPtr.Zero before calling.
        /// </summary>
        internal String utf82string(IntPtr pntr)
        {
            int len = 0;
            // For the bytes 'A', 'B', 0, the loop stops with len 2 and the result is "AB". An
            // immediate zero byte gives an empty string.
            while (Marshal.ReadByte(pntr, len) != 0)
                ++len;
            byte[] buffer = new byte[len];
            Marshal.Copy(pntr, buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_next_EJ_line(IntPtr handle, ref IntPtr details);

        /// <summary>
        /// Reads one journal line for the cursor in handle. The cursor is copied into a 25-byte
        /// EJ_REPORT_HANDLE block, and native code returns the line through detailPtr. Repeated
        /// calls walk the range line by line.
        /// </summary>
        public ARStatus getNextEJLine(ref EJReportHandle handle, ref string details)
        {
            ARStatus ret;
            EJ_REPORT_HANDLE buffer = new EJ_REPORT_HANDLE();

            // The terminal number is encoded as ASCII for the fixed 13-byte field. Characters
            // outside ASCII become '?'.
            buffer.terminal_no =   System.Text.Encoding.ASCII.GetBytes (handle.terminal_no);
           
            buffer.beginline_no = handle.beginline_no;
            buffer.endline_no = handle.endline_no;
            buffer.mode = handle.mode;

            /* Create a managed memory buffer for function input param */
            IntPtr handlePtr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, handlePtr, false);

            IntPtr detailPtr = IntPtr.Zero;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_get_next_EJ_line");
            AR_get_next_EJ_line fun =
                (AR_get_next_EJ_line)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_next_EJ_line));

            // This export takes no terminal-number string; the terminal is carried inside the
            // handle block.
            ret = (ARStatus)fun(handlePtr, ref detailPtr);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(handlePtr);
                Marshal.FreeHGlobal(detailPtr);
                return ret;
            }

            // details changes only when native code supplied a line pointer. Otherwise it keeps
            // its old value even though the status was Success.
            if (detailPtr != IntPtr.Zero)
            {
                details = utf82string(detailPtr);
            }
            buffer = (EJ_REPORT_HANDLE)Marshal.PtrToStructure(handlePtr, typeof(EJ_REPORT_HANDLE));

            // The cursor advances by one on the managed side after each successful read:
            // beginline_no 5 becomes 6, so the next call asks for the following line.
            handle.beginline_no += 1;

            Marshal.FreeHGlobal(handlePtr);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_EJ_report_handle_between_dates([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                                         EJReportMode mode, IntPtr start, IntPtr end, ref IntPtr handle);

        /// <summary>
        /// Builds a journal cursor for a date range. Both dates are copied into 20-byte
        /// EJ_REPORT_DATE blocks, and native code returns a pointer to an EJ_REPORT_HANDLE that is
        /// copied into handle for use with getNextEJLine.
        /// </summary>
        public ARStatus getEJReportHandleBetweenDates(EJReportMode mode,
                EJReportDate start, EJReportDate end, ref EJReportHandle handle)
        {
            ARStatus ret;
            EJ_REPORT_HANDLE buffer = new EJ_REPORT_HANDLE();
            EJ_REPORT_DATE parameter1 = new EJ_REPORT_DATE();
            EJ_REPORT_DATE parameter2 = new EJ_REPORT_DATE();

            parameter1.minute = start.minute;
            parameter1.hour = start.hour;
            parameter1.day = start.day;
            parameter1.month = start.month;
            parameter1.year = start.year;

            parameter2.minute = end.minute;
            parameter2.hour = end.hour;
            parameter2.day = end.day;
            parameter2.month = end.month;
            parameter2.year = end.year;

            /* Create a managed memory buffer for function input param */
            IntPtr paramPtr1 = Marshal.AllocHGlobal(Marshal.SizeOf(parameter1));
            Marshal.StructureToPtr(parameter1, paramPtr1, false);

            IntPtr paramPtr2 = Marshal.AllocHGlobal(Marshal.SizeOf(parameter2));
            Marshal.StructureToPtr(parameter2, paramPtr2, false);

            IntPtr handlePtr = IntPtr.Zero;

            /* Call native function */
            IntPtr pfunc =
                library.GetProcAddress ("AR_get_EJ_report_handle_between_dates");
            AR_get_EJ_report_handle_between_dates fun =
                (AR_get_EJ_report_handle_between_dates)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_EJ_report_handle_between_dates));

            ret = (ARStatus)fun(terminalNo, mode, paramPtr1, paramPtr2, ref handlePtr);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(paramPtr1);
                Marshal.FreeHGlobal(paramPtr2);
                Marshal.FreeHGlobal(handlePtr);
                return ret;
            }

            // handle is only filled when native code returned a non-zero pointer. A Success with
            // no pointer leaves handle as the caller passed it.
            if (handlePtr != IntPtr.Zero)
            {
                buffer = (EJ_REPORT_HANDLE)Marshal.PtrToStructure(handlePtr, typeof(EJ_REPORT_HANDLE));

                // The 13-byte terminal field is decoded as UTF-8, so zero padding stays in the
                // string.
                handle.terminal_no = Encoding.UTF8.GetString(buffer.terminal_no);
                handle.beginline_no = buffer.beginline_no;
                handle.endline_no = buffer.endline_no;
                handle.mode = buffer.mode;
            }

            // The two date blocks are freed once the handle has been copied out.
            Marshal.FreeHGlobal(paramPtr1);
            Marshal.FreeHGlobal(paramPtr2);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_EJ_report_handle_between_Z_ReceiptNo([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                EJReportMode mode, int z_index1, int z_index2, int receipt_no_1, int receipt_no_2, ref IntPtr handle);
        /// <summary>
        /// Same cursor as getEJReportHandleBetweenDates, but bounded by Z numbers and receipt
        /// numbers, passed as plain ints in native order.
        /// </summary>
        public ARStatus getEJReportHandleBetweenZReceiptNo(EJReportMode mode, int ZNo1, int ZNo2,
                int receiptNo1, int receiptNo2, ref EJReportHandle handle)
        {
            ARStatus ret;
            EJ_REPORT_HANDLE buffer = new EJ_REPORT_HANDLE();
            IntPtr handlePtr = IntPtr.Zero;

            /* Call native function */
            IntPtr pfunc =
                library.GetProcAddress("AR_get_EJ_report_handle_between_Z_ReceiptNo");
            AR_get_EJ_report_handle_between_Z_ReceiptNo fun =
                (AR_get_EJ_report_handle_between_Z_ReceiptNo)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_EJ_report_handle_between_Z_ReceiptNo));

            ret = (ARStatus)fun(terminalNo, mode, ZNo1, ZNo2, receiptNo1, receiptNo2, ref handlePtr);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(handlePtr);
                return ret;
            }

            // As in the date variant, handle stays unchanged unless a non-zero pointer came back.
            if (handlePtr != IntPtr.Zero)
            {
                buffer = (EJ_REPORT_HANDLE)Marshal.PtrToStructure(handlePtr, typeof(EJ_REPORT_HANDLE));

                handle.terminal_no = Encoding.UTF8.GetString(buffer.terminal_no);
                handle.beginline_no = buffer.beginline_no;
                handle.endline_no = buffer.endline_no;
                handle.mode = buffer.mode;
            }

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_EJ_report_between_dates([MarshalAs(UnmanagedType.LPStr)] String terminal_no, EJReportMode mode,
                        IntPtr start, IntPtr end);
        /// <summary>
        /// Prints a date-bounded journal report directly. Both 20-byte date blocks are freed on the
        /// failure path and on the success path.
        /// </summary>
        public ARStatus printfEJReportBetweenDates(EJReportMode mode,
            EJReportDate start, EJReportDate end)
        {
            ARStatus ret;
            EJ_REPORT_DATE buffer1 = new EJ_REPORT_DATE();
            EJ_REPORT_DATE buffer2 = new EJ_REPORT_DATE();

            buffer1.minute = start.minute;
            buffer1.hour = start.hour;
            buffer1.day = start.day;
            buffer1.month = start.month;
            buffer1.year = start.year;

            buffer2.minute = end.minute;
            buffer2.hour = end.hour;
            buffer2.day = end.day;
            buffer2.month = end.month;
            buffer2.year = end.year;

            /* Create a managed memory buffer for fiscal_report_date */
            IntPtr ptr1 = Marshal.AllocHGlobal(Marshal.SizeOf(buffer1));
            Marshal.StructureToPtr(buffer1, ptr1, false);

            IntPtr ptr2 = Marshal.AllocHGlobal(Marshal.SizeOf(buffer2));
            Marshal.StructureToPtr(buffer2, ptr2, false);

            /* Call native function */
            IntPtr pfunc =
                library.GetProcAddress("AR_print_EJ_report_between_dates");
            AR_print_EJ_report_between_dates fun =
                (AR_print_EJ_report_between_dates)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_EJ_report_between_dates));

            ret = (ARStatus)fun(terminalNo, mode, ptr1, ptr2);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr1);
                Marshal.FreeHGlobal(ptr2);
                return ret;
            }

            Marshal.FreeHGlobal(ptr1);
            Marshal.FreeHGlobal(ptr2);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_print_EJ_report_between_Z_ReceiptNo([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                EJReportMode mode, int z_index1, int z_index2, int receipt_no_1, int receipt_no_2);
        /// <summary>
        /// Sends mode, both Z numbers and both receipt numbers unchanged to the native print call.
        /// </summary>
        public ARStatus printEJReportBetweenZReceiptNo(EJReportMode mode,
            int ZNo1, int ZNo2, int receiptNo1, int receiptNo2)
        {
            /* Call native function */
            IntPtr pfunc =
                library.GetProcAddress ("AR_print_EJ_report_between_Z_ReceiptNo");
            AR_print_EJ_report_between_Z_ReceiptNo fun =
                (AR_print_EJ_report_between_Z_ReceiptNo)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_print_EJ_report_between_Z_ReceiptNo));

            return (ARStatus)fun(terminalNo, mode, ZNo1, ZNo2, receiptNo1, receiptNo2);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]

        delegate int CS_AR_get_sale_receipt_details([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                                                  int receipt_id, IntPtr details);

        /// <summary>
        /// Reads a finished sale receipt by receipt id into result. Totals and payments are copied,
        /// followed by up to 60 items and 60 credit entries. result changes only on success.
        /// </summary>
        public ARStatus getSaleReceiptDetails(int receiptId, ref SaleReceiptDetails result)
        {
            ARStatus ret;
            SALE_RECEIPT_DETAILS buffer = new SALE_RECEIPT_DETAILS();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc =
                library.GetProcAddress ("CS_AR_get_sale_receipt_details");
            CS_AR_get_sale_receipt_details fun =
                (CS_AR_get_sale_receipt_details)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_sale_receipt_details));

            ret = (ARStatus)fun (terminalNo, receiptId, ptr );

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ret;
            }

            buffer = (SALE_RECEIPT_DETAILS)Marshal.PtrToStructure(ptr, typeof(SALE_RECEIPT_DETAILS));

            result.date = buffer.date;
            result.time = buffer.time;
            result.timestamp = buffer.timestamp;
            result.receipt_no = buffer.receipt_no;
            result.z_no = buffer.z_no;
            // Totals and payment amounts are hundredths divided as floats: net_total 12345 becomes
            // 123.45.
            result.total_vat = (float)buffer.total_vat / 100;
            result.net_total = (float)buffer.net_total / 100;
            result.payment_cash = (float)buffer.payment_cash / 100;
            result.payment_ccard = (float)buffer.payment_ccard / 100;
            result.payment_credit = (float)buffer.payment_credit / 100;
            result.payment_currency = (float)buffer.payment_currency / 100;
            result.item_count = buffer.item_count;

            // Always 60 item slots. Only the first item_count are filled, so item_count must not
            // exceed 60; the rest stay as new Item objects.
            result.items = new Item[60];
            for (int i = 0; i < 60; i++)
                result.items[i] = new Item();
            for (int i = 0; i < result.item_count; i++)
            {
                result.items[i].descr = Encoding.UTF8.GetString(buffer.items[i].descr);
                result.items[i].plu = buffer.items[i].plu;
                result.items[i].price = (float)buffer.items[i].price / 100;
                // Item quantities are in ten-thousandths, unlike prices: 15000 becomes 1.5, while
                // price 250 becomes 2.5.
                result.items[i].qty = (float)buffer.items[i].qty / 10000;
                result.items[i].section = buffer.items[i].section;
                result.items[i].discount = (float)buffer.items[i].discount / 100;
                result.items[i].surcharge = (float)buffer.items[i].surcharge / 100;
            }

            // Credit entries follow the same pattern: 60 slots, the first credit_item_count
            // filled, and amounts divided by 100.
            result.credit_item_count = buffer.credit_item_count;

            result.credit_items = new CreditItemDetails[60];
            for (int i = 0; i < 60; i++)
                result.credit_items[i] = new CreditItemDetails();
            for (int i = 0; i < result.credit_item_count; i++)
            {
                result.credit_items[i].descr = Encoding.UTF8.GetString(buffer.credit_items[i].descr);
                result.credit_items[i].type = buffer.credit_items[i].type;
                result.credit_items[i].operator_id = buffer.credit_items[i].operator_id;
                result.credit_items[i].amount = (float)buffer.credit_items[i].amount / 100;
            }

            Marshal.FreeHGlobal(ptr);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_sale_receipt_details_with_receipt_zno([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                       int receipt_no, int z_no, IntPtr details);
        /// <summary>
        /// Overload that finds the receipt by receipt number and Z number instead of receipt id.
        /// The conversion is identical to the other getSaleReceiptDetails.
        /// </summary>
        public ARStatus getSaleReceiptDetails(int receiptNo, int ZNo, ref SaleReceiptDetails result)
        {
            ARStatus ret;
            SALE_RECEIPT_DETAILS buffer = new SALE_RECEIPT_DETAILS();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("CS_AR_get_sale_receipt_details_with_receipt_zno");
            CS_AR_get_sale_receipt_details_with_receipt_zno fun =
                (CS_AR_get_sale_receipt_details_with_receipt_zno)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_sale_receipt_details_with_receipt_zno));

            ret = (ARStatus)fun(terminalNo, receiptNo, ZNo, ptr);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ret;
            }

            buffer = (SALE_RECEIPT_DETAILS)Marshal.PtrToStructure(ptr, typeof(SALE_RECEIPT_DETAILS));

            result.date = buffer.date;
            result.time = buffer.time;
            result.timestamp = buffer.timestamp;
            result.receipt_no = buffer.receipt_no;
            result.z_no = buffer.z_no;
            result.total_vat = (float)buffer.total_vat / 100;
            result.net_total = (float)buffer.net_total / 100;
            result.payment_cash = (float)buffer.payment_cash / 100;
            result.payment_ccard = (float)buffer.payment_ccard / 100;
            result.payment_credit = (float)buffer.payment_credit / 100;
            result.payment_currency = (float)buffer.payment_currency / 100;
            result.item_count = buffer.item_count;

            result.items = new Item[60];
            for (int i = 0; i < 60; i++)
                result.items[i] = new Item();
            for (int i = 0; i < result.item_count; i++)
            {
                result.items[i].descr = Encoding.UTF8.GetString(buffer.items[i].descr);
                result.items[i].plu = buffer.items[i].plu;
                result.items[i].price = (float)buffer.items[i].price / 100;
                result.items[i].qty = (float)buffer.items[i].qty / 10000;
                result.items[i].section = buffer.items[i].section;
                result.items[i].discount = (float)buffer.items[i].discount / 100;
                result.items[i].surcharge = (float)buffer.items[i].surcharge / 100;
            }

            result.credit_item_count = buffer.credit_item_count;

            result.credit_items = new CreditItemDetails[60];
            for (int i = 0; i < 60; i++)
                result.credit_items[i] = new CreditItemDetails();
            for (int i = 0; i < result.credit_item_count; i++)
            {
                result.credit_items[i].descr = Encoding.UTF8.GetString(buffer.credit_items[i].descr);
                result.credit_items[i].type = buffer.credit_items[i].type;
                result.credit_items[i].operator_id = buffer.credit_items[i].operator_id;
                result.credit_items[i].amount = (float)buffer.credit_items[i].amount / 100;
            }

            Marshal.FreeHGlobal(ptr);

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr AR_get_bank_name(int operator_id);

        /// <summary>
        /// Looks up a bank name by operator id; no terminal number is involved. It returns an empty
        /// string when native code gives a null pointer.
        /// </summary>
        public String getBankName(int operatorId)
        {
            String ret = "";
            IntPtr buffer = IntPtr.Zero;

            IntPtr pfunc = library.GetProcAddress("AR_get_bank_name");
            AR_get_bank_name fun =
                (AR_get_bank_name)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_bank_name));

            buffer = fun(operatorId);
            if (buffer != IntPtr.Zero)
            {
                ret = utf82string(buffer);
            }
            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_okc_software_version([MarshalAs(UnmanagedType.LPStr)] String terminal_no, ref IntPtr version);

        /// <summary>
        /// version is replaced only on Success with a non-zero pointer. Failure returns early and
        /// leaves it unchanged.
        /// </summary>
        public ARStatus getOkcSoftwareVersion(ref String version)
        {
            ARStatus ret = ARStatus.Success;
            IntPtr buffer = System.IntPtr.Zero;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_get_okc_software_version");
            AR_get_okc_software_version fun =
                (AR_get_okc_software_version)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_okc_software_version));

            ret = (ARStatus)fun(terminalNo, ref buffer);

            if (ret != ARStatus.Success)
            {
                return ret;
            }

            if (buffer != IntPtr.Zero)
            {
                version = utf82string(buffer);
            }

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_libAppExternal_version(ref IntPtr version);

        /// <summary>
        /// Driver-wide version query with no terminal number; version is left unchanged on failure
        /// or a null pointer.
        /// </summary>
        public ARStatus getLibAppExternalVersion(ref String version)
        {
            ARStatus ret = ARStatus.Success;
            IntPtr buffer = System.IntPtr.Zero;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_libAppExternal_version");
            AR_get_libAppExternal_version fun =
                (AR_get_libAppExternal_version)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_libAppExternal_version));

            ret = (ARStatus)fun(ref buffer);

            if (ret != ARStatus.Success)
            {
                return ret;
            }

            if (buffer != IntPtr.Zero)
            {
                version = utf82string(buffer);
            }

            return ret;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_libAppExternalEasy_version(ref IntPtr version);

        /// <summary>
        /// Same pattern as getLibAppExternalVersion for the AR_get_libAppExternalEasy_version
        /// export.
        /// </summary>
        public ARStatus getLibAppExternalEasyVersion(ref String version)
        {
            ARStatus ret = ARStatus.Success;
            IntPtr buffer = System.IntPtr.Zero;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_libAppExternalEasy_version");
            AR_get_libAppExternalEasy_version fun =
                (AR_get_libAppExternalEasy_version)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_libAppExternalEasy_version));

            ret = (ARStatus)fun(ref buffer);

            if (ret != ARStatus.Success)
            {
                return ret;
            }

            if (buffer != IntPtr.Zero)
            {
                version = utf82string(buffer);
            }

            return ret;
        }

        /// <summary>
        /// Makes no native call. It reports this assembly's own version and always returns Success.
        /// </summary>
        public ARStatus getNETLibVersion(ref String version)
        {
            version =typeof(GMP3Protocol).Assembly.GetName().Version.ToString();
            return ARStatus.Success;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_zno([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receipt_id, ref int z_no);

        /// <summary>
        /// Native code writes ZNo through the ref int. On failure ZNo is forced to -1, so -1 marks
        /// an unknown Z number.
        /// </summary>
        public ARStatus getZNo(int receiptID, ref int ZNo)
        {
            ARStatus ret = ARStatus.Success;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_get_zno");
            AR_get_zno fun =
                (AR_get_zno)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_zno));

            ret = (ARStatus)fun(terminalNo, receiptID, ref ZNo);

            if (ret != ARStatus.Success)
            {
                ZNo = -1;
                return ret;
            }

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_get_receiptno([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int receipt_id, ref int receipt_no);

        /// <summary>
        /// Same pattern as getZNo: receiptNo becomes -1 whenever the status is not Success.
        /// </summary>
        public ARStatus getReceiptNo(int receiptID, ref int receiptNo)
        {
            ARStatus ret = ARStatus.Success;

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("AR_get_receiptno");
            AR_get_receiptno fun =
                (AR_get_receiptno)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_get_receiptno));

            ret = (ARStatus)fun(terminalNo, receiptID, ref receiptNo);

            if (ret != ARStatus.Success)
            {
                receiptNo = -1;
                return ret;
            }

            return ret;
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_get_plu_sale_record([MarshalAs(UnmanagedType.LPStr)] String terminal_no, int plu_index, IntPtr result);

        /// <summary>
        /// result changes only on success: the PLU number is copied, qty is rescaled by 1000 and
        /// amount by 100.
        /// </summary>
        public ARStatus getPluSaleRecord(int pluIndex, ref PluSaleRecord result)
        {
            ARStatus ret = ARStatus.Success;

            PLU_SALE_RECORD buffer = new PLU_SALE_RECORD();

            /* Create a managed memory buffer for function to put return value */
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
            Marshal.StructureToPtr(buffer, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("CS_AR_get_plu_sale_record");
            CS_AR_get_plu_sale_record fun =
                (CS_AR_get_plu_sale_record)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_get_plu_sale_record));

            ret = (ARStatus)fun(terminalNo, pluIndex, ptr);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return ret;
            }

            /* Retrieve the data */
            buffer = (PLU_SALE_RECORD)Marshal.PtrToStructure(ptr, typeof(PLU_SALE_RECORD));
            result.plu_no = buffer.plu_no;
            // Thousandths, unlike the ten-thousandths used for receipt item quantities: 2500
            // becomes 2.5.
            result.qty = (float)buffer.qty / 1000;
            result.amount = (float)buffer.amount / 100;

            Marshal.FreeHGlobal(ptr);

            return ret;
        }
        /// <summary>
        /// The Cdecl attribute on these public callback types makes the function pointers given to
        /// native code use the C calling convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnPaymentResultCallback(ARStatus result);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnPaymentDetailedResultCallback(ARStatus result, PaymentDetails details);

        /// <summary>
        /// Native-facing form of the detailed payment callback. Details arrive as a pointer to a
        /// PAYMENT_DETAILS block, which the wrapper in paymentItemCreditDetailed converts.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void __OnPaymentDetailedResultCallback(ARStatus result, IntPtr details);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onDeviceStatusChangedCallback(TerminalStatus param);

        /// <summary>
        /// Native-facing status callback. It receives TERMINAL_STATUS by value, with the terminal
        /// number as bytes and a raw status int.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _onDeviceStatusChangedCallback(TERMINAL_STATUS param);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void onUnregisteredDeviceDetectedCallback();

        /// <summary>
        /// The last handler and wrapper given to paymentItemCreditDetailed, for any instance.
        /// </summary>
        static private OnPaymentDetailedResultCallback detailed_cb = null;
        static private __OnPaymentDetailedResultCallback __detailed_cb = null;

        /// <summary>
        /// The callback handed to native code for each terminal's credit payment, kept reachable
        /// while native code may still call back, until the terminal's next credit payment.
        /// </summary>
        static private ConcurrentDictionary<String, Delegate> payment_cbs = new ConcurrentDictionary<String, Delegate>();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CS_AR_payment_item_credit_detailed([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                        IntPtr descr, double amount,
                        CurrencyID cid, int receiptid, [MarshalAs(UnmanagedType.FunctionPtr)] __OnPaymentDetailedResultCallback cb, int operator_id);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_payment_item_credit([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                        IntPtr descr, double amount,
                        CurrencyID cid, int receiptid, [MarshalAs(UnmanagedType.FunctionPtr)] OnPaymentResultCallback cb);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_payment_item_credit_operator_id([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
                        IntPtr descr, double amount,
                        CurrencyID cid, int receiptid, [MarshalAs(UnmanagedType.FunctionPtr)] OnPaymentResultCallback cb, int operator_id);


        /// <summary>
        /// The callback cb, null by default, is kept for this terminal and passed straight to
        /// AR_payment_item_credit_operator_id. amount defaults to 0.0 and the operator id to
        /// SHOW_BANK_OPERATOR_LIST.
        /// </summary>
        public ARStatus paymentItemCredit(String descr, CurrencyID currencyId, int receiptId
            , OnPaymentResultCallback cb = null, double amount = 0.0
            , BankOperatorId operatorId = BankOperatorId.SHOW_BANK_OPERATOR_LIST)
        {
            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_payment_item_credit_operator_id");
            AR_payment_item_credit_operator_id fun =
                (AR_payment_item_credit_operator_id)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_payment_item_credit_operator_id));

            payment_cbs[terminalNo] = cb;
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(descr), amount
                        , currencyId, receiptId, cb, (int)operatorId);
        }

        /// <summary>
        /// Wraps cb so native code reports a raw PAYMENT_DETAILS pointer while the caller receives
        /// a converted PaymentDetails. The wrapper is kept for this terminal before the native call
        /// receives it.
        /// </summary>
        public ARStatus paymentItemCreditDetailed(String descr, CurrencyID currencyId, int receiptId
            , OnPaymentDetailedResultCallback cb, double amount = 0.0
            , BankOperatorId operatorId = BankOperatorId.SHOW_BANK_OPERATOR_LIST)
        {
            detailed_cb = cb;
            // Runs whenever native code invokes the callback. It copies the block at _details and
            // applies the same conversions as paymentItemDetailed before calling the user handler.
            __detailed_cb = delegate(ARStatus result, IntPtr _details)
            {
                // The pointer belongs to native code. PtrToStructure copies its contents into
                // managed memory, so only the copy is used after this line.
                PAYMENT_DETAILS buffer = (PAYMENT_DETAILS)Marshal.PtrToStructure(_details, typeof(PAYMENT_DETAILS));

                PaymentDetails details = new PaymentDetails();
                details.is_payment_completed = buffer.is_payment_completed == 1;
                details.change = buffer.change / 100F;
                details.date = buffer.date;
                details.time = buffer.time;
                details.timestamp = buffer.timestamp;
                details.receipt_no = buffer.receipt_no;
                details.z_no = buffer.z_no;
                details.receipt_id = buffer.receipt_id;
                details.total_vat = buffer.total_vat / 100F;
                details.net_total = buffer.net_total / 100F;
                details.payment_cash = buffer.payment_cash / 100F;
                details.payment_ccard = buffer.payment_ccard / 100F;
                details.payment_credit = buffer.payment_credit / 100F;
                details.payment_currency = buffer.payment_currency / 100F;
                details.item_count = buffer.item_count;

                // Each payment's result goes to the handler given with it.
                cb(result, details);
            };

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("CS_AR_payment_item_credit_detailed");
            CS_AR_payment_item_credit_detailed fun =
                (CS_AR_payment_item_credit_detailed)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(CS_AR_payment_item_credit_detailed));

            payment_cbs[terminalNo] = __detailed_cb;
            return (ARStatus)fun(terminalNo, string2UTF8Ptr(descr), amount
                        , currencyId, receiptId, __detailed_cb, (int)operatorId);
        }



        /// <summary>
        /// The last handler and wrapper given to setDeviceStatusChangedCb, for any instance.
        /// </summary>
        private static onDeviceStatusChangedCallback cb;
        private static _onDeviceStatusChangedCallback _cb;

        /// <summary>
        /// Each terminal's wrapper, kept reachable while native code may call it, until the
        /// terminal's next registration replaces it.
        /// </summary>
        private static ConcurrentDictionary<String, _onDeviceStatusChangedCallback> status_cbs = new ConcurrentDictionary<String, _onDeviceStatusChangedCallback>();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_set_device_status_changed_cb([MarshalAs(UnmanagedType.LPStr)] String terminal_no,
       [MarshalAs(UnmanagedType.FunctionPtr)] _onDeviceStatusChangedCallback cb);



        /// <summary>
        /// Registers a status-change handler for this terminal. Native code calls the _cb wrapper,
        /// which turns TERMINAL_STATUS into a TerminalStatus and forwards it to this handler.
        /// </summary>
        public ARStatus setDeviceStatusChangedCb(onDeviceStatusChangedCallback __cb)
        {
            cb = __cb;

            /* get status, convert to managed structure call cb */
            _cb = delegate(TERMINAL_STATUS param)
            {
                String no = System.Text.Encoding.UTF8.GetString(param.terminal_no);
                // Values above 255 keep only their top byte, while smaller values pass unchanged.
                // For example, 50331648 (3 << 24) and 3 both become DeviceStatus 3.
                DeviceStatus status = (DeviceStatus)(param.status > 255 ? param.status >> 24 : param.status);
                TerminalStatus termStatus = new TerminalStatus();

                termStatus.terminalNo = no;
                termStatus.status = status;

                // The wrapper skips the call when its handler is null, so a null handler silently
                // drops status changes.
                if (__cb != null)
                {
                    __cb(termStatus);
                }
            };

            IntPtr pfunc = library.GetProcAddress ("AR_set_device_status_changed_cb");
            AR_set_device_status_changed_cb fun =
                (AR_set_device_status_changed_cb)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_set_device_status_changed_cb));

            status_cbs[terminalNo] = _cb;
            return (ARStatus)fun(terminalNo, _cb);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AR_monitor_devices([MarshalAs(UnmanagedType.FunctionPtr)]_onDeviceStatusChangedCallback cb,
            [MarshalAs(UnmanagedType.FunctionPtr)] onUnregisteredDeviceDetectedCallback unreg_cb);

        private static onDeviceStatusChangedCallback cb_monitor;
        private static _onDeviceStatusChangedCallback _cb_monitor;
        private static onUnregisteredDeviceDetectedCallback unregister_cb;

        /// <summary>
        /// Static and not tied to a terminal. Status changes for any device go through _cb_monitor
        /// to __cb, and unregistered devices are reported straight to __unreg_cb.
        /// </summary>
        public static ARStatus monitorDevices(onDeviceStatusChangedCallback __cb,
            onUnregisteredDeviceDetectedCallback __unreg_cb)
        {
            cb_monitor = __cb;
            // The unregistered-device handler is handed to native code as is, but it is also kept
            // in a static field so the delegate stays reachable.
            unregister_cb = __unreg_cb;

            /* get status, convert to managed structure call cb */
            _cb_monitor = delegate(TERMINAL_STATUS param)
            {
                String no = System.Text.Encoding.UTF8.GetString(param.terminal_no);
                // Same status decoding as in setDeviceStatusChangedCb: values above 255 are
                // shifted right by 24 bits.
                DeviceStatus status = (DeviceStatus)(param.status > 255 ? param.status >> 24 : param.status);
                TerminalStatus termStatus = new TerminalStatus();

                termStatus.terminalNo = no;
                termStatus.status = status;

                // cb_monitor is read when the event fires, so passing null for __cb drops status
                // events without error.
                if (cb_monitor != null)
                {
                    cb_monitor(termStatus);
                }
            };

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress ("AR_monitor_devices");
            AR_monitor_devices fun =
                (AR_monitor_devices)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(AR_monitor_devices));

            return (ARStatus)fun(_cb_monitor, unregister_cb);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int foo(IntPtr students);

        public void Foo()
        {
            ARStatus ret = ARStatus.Success;


            STUDENTS buff = new STUDENTS();

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buff));
            Marshal.StructureToPtr(buff, ptr, false); //

            /* Call native function */
            IntPtr pfunc = library.GetProcAddress("foo");
            foo fun =

                (foo)Marshal.GetDelegateForFunctionPointer
                (pfunc, typeof(foo));

            fun(ptr);

            if (ret != ARStatus.Success)
            {
                Marshal.FreeHGlobal(ptr);
                return;
            }


            /* Retrieve the data */
            buff = (STUDENTS)Marshal.PtrToStructure(ptr, typeof(STUDENTS));
            Console.WriteLine("classno: {0}", buff.classno);
            Console.WriteLine("length: {0}", buff.names.Length);

            for (int i = 0; i < buff.names.Length; i++)
            {
                Console.WriteLine("{0}", buff.names[i].name);
            }


            /* Free unmanaged memory */
            Marshal.FreeHGlobal(ptr);
        }
    }
}
