/*
 * Status codes for device operations: 0 is Success, and most failures are negative, grouped by
 * device area, with a separate block from -1000 down. Several codes are positive, so a test like
 * status < 0 does not catch every code other than Success.
 */
namespace Pridetra.Okc.External
{
    public enum ARStatus
    {
        Success = 0,
        /// <summary>
        /// These are two positive codes besides Success, so checks compare against Success rather
        /// than test the sign.
        /// </summary>
        AR_ERROR_DEVICE_NOT_REGISTERED = 2,
        AR_ERROR_MESSAGE_SENT_BUT_NO_RESPONSE = 4,
        /// <summary>
        /// -1 to -4 and then -7 to -9 come before the safe area block; no member has -5 or -6.
        /// </summary>
        AR_ERROR_GENERIC = -1,
        AR_ERROR_PACKET = -2,
        AR_ERROR_CRYPTO = -3,
        AR_ERROR_ORDERING = -4,
        AR_ERROR_OKC_SALE_SCREEN = -7,
        AR_ERROR_RECEIPT_ID_MATCH_FAILED = -8,
        AR_ERROR_DEVICE_NOT_RESPONDING = -9,
        /// <summary>
        /// -10 to -19 form the SAFE_AREA block, with no members at -15 to -17.
        /// </summary>
        AR_ERROR_SAFE_AREA_COMMUNICATION = -10,
        AR_ERROR_SAFE_AREA_AUTH_FAILED = -11,
        AR_ERROR_SAFE_AREA_DOOR_OPEN = -12,
        AR_ERROR_SAFE_AREA_NETWORK_SAFETY = -13,
        AR_ERROR_SAFE_AREA_BATTERY_EMPTY = -14,
        AR_ERROR_SAFE_AREA_EMPTY = -18,
        AR_ERROR_SAFE_AREA_NOT_EMPTY = -19,
        /// <summary>
        /// -20 to -29 carry the FISCAL names and -30 to -38 the EJ names.
        /// </summary>
        AR_ERROR_FISCAL_COMMUNICATION = -20,
        AR_ERROR_FISCAL_NOT_INSTALLED = -21,
        AR_ERROR_FISCAL_NOT_INITIALIZED = -22,
        AR_ERROR_FISCAL_FULL = -23,
        AR_ERROR_FISCAL_WRONG_DEVICE = -24,
        AR_ERROR_FISCAL_DATA = -29,
        AR_ERROR_EJ_NOT_FOUND = -30,
        AR_ERROR_EJ_NOT_INSTALLED = -31,
        AR_ERROR_EJ_GETTING_FULL = -32,
        AR_ERROR_EJ_FULL = -33,
        AR_ERROR_EJ_OLD_OR_CLOSED = -34,
        AR_ERROR_EJ_WRONG_DEVICE = -35,
        AR_ERROR_EJ_DATA = -36,
        AR_ERROR_EJ_COMMUNICATION = -37,
        AR_ERROR_EJ_FULL_ONLY_ZREPORT = -38,
        /// <summary>
        /// -40 to -48 cover receipt, section, VAT, PLU and void rules, -50 to -54 cover bank
        /// operations, and -60 is for a report with no records.
        /// </summary>
        AR_ERROR_RECEIPT_LIMIT = -40,
        AR_ERROR_SECTION_LIMIT = -41,
        AR_ERROR_SECTION_NOT_DEFINED = -42,
        AR_ERROR_VAT_NOT_DEFINED = -43,
        AR_ERROR_PLU_NOT_DEFINED = -44,
        AR_ERROR_PAYMENT_AMOUNT_ON_PAYMENT_TYPE = -45,
        AR_ERROR_MAX_ITEM = -46,
        AR_ERROR_VOID_AFTER_ITEM_DISCOUNT = -47,
        AR_ERROR_VOID_AFTER_PAYMENT = -48,
        AR_ERROR_GENERIC_BANK_ERROR = -50,
        AR_ERROR_OPERATION_CANCELLED = -51,
        AR_ERROR_OPERATION_REFUSED_BY_BANK_APP = -52,
        AR_ERROR_NO_CONNECTION_OR_RESPONSE = -53,
        AR_ERROR_OPERATION_CANCELLED_BY_BANK = -54,
        AR_ERROR_NO_RECORD_FOUND_FOR_REPORT = -60,
        /// <summary>
        /// -70 to -87 cover printer, clock, event log, Z report and login states; -81 is named a
        /// warning but shares the range with the errors.
        /// </summary>
        AR_ERROR_PAPER_OUT_OR_DOOR_OPEN = -70,
        AR_ERROR_PRINTER_HEAT = -71,
        AR_ERROR_INPUT_TIME_BEFORE_LAST_FISCAL = -72,
        AR_ERROR_EVENT_LOG_INTEGRITY = -73,
        AR_ERROR_TIME_BEFORE_LAST_FISCAL = -74,
        AR_ERROR_EXISTING_BARCODE = -75,
        AR_ERROR_REMOVED_EVENT_LOGS = -76,
        AR_ERROR_TIME_RESET = -77,
        AR_ERROR_TAKE_ZREPORT_WITH_PREVIOUS_EJ = -78,
        AR_ERROR_INVALID_IN_SERVICE_MODE = -79,
        AR_ERROR_DAILY_ZREPORT_LIMIT = -80,
        AR_ERROR_DAILY_ZREPORT_LIMIT_WARNING = -81,
        AR_ERROR_OFFLINE_TIME_LIMIT = -82,
        AR_ERROR_ZREPORT_WITH_DAILY_MEMORY = -83,
        AR_ERROR_ZREPORT_REQUIRED = -84,
        AR_ERROR_CASHIER_LOGIN_REQUIRED = -85,
        AR_ERROR_ADMIN_LOGIN_REQUIRED = -86,
        AR_ERROR_SERVICE_LOGIN_REQUIRED = -87,
        /// <summary>
        /// Four positive hexadecimal codes fall outside the negative numbering, for example 0x0201
        /// = 513 and 0x1609 = 5641.
        /// </summary>
        AR_ERROR_PRINTER_PIC_FORMAT_NOT_SUPPORT = 0x1609,
        AR_ERROR_SYSTEM_INVALID_PARA = 0x0201,
        AR_ERROR_PRTBUF_PIC_OVER_SIZE = 0x1706,
        AR_ERROR_PRTBUF_PIC_FORMAT_NOT_SUPPORT = 0x1704,
        /// <summary>
        /// From -1000 down the codes follow AR_ERROR_LIBAREXTERNAL_EASY_START: service state,
        /// terminal number checks, serial interfaces, product and section/VAT cache checks, length
        /// limits and pairing.
        /// </summary>
        AR_ERROR_LIBAREXTERNAL_EASY_START = -1000,
        AR_ERROR_SERVICE_NOT_READY = -1002,
        AR_ERROR_BUSY = -1003,
        AR_ERROR_TERMINAL_NOT_FOUND = -1004,
        AR_ERROR_MEMORY = -1006,
        AR_ERROR_JSON_PARSE = -1007,
        AR_ERROR_TERMINAL_NO_NULL = -1020,
        AR_ERROR_TERMINAL_NO_LENGTH = -1021,
        AR_ERROR_TERMINAL_NO_FORMAT = -1022,
        AR_ERROR_SERIAL_INTERFACE_NAME = -1030,
        AR_ERROR_SERIAL_INTERFACE_ALREADY_ADDED = -1031,
        AR_ERROR_TERMINAL_ALREADY_ADDED = -1032,
        AR_ERROR_PRODUCT_ITEM_DESCRIPTION_LENGTH = -1040,
        AR_ERROR_PRODUCT_ITEM_INVALID_SECTION = -1041,
        AR_ERROR_MULTIPLE_SECTION_FOR_TAX = -1042,
        AR_ERROR_SECTION_VAT_CACHE = -1043,
        AR_ERROR_SECTION_NOT_EXIST_FOR_TAX = -1044,
        AR_ERROR_SECTION_VAT_CACHE_DISABLED = -1045,
        AR_ERROR_TAXID_LENGTH = -1050,
        AR_ERROR_INVOICE_SERIAL_LENGTH = -1051,
        AR_ERROR_DEVICE_NOT_PAIRED = -1060,
        AR_ERROR_DEVICE_DISCONNECTED = -1061,
        AR_ERROR_INVALID_RECEIPT_ID = -1070,
        AR_ERROR_INVALID_CURRENCY_ID = -1071,
        AR_ERROR_SET_CASHIER_PASSWORD_LENGTH = -1100,
        /// <summary>
        /// These three lack the AR_ERROR_ prefix yet share the negative range, so code that treats
        /// every negative value as an AR_ERROR_ code has to handle them too.
        /// </summary>
        AR_EJ_REPORT_END = -1101,
        AR_INVALID_SALE_RECEIPT_NO_OR_ZNO = -1102,
        AR_PAYMENT_IN_PROGRESS = -1103,
        AR_ERROR_BARCODE_LENGTH = -1104,
        AR_ERROR_INFO_LINE_LENGTH = -1105,
        AR_ERROR_TCKN_LENGTH = -1106,
        AR_ERROR_HEADER_LINE_LENGTH = -1107,
        AR_ERROR_HEADER_LINE_NO = -1108,
        AR_ERROR_LCD_TITLE_LENGTH = -1109,
        AR_ERROR_LCD_TEXT_LENGTH = -1110,
        AR_ERROR_CUSTOMER_LCD_TEXT_LENGTH = -1111,
        AR_ERROR_MESSAGE_NOT_SENT = -1112,
        AR_ERROR_UNSUPPORTED_PAYMENT_TYPE = -1113
    }
}
