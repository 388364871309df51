/*
 * Describes sale items for the register and loads its native driver library. Plu, Item and
 * ItemWithDiscount are plain value holders. __Item also keeps fixed-width byte forms of its name
 * and unit, which its public constructor fills. NativeLibrary.loadLibrary must run before
 * GetProcAddress: it copies an embedded resource, chosen by OS and pointer size, to the temp
 * directory, loads it through kernel32 or libdl and keeps the handle. GetProcAddress returns
 * IntPtr.Zero until a load has succeeded. The three date classes hold day, month and year, and the
 * EJ one also holds hour and minute.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Pridetra.Okc.External
{
    /// <summary>
    /// A product record with description, PLU number, price, section, unit text and barcode; the
    /// constructor starts every string as empty rather than null.
    /// </summary>
    public struct Plu
    {
        public string descr;
        public int plu;
        public double price;
        public int section;
        public string unit;
        public string barcode;

        public Plu()
        {
            this.descr = "";
            this.plu = 0;
            this.price = 0.0;
            this.section = 0;
            this.unit = "";
            this.barcode = "";
        }
    }

    /// <summary>
    /// A sale line with public fields; the section is stored as the int value of a SectionID.
    /// </summary>
    public class Item
    {
        public string descr;
        public double qty;
        public double price;
        public int section;
        public int plu;
        public double discount;
        public double surcharge;
        public double vatRate;
        private int unit;
        private string barcode;

        /// <summary>
        /// descr and barcode start as empty strings, not null; discount and surcharge are not
        /// assigned here and keep the field default 0.0.
        /// </summary>
        public Item()
        {
            this.descr = "";
            this.qty = 0.0;
            this.price = 0.0;
            this.section = 0;
            this.vatRate = 0.0;
            this.plu = 0;
            this.barcode = "";
            this.unit = 0;
        }
        /// <summary>
        /// qty defaults to 1 and vatRate to 0; the SectionID is cast to int, so a member with value
        /// 2 is stored as section 2.
        /// </summary>
        public Item(string descr, int pluid, double price, SectionID sectionid, double vatRate = 0, double qty = 1, string barcode = "", int unit = 0)
        {
            this.descr = descr;
            this.qty = qty;
            this.price = price;
            this.section = (int)sectionid;
            this.vatRate = vatRate;
            this.plu = pluid;
            this.barcode = barcode;
            this.unit = unit;
        }
    }
    /// <summary>
    /// The same fields as Item plus a per-line discountType and discountValue, which default to
    /// NoDiscount and 0.
    /// </summary>
    public class ItemWithDiscount
    {
        public string descr;
        public double qty;
        public double price;
        public int section;
        public int plu;
        public double discount;
        public double surcharge;
        public double vatRate;
        private int unit;
        private string barcode;
        public DiscountType discountType;
        public double discountValue;

        public ItemWithDiscount()
        {
            this.descr = "";
            this.qty = 0.0;
            this.price = 0.0;
            this.section = 0;
            this.vatRate = 0.0;
            this.plu = 0;
            this.barcode = "";
            this.unit = 0;
            this.discountType = DiscountType.NoDiscount;
            this.discountValue = 0.0;
        }
        /// <summary>
        /// The optional parameters run discountType, discountValue, vatRate, qty, barcode, unit, so
        /// a positional caller passes the discount pair before vatRate, unlike Item's constructor.
        /// </summary>
        public ItemWithDiscount(string descr, int pluid, double price, SectionID sectionid, DiscountType discountType = DiscountType.NoDiscount,  double discountValue = 0, double vatRate = 0, double qty = 1, string barcode = "", int unit = 0)
        {
            this.descr = descr;
            this.qty = qty;
            this.price = price;
            this.section = (int)sectionid;
            this.vatRate = vatRate;
            this.plu = pluid;
            this.barcode = barcode;
            this.unit = unit;
            this.discountType = discountType;
            this.discountValue = discountValue;
        }
    }
    /// <summary>
    /// Keeps sale values in private fields behind two sets of property names (descr/nameOfItem,
    /// plu/assing_PLUID, price/assing_price and so on) that read and write the same storage, plus
    /// byte-array forms of name, unit and barcode.
    /// </summary>
    public class __Item
    {
        string itemName;
        int unit;
        int PLUID;
        double PRICE;
        int sectionId;
        string barcode;
        double quantity;
        /// <summary>
        /// Built by convertNameToByte; after the parameterless constructor it stays null until that
        /// method runs.
        /// </summary>
        byte[] nameByte;
        byte[] unitByte;
        byte[] barcodeByte;
        private __Item(string name)
        {
            this.itemName = name;
        }
        /// <summary>
        /// Leaves every field at its default, including null byte buffers, so getDecsr and getUnit
        /// return null until the convert methods run.
        /// </summary>
        public __Item()
        {
            
        }
        /// <summary>
        /// Fills nameByte and unitByte at once; barcodeByte is not built here and stays null until
        /// convertbarcodetoByte or setBarcode runs.
        /// </summary>
        public __Item(string name, int pluid, double price, SectionID sectionid, double quantity = 1, string barcode = "", int unit = 0)
        {
            this.PRICE = price;
            this.sectionId = (int)sectionid;
            this.barcode = barcode;
            this.quantity = quantity;
            this.itemName = name;
            this.unit = unit;
            this.PLUID = pluid;
            convertNameToByte();
            convertUnittoByte();
        }
        /// <summary>
        /// Copies the scalar fields and rebuilds nameByte and unitByte from them instead of sharing
        /// the source's arrays; barcodeByte is not rebuilt.
        /// </summary>
        private __Item(__Item copyItem)
        {
            this.PRICE = copyItem.PRICE;
            this.sectionId = copyItem.sectionId;
            this.barcode = copyItem.barcode;
            this.quantity = copyItem.quantity;
            this.itemName = copyItem.itemName;
            this.unit = copyItem.unit;
            this.PLUID = copyItem.PLUID;
            convertNameToByte();
            convertUnittoByte();
        }
        /// <summary>
        /// Produces a 48-byte field: the ASCII bytes of itemName followed by spaces (32). Example:
        /// "Tea" gives 84, 101, 97 and then 45 spaces. Encoding.ASCII turns non-ASCII characters
        /// into '?'. A name longer than 48 characters is cut to its first 48, and a null itemName
        /// throws in GetBytes.
        /// </summary>
        public void convertNameToByte()
        {
            nameByte = new byte[48];
            byte[] inputByte = Encoding.ASCII.GetBytes(itemName);
            for (int i = 0; i < inputByte.Length && i < 48; i++)
            {
                nameByte[i] = inputByte[i];
            }
            for (int i = inputByte.Length; i < 48; i++)
            {
                nameByte[i] = 32;
            }
        }
        
        /// <summary>
        /// Uses the same padding scheme with a 32-byte width: the barcode's ASCII bytes, then
        /// spaces; more than 32 characters are cut to the first 32.
        /// </summary>
        public void convertbarcodetoByte()
        {
            barcodeByte = new byte[32];
            byte[] inputByte = Encoding.ASCII.GetBytes(barcode);
            for (int i = 0; i < inputByte.Length && i < 32; i++)
            {
                barcodeByte[i] = inputByte[i];
            }
            for (int i = inputByte.Length; i < 32; i++)
            {
                barcodeByte[i] = 32;
            }
        }

        /// <summary>
        /// Stores the 4 bytes of the int unit in the machine's byte order, so on little-endian
        /// hardware unit 3 becomes 3, 0, 0, 0. GetBytes on an int always yields 4 bytes, which
        /// matches the buffer.
        /// </summary>
        public void convertUnittoByte()
        {
            unitByte = new byte[4];
            byte[] inputByte = BitConverter.GetBytes(this.unit);

            for (int i = 0; i < inputByte.Length; i++)
            {
                unitByte[i] = inputByte[i];
            }
        }
        /// <summary>
        /// Returns the internal array itself, so a caller's writes to it change this item's name
        /// bytes.
        /// </summary>
        public byte[] getDecsr()
        {
            return nameByte;
        }
        /// <summary>
        /// Replaces unitByte with the first datalen bytes of data, so datalen must not exceed
        /// data.Length; the new buffer takes datalen's size, which can differ from the 4 bytes
        /// convertUnittoByte makes.
        /// </summary>
        public void setUnit(byte[] data, int datalen)
        {
            unitByte = new byte[datalen];
            for (int i = 0; i < datalen; i++)
            {
                unitByte[i] = data[i];
            }
        }
        public byte[] getUnit()
        {
            return unitByte;
        }
        /// <summary>
        /// The new buffer is sized to data.Length while only the first datalen bytes are copied, so
        /// any later bytes stay 0; a datalen above data.Length throws.
        /// </summary>
        public void setBarcode(byte[] data, int datalen)
        {
            barcodeByte = new byte[data.Length];
            for (int i = 0; i < datalen; i++)
            {
                barcodeByte[i] = data[i];
            }
        }
        public byte[] getBarcode()
        {
            return barcodeByte;
        }
        /// <summary>
        /// Setting descr or nameOfItem changes itemName only; nameByte keeps the old bytes until
        /// convertNameToByte runs again.
        /// </summary>
        public string descr
        {
            get
            {
                return this.itemName;
            }
            set
            {
                this.itemName = value;
            }
        }
        public int plu
        {
            get
            {
                return this.PLUID;
            }
            set
            {
                this.PLUID = value;
            }
        }
        public double price
        {
            get
            {
                return this.PRICE;
            }
            set
            {
                this.PRICE = value;
            }
        }
        public double qty
        {
            get
            {
                return this.quantity;
            }
            set
            {
                this.quantity = value;
            }
        }
        public int section
        {
            get
            {
                return this.sectionId;
            }
            set
            {
                this.sectionId = value;
            }
        }
        public string nameOfItem
        {
            get
            {
                return this.itemName;
            }
            set
            {
                this.itemName = value;
            }
        }
        public int assing_PLUID
        {
            get
            {
                return this.PLUID;
            }
            set
            {
                this.PLUID = value;
            }
        }
        public double assing_price
        {
            get
            {
                return this.PRICE;
            }
            set
            {
                this.PRICE = value;
            }
        }
        public double assing_quantity
        {
            get
            {
                return this.quantity;
            }
            set
            {
                this.quantity = value;
            }
        }
        public int assing_sectionId
        {
            get
            {
                return this.sectionId;
            }
            set
            {
                this.sectionId = value;
            }
        }
        /// <summary>
        /// Setting assing_unit leaves unitByte unchanged until convertUnittoByte runs.
        /// </summary>
        public int assing_unit
        {
            get
            {
                return this.unit;
            }
            set
            {
                this.unit = value;
            }
        }
        /// <summary>
        /// barcodeByte is rebuilt only by convertbarcodetoByte or setBarcode, not by this setter.
        /// </summary>
        public string assing_barcode
        {
            get
            {
                return this.barcode;
            }
            set
            {
                this.barcode = value;
            }
        }
    }

    /// <summary>
    /// Holds the loader chosen for the OS and the handle of the loaded driver; both stay unset
    /// until loadLibrary runs.
    /// </summary>
    public class NativeLibrary
    {
        /// <summary>
        /// The prefix of the embedded resource folder; getResourceDir appends the platform suffix.
        /// </summary>
        const string BASE_RESOURCE_DIR = "nativelibs";
        LibraryLoadUtils libraryLoadUtils;
        IntPtr libraryHandle;
        public NativeLibrary()
        {
        }

        /// <summary>
        /// Extracts first, then loads from the same temp path that getLibraryPath reports; a failed
        /// extraction returns false without touching the loader fields. A second call deletes and
        /// rewrites the file before loading, and on Windows a file that is still loaded cannot be
        /// deleted, so File.Delete throws out of extractLibrary.
        /// </summary>
        public Boolean loadLibrary() {
            bool retVal;
            retVal = extractLibrary();
            if (!retVal)
            {
                Console.WriteLine("Library extraction problem");
                return retVal;
            }
            string libraryPath = getLibraryPath();
            // The loader is picked from isLinux at call time, so a platform that reports MacOSX
            // also takes the libdl path.
            libraryLoadUtils = isLinux() ? new LibraryLoadUtilsLinux() : new LibraryLoadUtilsWindows();
            libraryHandle = libraryLoadUtils.LoadLibrary(libraryPath);
            // LoadLibrary and dlopen both return a null handle on failure, which becomes false
            // here.
            return libraryHandle != IntPtr.Zero;
        }


        /// <summary>
        /// Returns IntPtr.Zero both before a successful load and when the symbol is not found, so
        /// callers check for zero before using the pointer.
        /// </summary>
        public IntPtr GetProcAddress(String name)
        {
            if (libraryHandle == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            return libraryLoadUtils.GetProcAddress(libraryHandle, name);
        }

        /// <summary>
        /// PlatformID.Unix and PlatformID.MacOSX count as Linux, and so does 128, the value older
        /// Mono runtimes report for Unix; every other value, including all Windows values, counts
        /// as not Linux.
        /// </summary>
        bool isLinux()
        {
            PlatformID p = Environment.OSVersion.Platform;
            return (p == PlatformID.Unix) || (p == PlatformID.MacOSX) || ((int)p == 128);
        }

        /// <summary>
        /// Both systems use the same base name and differ only in the extension; the resource name
        /// and the temp file share this name.
        /// </summary>
        string getLibraryName()
        {
            string libraryName = "";
            if (isLinux())
            {
                libraryName = "libArExternalEasy.so";
            }
            else
            {
                libraryName = "libArExternalEasy.dll";
            }
            return libraryName;
        }

        /// <summary>
        /// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so the process bitness picks
        /// the folder: a 32-bit process on 64-bit Windows gets nativelibs.win32.
        /// </summary>
        string getResourceDir()
        {
            string resDir = "";
            if (isLinux())
            {
                resDir = BASE_RESOURCE_DIR + (IntPtr.Size == 8 ? ".linux64" : ".linux32");
            }
            else
            {
                resDir = BASE_RESOURCE_DIR + (IntPtr.Size == 8 ? ".win64" : ".win32");
            }
            return resDir;
        }

        /// <summary>
        /// Combines the temp directory with a fixed file name, so processes that share a temp
        /// directory write and load the same path.
        /// </summary>
        string getLibraryPath()
        {
            string libraryPath;
            string libraryAbsoluteDirectory = System.IO.Path.GetTempPath();
            string libraryName = getLibraryName();
            libraryPath = System.IO.Path.Combine(libraryAbsoluteDirectory, libraryName);

            Console.WriteLine("libraryPath: {0}", libraryPath);
            return libraryPath;
        }

        /// <summary>
        /// Copies the embedded driver out of the running assembly to the temp path. The resource
        /// name joins the assembly name, the resource folder and the library name with dots; for an
        /// assembly named App on 64-bit Linux it is App.nativelibs.linux64.libArExternalEasy.so.
        /// </summary>
        public bool extractLibrary()
        {
            string resourceName;
            string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            Console.WriteLine("extractLibrary");
            string libraryName = getLibraryName();
            string libraryAbsolutePath = getLibraryPath();
            Console.WriteLine("AssemblyName: {0}", assemblyName);
            resourceName = assemblyName + "." + getResourceDir() + "." + libraryName;
            Console.WriteLine("resourceName: {0}", resourceName);
            // An existing file is deleted first so the copy written below replaces it; this delete
            // sits outside the try, so an IOException or UnauthorizedAccessException from it
            // reaches the caller.
            if (File.Exists(libraryAbsolutePath))
            {
                Console.WriteLine("Another copy detected");
                File.Delete(libraryAbsolutePath);
            }

            // GetManifestResourceStream returns null when no resource has that name. using accepts
            // null, so the first Read throws NullReferenceException inside the try and the method
            // returns false, after File.Create has already made an empty file.
            using (Stream resource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                try
                {
                    using (Stream output = File.Create(libraryAbsolutePath))
                    {
                        var buffer = new byte[4096];
                        // Copies in 4096-byte chunks until Read returns 0, which marks the end of
                        // the stream.
                        while (true)
                        {
                            int bytesRead = resource.Read(buffer, 0, 4096);

                            if (bytesRead < 1)
                                break;

                            output.Write(buffer, 0, bytesRead);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}", "Extract failed", ex.Message);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Gives the two native loaders one shape, so loadLibrary and GetProcAddress do not branch
        /// on the OS again.
        /// </summary>
        interface LibraryLoadUtils
        {
            IntPtr LoadLibrary(string fileName);

            IntPtr GetProcAddress(IntPtr dllHandle, string name);
        }

        internal class LibraryLoadUtilsWindows : LibraryLoadUtils
        {
            /// <summary>
            /// With no CharSet the import marshals ANSI strings, and the runtime resolves the entry
            /// point to LoadLibraryA.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
            private static extern IntPtr LoadLibrary(string fileName);

            [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
            private static extern IntPtr GetProcAddress(IntPtr handle, string procedureName);

            /// <summary>
            /// Inside this class the unqualified call binds to the private kernel32 import, because
            /// explicit interface members are reachable only through the interface, so it does not
            /// recurse.
            /// </summary>
            IntPtr LibraryLoadUtils.GetProcAddress(IntPtr dllHandle, string name)
            {
                return GetProcAddress(dllHandle, name);
            }

            IntPtr LibraryLoadUtils.LoadLibrary(string fileName)
            {
                Console.WriteLine("LoadLibrary: {0}", fileName);
                return LoadLibrary(fileName);
            }
        }

        internal class LibraryLoadUtilsLinux : LibraryLoadUtils
        {
            /// <summary>
            /// This dlopen flag resolves all undefined symbols at load time, so a missing
            /// dependency fails in LoadLibrary rather than at the first call.
            /// </summary>
            const int RTLD_NOW = 2;

            [DllImport("libdl.so.2")]
            private static extern IntPtr dlopen(String fileName, int flags);

            [DllImport("libdl.so.2")]
            private static extern IntPtr dlsym(IntPtr handle, String symbol);

            [DllImport("libdl.so.2")]
            private static extern IntPtr dlerror();

            public IntPtr LoadLibrary(string fileName)
            {
                Console.WriteLine("LoadLibrary: {0}", fileName);
                return dlopen(fileName, RTLD_NOW);
            }

            /// <summary>
            /// dlerror is called once before dlsym to clear any pending error, because a symbol may
            /// validly resolve to null; only a non-null dlerror after dlsym counts as failure, and
            /// then IntPtr.Zero is returned.
            /// </summary>
            public IntPtr GetProcAddress(IntPtr dllHandle, string name)
            {
                dlerror();
                IntPtr res = dlsym(dllHandle, name);
                IntPtr errPtr = dlerror();
                if (errPtr != IntPtr.Zero)
                {
                    Console.WriteLine("Undefined native library symbol: {0}", name);
                    return IntPtr.Zero; 
                }
                return res;
            }
        }
    }

    /// <summary>
    /// Day, month and year as separate ints; nothing here checks their ranges.
    /// </summary>
    public class FiscalReportDate
    {
        public FiscalReportDate(int day, int month, int year)
        {
            this.day = day;
            this.month = month;
            this.year = year;
        }
        public int day { get; set; }
        public int month { get; set; }
        public int year { get; set; }
    }
    /// <summary>
    /// The same fields as FiscalReportDate; the parameterless constructor leaves all three at 0.
    /// </summary>
    public class BillDate
    {
        public BillDate(int day, int month, int year)
        {
            this.day = day;
            this.month = month;
            this.year = year;
        }

        public BillDate()
        {
            
        }
        public int day { get; set; }
        public int month { get; set; }
        public int year { get; set; }
    }
    /// <summary>
    /// Adds hour and minute; the constructor takes them first, minute before hour, ahead of day,
    /// month and year.
    /// </summary>
    public class EJReportDate
    {
        public EJReportDate(int minute, int hour, int day, int month, int year)
        {
            this.minute = minute;
            this.hour = hour;
            this.day = day;
            this.month = month;
            this.year = year;
        }
        public int minute { get; set; }
        public int hour { get; set; }
        public int day { get; set; }
        public int month { get; set; }
        public int year { get; set; }
    }
}
