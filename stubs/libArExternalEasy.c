/*
 * Stand-in for the fiscal register's vendor driver libArExternalEasy.so and for the register
 * behind it, neither of which can be had here. It exports the C functions that GMP3Protocol looks
 * up, with the argument lists, Pack = 1 layouts and callbacks its delegates declare, and keeps real
 * state per terminal number: devices, cashiers, tables, open receipts, the closed receipts of the
 * electronic journal and the Z history. Every answer is computed from what was given. What the
 * register would print goes to standard output, one line each, prefixed with the terminal number;
 * printed receipts and Z reports also go into the journal. Amounts are kept as the fixed-point
 * ints the wrappers rescale: hundredths for money and rates, ten-thousandths for quantities and
 * currency rates.
 */
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum {
    OK = 0, E_NOT_REGISTERED = 2, E_GENERIC = -1, E_MATCH = -8,
    E_RECEIPT_LIMIT = -40, E_SECTION_LIMIT = -41, E_SECTION = -42, E_VAT = -43, E_PLU = -44,
    E_PAY_AMOUNT = -45, E_MAX_ITEM = -46, E_VOID_DISCOUNT = -47, E_VOID_PAYMENT = -48,
    E_BANK_REFUSED = -52, E_NO_RECORD = -60, E_CASHIER_LOGIN = -85, E_ADMIN_LOGIN = -86,
    E_INVALID_PARA = 0x0201, E_PIC_FORMAT = 0x1704, E_BUSY = -1003, E_NOT_FOUND = -1004,
    E_TNO_NULL = -1020, E_TNO_LENGTH = -1021, E_TNO_FORMAT = -1022, E_IFACE_NAME = -1030,
    E_IFACE_ADDED = -1031, E_TNO_ADDED = -1032, E_DESCR_LENGTH = -1040, E_MULTI_SECTION = -1042,
    E_NO_SECTION_FOR_TAX = -1044, E_CACHE_DISABLED = -1045, E_TAXID = -1050, E_SERIAL = -1051,
    E_NOT_PAIRED = -1060, E_RECEIPT_ID = -1070, E_CURRENCY = -1071, E_PASSWORD_LENGTH = -1100,
    E_EJ_END = -1101, E_RECEIPT_NO_OR_ZNO = -1102, E_PAYMENT_IN_PROGRESS = -1103,
    E_BARCODE_LENGTH = -1104, E_INFO_LENGTH = -1105, E_TCKN = -1106, E_HEADER_LENGTH = -1107,
    E_HEADER_NO = -1108, E_LCD_TITLE = -1109, E_LCD_TEXT = -1110, E_CUSTOMER_LCD = -1111,
    E_PAYMENT_TYPE = -1113
};

static const struct { int code; const char *text; } errors[] = {
    {OK, "Success"}, {E_NOT_REGISTERED, "Device not registered"}, {E_GENERIC, "Generic error"},
    {E_MATCH, "Receipt id does not match the open receipt"},
    {E_RECEIPT_LIMIT, "Receipt limit exceeded"}, {E_SECTION_LIMIT, "Section limit exceeded"},
    {E_SECTION, "Section not defined"}, {E_VAT, "VAT not defined"}, {E_PLU, "PLU not defined"},
    {E_PAY_AMOUNT, "Payment amount not allowed for this payment type"},
    {E_MAX_ITEM, "Too many items"}, {E_VOID_DISCOUNT, "Void after item discount"},
    {E_VOID_PAYMENT, "Void after payment"}, {E_BANK_REFUSED, "Operation refused by bank app"},
    {E_NO_RECORD, "No record found for report"}, {E_CASHIER_LOGIN, "Cashier login required"},
    {E_ADMIN_LOGIN, "Admin login required"}, {E_INVALID_PARA, "Invalid parameter"},
    {E_PIC_FORMAT, "Picture format not supported"}, {E_BUSY, "Busy"},
    {E_NOT_FOUND, "Terminal not found"}, {E_TNO_NULL, "Terminal number is null"},
    {E_TNO_LENGTH, "Terminal number length"}, {E_TNO_FORMAT, "Terminal number format"},
    {E_IFACE_NAME, "Serial interface name"}, {E_IFACE_ADDED, "Serial interface already added"},
    {E_TNO_ADDED, "Terminal already added"}, {E_DESCR_LENGTH, "Description length"},
    {E_MULTI_SECTION, "Multiple sections for tax"},
    {E_NO_SECTION_FOR_TAX, "No section for tax"},
    {E_CACHE_DISABLED, "Section VAT cache disabled"}, {E_TAXID, "Tax id length"},
    {E_SERIAL, "Invoice serial length"}, {E_NOT_PAIRED, "Device not paired"},
    {E_RECEIPT_ID, "Invalid receipt id"}, {E_CURRENCY, "Invalid currency id"},
    {E_PASSWORD_LENGTH, "Cashier password length"}, {E_EJ_END, "End of EJ report"},
    {E_RECEIPT_NO_OR_ZNO, "Invalid sale receipt no or Z no"},
    {E_PAYMENT_IN_PROGRESS, "Payment in progress"}, {E_BARCODE_LENGTH, "Barcode length"},
    {E_INFO_LENGTH, "Info line length"}, {E_TCKN, "TCKN length"},
    {E_HEADER_LENGTH, "Header line length"}, {E_HEADER_NO, "Header line number"},
    {E_LCD_TITLE, "LCD title length"}, {E_LCD_TEXT, "LCD text length"},
    {E_CUSTOMER_LCD, "Customer LCD text length"}, {E_PAYMENT_TYPE, "Unsupported payment type"},
};

/* Device states of DeviceStatus; the status callbacks carry them in the status word's top byte. */
enum { ST_DISCONNECTED = 1, ST_PAIRED = 4, ST_NOT_REGISTERED = 5 };
enum { PT_CASH = 1, PT_CREDIT_CARD = 2, PT_FOOD_CARD = 3 };
enum { DOC_NONE, DOC_ALL, DOC_Z, DOC_RECEIPT, DOC_INFO };  /* EJReportMode plus info receipts */
enum { R_OPEN = 1, R_PAYMENT, R_CLOSED, R_VOIDED };

#define MAX_TERMINALS 1024
#define MAX_SECTIONS 8
#define MAX_VATS 8
#define MAX_CURRENCIES 6
#define MAX_PLUS 1000
#define MAX_ITEMS 60
#define MAX_CASHIERS 4
#define MAX_HEADER_LINES 6
#define MAX_BASKETS 8
#define ADMIN_PASSWORD 1234 /* the stand-in register's factory admin password */

#pragma pack(push, 1)
typedef struct { int vat_id, vat_rate; } VAT_TABLE;
typedef struct { int vat_count; VAT_TABLE table[8]; } VATS_TABLE;
typedef struct { char descr[32]; int sectionId, price, vatId, limit; } SECTION_TABLE;
typedef struct { int section_count; SECTION_TABLE table[8]; } SECTIONS_TABLE;
typedef struct { char descr[32]; int id, rate; } CURRENCY_TABLE;
typedef struct { char descr[32]; int id; char password[4]; int status; } CASHIER_INFO;
typedef struct { char descr[32]; int lineNo, style; } HEADER_INFO;
typedef struct { char descr[16]; int plu, price, section; char unit[4]; char barcode[16]; } PLU_TABLE;
typedef struct { int plu_count; PLU_TABLE table[30]; } PLUS_TABLE;
typedef struct { int plu_no, qty, amount; } PLU_SALE_RECORD;
typedef struct { int day, month, year; } FISCAL_REPORT_DATE;
typedef struct { int beginline_no, endline_no, mode; char terminal_no[13]; } EJ_REPORT_HANDLE;
typedef struct { int minute, hour, day, month, year; } EJ_REPORT_DATE;
typedef struct { char terminal_id[13]; } TERMINAL_ID;
typedef struct { int count, index; TERMINAL_ID ids[1024]; } DEVICE_LIST;
typedef struct { int id; char name[33]; } OPERATOR_ID_BANK_PAIR;
typedef struct { int count, index; OPERATOR_ID_BANK_PAIR banks[256]; } BANK_LIST_HANDLE;
typedef struct { char descr[32]; int status_code; } RECEIPIT_STATUS;
typedef struct { char descr[24]; int qty, price, section, plu, discount, surcharge; } ITEM_DETAILS;
typedef struct { char descr[24]; int type, operator_id, amount; } CREDIT_ITEM_DETAILS;
typedef struct {
    int date, time, timestamp, receipt_no, z_no, total_vat, net_total, payment_cash, payment_ccard,
        payment_credit, payment_currency, item_count;
    ITEM_DETAILS items[60];
    int credit_item_count;
    CREDIT_ITEM_DETAILS credit_items[60];
} SALE_RECEIPT_DETAILS;
typedef struct {
    int is_payment_completed, change, date, time, timestamp, receipt_no, z_no, receipt_id,
        total_vat, net_total, payment_cash, payment_ccard, payment_credit, payment_currency,
        item_count;
} PAYMENT_DETAILS;
typedef struct { char terminal_no[13]; int status; } TERMINAL_STATUS;
typedef struct { char name[24]; } NAME24;
typedef struct {
    int date, time, receipt_no, z_no, ej_no, surcharge_quantity, discount_quantity,
        itemcancel_quantity, fiscal_receipt_num, nonfiscal_receipt_num, sale_receipt_num,
        void_receipt_num, invoice_receipt_num, food_receipt_num, parking_receipt_num,
        surcharge_total, discount_total, cash_total, credit_total, creditcard_total,
        void_receipt_total, itemcancel_total, invoice_receipt_total, food_receipt_total, z_total,
        z_totalvat, cumulative_total, cumulative_vat;
    unsigned section_entry_count;
    int section_amount[12]; NAME24 section_name[12]; int section_quantity[12];
    unsigned currency_entry_count;
    int currency_total[6]; NAME24 currency_name[6]; int currency_totalinlocal[6];
    unsigned vat_entry_count;
    int vat_total[8], vat_rate[8], vat_totalvat[8];
} DAILY_DATA;
typedef struct {
    int z_index, ej_no, date, time, z_total, z_total_vat, cumulative_total, cumulative_vat;
} OLD_DAILY_RESULT;
typedef struct {
    int first_z_z_no, first_z_receipt_no, first_z_date, first_z_time, last_z_z_no,
        last_z_receipt_no, last_z_date, last_z_time, first_sale_z_no, first_sale_receipt_no,
        first_sale_date, first_sale_time, last_sale_z_no, last_sale_receipt_no, last_sale_date,
        last_sale_time;
} EJ_DETAILS;
typedef struct { int classno; NAME24 names[4]; } STUDENTS;
#pragma pack(pop)

typedef void (*status_cb)(TERMINAL_STATUS);
typedef void (*unregistered_cb)(void);
typedef void (*payment_cb)(int);
typedef void (*payment_detailed_cb)(int, PAYMENT_DETAILS *);

/* A sale line: price, discount and surcharge in hundredths, qty in ten-thousandths. */
typedef struct { char descr[25]; int plu, section, vat, qty, price, discount, surcharge; } item_t;
typedef struct { int used, id, n; item_t items[MAX_ITEMS]; int dtype[MAX_ITEMS]; double dval[MAX_ITEMS]; } basket_t;
typedef struct {
    int defined, section, price, sold_qty, sold_amount;
    char descr[17], unit[5], barcode[17];
} plu_t;
typedef struct { int used, id, n; plu_t plus[30]; int numbers[30]; } plu_cache_t;
typedef struct {
    int id, no, z, state, date, time, timestamp, invoice, food;
    int nitems; item_t items[MAX_ITEMS];
    int ncredit; CREDIT_ITEM_DETAILS credit[MAX_ITEMS];
    int paid, cash, ccard, credit_pay, currency, change, discounts, surcharges, cancels, cancel_total;
    int cur_paid[MAX_CURRENCIES], cur_local[MAX_CURRENCIES];
} receipt_t;
typedef struct { int doc, z, no; long long when; char text[64]; } line_t;

typedef struct {
    char no[13];
    int status, last_error, active_cashier, admin, receipt_limit;
    status_cb cb;
    struct { int defined; char descr[33]; int price, vat, limit; } sections[MAX_SECTIONS];
    int vats[MAX_VATS]; /* rate in hundredths, -1 while undefined */
    struct { int defined; char descr[33]; int rate; } currencies[MAX_CURRENCIES];
    struct { int defined, status; char descr[33], password[5]; } cashiers[MAX_CASHIERS];
    struct { char descr[33]; int style; } header[MAX_HEADER_LINES];
    char logo[64]; int logo_active, logo_location;
    plu_t plus[MAX_PLUS];
    basket_t baskets[2][MAX_BASKETS]; /* [0] plain, [1] with discount */
    plu_cache_t caches[MAX_BASKETS];
    receipt_t *receipts; int nreceipts, open, last_id, receipt_no;
    DAILY_DATA *zs; int nz, day_nonfiscal, cumulative_total, cumulative_vat;
    line_t *lines; int nlines, doc, doc_z, doc_no;
    int batch_count, batch_total;
    EJ_REPORT_HANDLE handle;
    char ej_line[64];
} term_t;

static term_t *terminals[MAX_TERMINALS];
static int nterminals, service_started, vat_cache_enabled = 1;
static unsigned payment_timeout;
static status_cb monitor_cb;
static unregistered_cb monitor_unregistered_cb;
static char *serial_ifaces[16];
static int nifaces;

static const OPERATOR_ID_BANK_PAIR operators[] = {
    {67, "YAPI KREDI"}, {62, "GARANTI BANKASI"}, {46, "AKBANK"}, {64, "IS BANKASI"},
    {10, "ZIRAAT BANKASI"}, {12, "HALK BANKASI"}, {15, "VAKIFBANK"}, {32, "TEB"},
    {59, "SEKERBANK"}, {71, "FORTISBANK"}, {92, "CITIBANK"}, {99, "INGBANK"}, {100, "ADABANK"},
    {111, "QNB FINANS BANK"}, {123, "HSBC"}, {124, "ALTERNATIFBANK"}, {125, "BURGAN BANK"},
    {134, "DENIZBANK"}, {135, "ANADOLUBANK"}, {203, "ALBARAKA"}, {205, "KUVEYT TURK"},
    {206, "TURKIYE FINANS"}, {208, "BANK ASYA"}, {109, "ICBC"}, {103, "FIBA"},
    {1001, "EDENRED"}, {1002, "MULTINET"}, {1003, "SETCARD"},
};
#define NOPERATORS ((int)(sizeof operators / sizeof operators[0]))
#define FIRST_FOOD_OPERATOR 1000

/* ---------------------------------------------------------------- helpers */

static const char *S(const char *s) { return s ? s : ""; }
static int cents(double v) { return (int)llround(v * 100); }
static int ten_thousandths(double v) { return (int)llround(v * 10000); }
static int amount_of(const item_t *it) { return (int)llround((double)it->qty * it->price / 10000); }
static int net_of(const item_t *it) { return amount_of(it) - it->discount + it->surcharge; }
static int vat_part(int gross, int rate) { return (int)llround((double)gross * rate / (10000 + rate)); }

static const char *money(long long v)
{
    static char bufs[8][24];
    static int k;
    char *b = bufs[k++ & 7];
    snprintf(b, 24, "%s%lld.%02lld", v < 0 ? "-" : "", llabs(v) / 100, llabs(v) % 100);
    return b;
}

static void now(int *date, int *tm, int *stamp)
{
    time_t t = time(NULL);
    struct tm l;
    localtime_r(&t, &l);
    *date = (l.tm_year + 1900) * 10000 + (l.tm_mon + 1) * 100 + l.tm_mday;
    *tm = l.tm_hour * 10000 + l.tm_min * 100 + l.tm_sec;
    if (stamp)
        *stamp = (int)t;
}

/* yyyymmddhhmm, the key journal lines and EJ date ranges are compared on */
static long long when_now(void)
{
    int d, t;
    now(&d, &t, NULL);
    return (long long)d * 10000 + t / 100;
}

static term_t *find(const char *no)
{
    for (int i = 0; no && i < nterminals; i++)
        if (strcmp(terminals[i]->no, no) == 0)
            return terminals[i];
    return NULL;
}

static int fail(term_t *t, int code)
{
    t->last_error = code;
    return code;
}

/* Looks up a paired terminal for a register operation, or returns the refusal. */
#define TERM(t, no)                                \
    term_t *t = find(no);                          \
    if (!t)                                        \
        return E_NOT_FOUND;                        \
    if (t->status != ST_PAIRED)                    \
        return fail(t, E_NOT_PAIRED)

static void emit(term_t *t, int journal, const char *fmt, va_list ap)
{
    char text[64];
    vsnprintf(text, sizeof text, fmt, ap);
    printf("%s %s\n", t->no, text);
    fflush(stdout);
    if (!journal || !t->doc)
        return;
    t->lines = realloc(t->lines, (t->nlines + 1) * sizeof(line_t));
    line_t *l = &t->lines[t->nlines++];
    l->doc = t->doc;
    l->z = t->doc_z;
    l->no = t->doc_no;
    l->when = when_now();
    strcpy(l->text, text);
}

/* What the printer prints; inside a receipt or Z report it also goes into the journal. */
static void prt(term_t *t, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    emit(t, 1, fmt, ap);
    va_end(ap);
}

/* What a display shows or the drawer does: standard output only. */
static void show(term_t *t, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    emit(t, 0, fmt, ap);
    va_end(ap);
}

static void copy_field(char *dst, const char *src, size_t size)
{
    memset(dst, 0, size);
    memcpy(dst, src, strlen(src) < size ? strlen(src) : size);
}

static void set_status(term_t *t, int status)
{
    TERMINAL_STATUS s;
    t->status = status;
    copy_field(s.terminal_no, t->no, sizeof s.terminal_no);
    s.status = status << 24;
    if (t->cb)
        t->cb(s);
    if (monitor_cb)
        monitor_cb(s);
}

static receipt_t *open_receipt(term_t *t) { return t->open < 0 ? NULL : &t->receipts[t->open]; }

static receipt_t *receipt_by_id(term_t *t, int id)
{
    for (int i = 0; i < t->nreceipts; i++)
        if (t->receipts[i].id == id)
            return &t->receipts[i];
    return NULL;
}

static int total_of(const receipt_t *r)
{
    int total = 0;
    for (int i = 0; i < r->nitems; i++)
        total += net_of(&r->items[i]);
    return total;
}

static int vat_of(const receipt_t *r)
{
    int vat = 0;
    for (int i = 0; i < r->nitems; i++)
        vat += vat_part(net_of(&r->items[i]), r->items[i].vat);
    return vat;
}

static const char *operator_name(int id)
{
    for (int i = 0; i < NOPERATORS; i++)
        if (operators[i].id == id)
            return operators[i].name;
    return NULL;
}

/* ---------------------------------------------------------------- devices and service */

static int check_no(const char *no)
{
    if (!no)
        return E_TNO_NULL;
    if (!*no || strlen(no) > 12)
        return E_TNO_LENGTH;
    for (const char *p = no; *p; p++)
        if (!((*p >= '0' && *p <= '9') || (*p >= 'A' && *p <= 'Z') || (*p >= 'a' && *p <= 'z')))
            return E_TNO_FORMAT;
    return OK;
}

/* Registers a terminal; once the service runs it pairs at once. */
static int add_device(const char *no)
{
    int ret = check_no(no);
    if (ret != OK)
        return ret;
    if (find(no))
        return E_TNO_ADDED;
    if (nterminals == MAX_TERMINALS)
        return E_GENERIC;
    term_t *t = calloc(1, sizeof *t);
    strcpy(t->no, no);
    t->open = -1;
    for (int i = 0; i < MAX_VATS; i++)
        t->vats[i] = -1;
    for (int i = 0; i < MAX_HEADER_LINES; i++)
        t->header[i].style = 1;
    terminals[nterminals++] = t;
    t->status = ST_DISCONNECTED;
    if (service_started)
        set_status(t, ST_PAIRED);
    return OK;
}

int AR_config_add_device(const char *terminal_no) { return add_device(terminal_no); }
int AR_config_insert_device(const char *terminal_no) { return add_device(terminal_no); }

int AR_config_remove_device(const char *terminal_no)
{
    term_t *t = find(terminal_no);
    if (!t)
        return E_NOT_FOUND;
    int i = 0;
    while (terminals[i] != t)
        i++;
    terminals[i] = terminals[--nterminals];
    set_status(t, ST_NOT_REGISTERED);
    free(t->receipts);
    free(t->zs);
    free(t->lines);
    free(t);
    return OK;
}

static int add_iface(const char *iface)
{
    if (!iface || !*iface || strlen(iface) > 63)
        return E_IFACE_NAME;
    for (int i = 0; i < nifaces; i++)
        if (strcmp(serial_ifaces[i], iface) == 0)
            return E_IFACE_ADDED;
    if (nifaces == 16)
        return E_GENERIC;
    serial_ifaces[nifaces++] = strdup(iface);
    return OK;
}

int AR_config_add_serial_interface(const char *iface) { return add_iface(iface); }
int AR_config_insert_serial_interface(const char *iface) { return add_iface(iface); }

int AR_is_device_registered(const char *terminal_no)
{
    return find(terminal_no) ? OK : E_NOT_REGISTERED;
}

int CS_AR_get_device_list(int status, DEVICE_LIST *list)
{
    if (status < 0 || status > ST_NOT_REGISTERED)
        return E_INVALID_PARA;
    list->count = list->index = 0;
    for (int i = 0; i < nterminals; i++)
        if (status == 0 || terminals[i]->status == status)
            copy_field(list->ids[list->count++].terminal_id, terminals[i]->no, 13);
    return OK;
}

int AR_start_service(void)
{
    service_started = 1;
    for (int i = 0; i < nterminals; i++)
        if (terminals[i]->status != ST_PAIRED)
            set_status(terminals[i], ST_PAIRED);
    return OK;
}

int AR_is_device_paired(const char *terminal_no)
{
    term_t *t = find(terminal_no);
    return t && t->status == ST_PAIRED;
}

int AR_get_device_status(const char *terminal_no)
{
    term_t *t = find(terminal_no);
    return t ? t->status : ST_NOT_REGISTERED;
}

int AR_set_device_status_changed_cb(const char *terminal_no, status_cb cb)
{
    term_t *t = find(terminal_no);
    if (!t)
        return E_NOT_FOUND;
    t->cb = cb;
    return OK;
}

/* Stores the callbacks and reports every registered device's current state to cb at once. */
int AR_monitor_devices(status_cb cb, unregistered_cb unreg_cb)
{
    TERMINAL_STATUS s;
    monitor_cb = cb;
    monitor_unregistered_cb = unreg_cb;
    for (int i = 0; cb && i < nterminals; i++) {
        copy_field(s.terminal_no, terminals[i]->no, sizeof s.terminal_no);
        s.status = terminals[i]->status << 24;
        cb(s);
    }
    return OK;
}

/* ---------------------------------------------------------------- errors and identity */

const char *AR_strerror(int code)
{
    for (size_t i = 0; i < sizeof errors / sizeof errors[0]; i++)
        if (errors[i].code == code)
            return errors[i].text;
    return "Unknown error";
}

const char *AR_get_last_error(const char *terminal_no)
{
    term_t *t = find(terminal_no);
    return AR_strerror(t ? t->last_error : E_NOT_FOUND);
}

int AR_get_okc_model(const char *terminal_no, const char **model)
{
    TERM(t, terminal_no);
    *model = "Stand-in register";
    return OK;
}

int AR_get_okc_software_version(const char *terminal_no, const char **version)
{
    TERM(t, terminal_no);
    *version = "stand-in 1.0";
    return OK;
}

int AR_get_libAppExternal_version(const char **version)
{
    *version = "stand-in 1.0";
    return OK;
}

int AR_get_libAppExternalEasy_version(const char **version)
{
    *version = "stand-in 1.0";
    return OK;
}

/* The bank applications of the register: every operator below the food card operators. */
BANK_LIST_HANDLE *CS_AR_get_bank_list(void)
{
    static BANK_LIST_HANDLE list;
    list.count = list.index = 0;
    for (int i = 0; i < NOPERATORS; i++)
        if (operators[i].id < FIRST_FOOD_OPERATOR)
            list.banks[list.count++] = operators[i];
    return &list;
}

const char *AR_get_bank_name(int operator_id) { return operator_name(operator_id); }

/* ---------------------------------------------------------------- cashiers */

int AR_set_cashier(const char *terminal_no, int id, const char *descr, const char *password, int status)
{
    TERM(t, terminal_no);
    if (id < 1 || id > MAX_CASHIERS || (status != 1 && status != 2) || strlen(S(descr)) > 32)
        return fail(t, E_INVALID_PARA);
    if (!password || !*password || strlen(password) > 4)
        return fail(t, E_PASSWORD_LENGTH);
    t->cashiers[id - 1].defined = 1;
    t->cashiers[id - 1].status = status;
    strcpy(t->cashiers[id - 1].descr, S(descr));
    strcpy(t->cashiers[id - 1].password, password);
    return OK;
}

static int fill_cashier(term_t *t, int id, CASHIER_INFO *c)
{
    if (id < 1 || id > MAX_CASHIERS || !t->cashiers[id - 1].defined)
        return fail(t, E_INVALID_PARA);
    copy_field(c->descr, t->cashiers[id - 1].descr, sizeof c->descr);
    copy_field(c->password, t->cashiers[id - 1].password, sizeof c->password);
    c->id = id;
    c->status = t->cashiers[id - 1].status;
    return OK;
}

int AR_get_cashier(const char *terminal_no, int id, CASHIER_INFO *cashier)
{
    TERM(t, terminal_no);
    return fill_cashier(t, id, cashier);
}

int AR_get_active_cashier(const char *terminal_no, CASHIER_INFO *cashier)
{
    TERM(t, terminal_no);
    if (!t->active_cashier)
        return fail(t, E_CASHIER_LOGIN);
    return fill_cashier(t, t->active_cashier, cashier);
}

int AR_login_cashier(const char *terminal_no, int id, const char *password)
{
    TERM(t, terminal_no);
    if (id < 1 || id > MAX_CASHIERS || !t->cashiers[id - 1].defined)
        return fail(t, E_INVALID_PARA);
    if (t->cashiers[id - 1].status != 1 || strcmp(t->cashiers[id - 1].password, S(password)) != 0)
        return fail(t, E_CASHIER_LOGIN);
    t->active_cashier = id;
    return OK;
}

int AR_login_admin(const char *terminal_no, int password)
{
    TERM(t, terminal_no);
    if (password != ADMIN_PASSWORD)
        return fail(t, E_ADMIN_LOGIN);
    t->admin = 1;
    return OK;
}

/* ---------------------------------------------------------------- header and logo */

int AR_set_header_line(const char *terminal_no, int line_no, const char *descr, int style)
{
    TERM(t, terminal_no);
    if (line_no < 1 || line_no > MAX_HEADER_LINES)
        return fail(t, E_HEADER_NO);
    if (strlen(S(descr)) > 32)
        return fail(t, E_HEADER_LENGTH);
    if (style < 1 || style > 3)
        return fail(t, E_INVALID_PARA);
    strcpy(t->header[line_no - 1].descr, S(descr));
    t->header[line_no - 1].style = style;
    return OK;
}

int AR_get_header_line(const char *terminal_no, int line_no, HEADER_INFO *header)
{
    TERM(t, terminal_no);
    if (line_no < 1 || line_no > MAX_HEADER_LINES)
        return fail(t, E_HEADER_NO);
    copy_field(header->descr, t->header[line_no - 1].descr, sizeof header->descr);
    header->lineNo = line_no;
    header->style = t->header[line_no - 1].style;
    return OK;
}

/* An active logo must be a readable BMP file; receipts then print it at its location. */
int AR_program_merchant_logo(const char *terminal_no, const char *path, int status, int location)
{
    TERM(t, terminal_no);
    char magic[2] = {0};
    if ((status != 1 && status != 2) || (location != 1 && location != 2))
        return fail(t, E_INVALID_PARA);
    if (status == 1) {
        FILE *f = fopen(S(path), "rb");
        if (!f)
            return fail(t, E_INVALID_PARA);
        size_t n = fread(magic, 1, 2, f);
        fclose(f);
        if (n != 2 || magic[0] != 'B' || magic[1] != 'M')
            return fail(t, E_PIC_FORMAT);
        const char *base = strrchr(path, '/');
        snprintf(t->logo, sizeof t->logo, "%s", base ? base + 1 : path);
    }
    t->logo_active = status == 1;
    t->logo_location = location;
    return OK;
}

static void print_logo(term_t *t, int location)
{
    if (t->logo_active && t->logo_location == location)
        prt(t, "[LOGO %s]", t->logo);
}

/* ---------------------------------------------------------------- printer, drawer, displays */

int AR_print_main_lcd_text(const char *terminal_no, const char *title, const char *text, int mode)
{
    TERM(t, terminal_no);
    if (strlen(S(title)) > 20)
        return fail(t, E_LCD_TITLE);
    if (strlen(S(text)) > 40)
        return fail(t, E_LCD_TEXT);
    if (mode == 1)
        show(t, "LCD CLEAR");
    show(t, "LCD %s: %s", S(title), S(text));
    return OK;
}

int AR_print_customer_lcd_text(const char *terminal_no, const char *text)
{
    TERM(t, terminal_no);
    if (strlen(S(text)) > 20)
        return fail(t, E_CUSTOMER_LCD);
    show(t, "CUSTOMER LCD: %s", S(text));
    return OK;
}

int AR_close_lcd_info_screen(const char *terminal_no)
{
    TERM(t, terminal_no);
    show(t, "LCD CLOSED");
    return OK;
}

int AR_feed_printer_paper(const char *terminal_no, int count)
{
    TERM(t, terminal_no);
    if (count < 1 || count > 20)
        return fail(t, E_INVALID_PARA);
    prt(t, "FEED %d", count);
    return OK;
}

int AR_open_drawer(const char *terminal_no)
{
    TERM(t, terminal_no);
    show(t, "DRAWER OPEN");
    return OK;
}

int AR_print_barcode(const char *terminal_no, int type, const char *barcode)
{
    TERM(t, terminal_no);
    if (type != 1)
        return fail(t, E_INVALID_PARA);
    if (!*S(barcode) || strlen(barcode) > 32)
        return fail(t, E_BARCODE_LENGTH);
    prt(t, "BARCODE %s", barcode);
    return OK;
}

int AR_print_info_lines(const char *terminal_no, int location, int style, const char *text)
{
    TERM(t, terminal_no);
    if (location < 1 || location > 4 || style < 1 || style > 2)
        return fail(t, E_INVALID_PARA);
    if (strlen(S(text)) > 48)
        return fail(t, E_INFO_LENGTH);
    prt(t, "%s%s", style == 2 ? "**" : "", S(text));
    return OK;
}

/* ---------------------------------------------------------------- settings */

int AR_set_payment_timeout(unsigned timeout)
{
    payment_timeout = timeout;
    return OK;
}

int AR_get_payment_timeout(void) { return (int)payment_timeout; }

/* The limit of a receipt's total in hundredths; 0 sets no limit. */
int CS_AR_set_receipt_limit(const char *terminal_no, int limit)
{
    TERM(t, terminal_no);
    if (limit < 0)
        return fail(t, E_INVALID_PARA);
    t->receipt_limit = limit;
    return OK;
}

int AR_get_receipt_limit(const char *terminal_no, double *limit)
{
    TERM(t, terminal_no);
    *limit = t->receipt_limit / 100.0;
    return OK;
}

/* ---------------------------------------------------------------- tables */

int AR_set_vat_table(const char *terminal_no, int id, double rate)
{
    TERM(t, terminal_no);
    if (id < 1 || id > MAX_VATS || rate < 0 || rate > 100)
        return fail(t, E_INVALID_PARA);
    t->vats[id - 1] = cents(rate);
    return OK;
}

int AR_get_vat_rate(const char *terminal_no, int id, double *rate)
{
    TERM(t, terminal_no);
    if (id < 1 || id > MAX_VATS || t->vats[id - 1] < 0)
        return fail(t, E_VAT);
    *rate = t->vats[id - 1] / 100.0;
    return OK;
}

int CS_AR_get_vats_table(const char *terminal_no, VATS_TABLE *table)
{
    TERM(t, terminal_no);
    table->vat_count = 0;
    for (int i = 0; i < MAX_VATS; i++)
        if (t->vats[i] >= 0) {
            table->table[table->vat_count].vat_id = i + 1;
            table->table[table->vat_count++].vat_rate = t->vats[i];
        }
    return OK;
}

/* Price and limit arrive in currency units; 0 leaves a section without a limit. */
int AR_set_section_table(const char *terminal_no, const char *descr, int id, double price, int vat_id, double limit)
{
    TERM(t, terminal_no);
    if (id < 1 || id > MAX_SECTIONS || price < 0 || limit < 0)
        return fail(t, E_INVALID_PARA);
    if (!*S(descr) || strlen(descr) > 32)
        return fail(t, E_DESCR_LENGTH);
    if (vat_id < 1 || vat_id > MAX_VATS || t->vats[vat_id - 1] < 0)
        return fail(t, E_VAT);
    t->sections[id - 1].defined = 1;
    strcpy(t->sections[id - 1].descr, descr);
    t->sections[id - 1].price = cents(price);
    t->sections[id - 1].vat = vat_id;
    t->sections[id - 1].limit = cents(limit);
    return OK;
}

static void fill_section(term_t *t, int id, SECTION_TABLE *s)
{
    copy_field(s->descr, t->sections[id - 1].descr, sizeof s->descr);
    s->sectionId = id;
    s->price = t->sections[id - 1].price;
    s->vatId = t->sections[id - 1].vat;
    s->limit = t->sections[id - 1].limit;
}

int CS_AR_get_section_table(const char *terminal_no, int id, SECTION_TABLE *table)
{
    TERM(t, terminal_no);
    if (id < 1 || id > MAX_SECTIONS || !t->sections[id - 1].defined)
        return fail(t, E_SECTION);
    fill_section(t, id, table);
    return OK;
}

int CS_AR_get_sections_table(const char *terminal_no, SECTIONS_TABLE *table)
{
    TERM(t, terminal_no);
    table->section_count = 0;
    for (int id = 1; id <= MAX_SECTIONS; id++)
        if (t->sections[id - 1].defined)
            fill_section(t, id, &table->table[table->section_count++]);
    return OK;
}

/* Once disabled, items sold by VAT rate can no longer be matched to a section. */
int AR_disable_section_vat_cache(void)
{
    vat_cache_enabled = 0;
    return OK;
}

/* The one section whose VAT rate is vat percent, or the refusal. */
static int section_for_vat(term_t *t, double vat, int *section)
{
    int found = 0;
    if (!vat_cache_enabled)
        return fail(t, E_CACHE_DISABLED);
    for (int id = 1; id <= MAX_SECTIONS; id++)
        if (t->sections[id - 1].defined && t->vats[t->sections[id - 1].vat - 1] == cents(vat)) {
            *section = id;
            found++;
        }
    return found == 1 ? OK : fail(t, found ? E_MULTI_SECTION : E_NO_SECTION_FOR_TAX);
}

static int check_plu(term_t *t, plu_t *p, int plu, const char *descr, double price, int section,
                     const char *unit, const char *barcode)
{
    if (plu < 1 || plu >= MAX_PLUS || price < 0 || strlen(S(unit)) > 4)
        return fail(t, E_INVALID_PARA);
    if (!*S(descr) || strlen(descr) > 16)
        return fail(t, E_DESCR_LENGTH);
    if (strlen(S(barcode)) > 16)
        return fail(t, E_BARCODE_LENGTH);
    if (section < 1 || section > MAX_SECTIONS || !t->sections[section - 1].defined)
        return fail(t, E_SECTION);
    memset(p, 0, sizeof *p);
    p->defined = 1;
    p->section = section;
    p->price = cents(price);
    strcpy(p->descr, descr);
    strcpy(p->unit, S(unit));
    strcpy(p->barcode, S(barcode));
    return OK;
}

int AR_set_plu_entry(const char *terminal_no, const char *descr, int plu, double price, int section,
                     const char *unit, const char *barcode)
{
    TERM(t, terminal_no);
    plu_t p;
    int ret = check_plu(t, &p, plu, descr, price, section, unit, barcode);
    if (ret == OK) {
        p.sold_qty = t->plus[plu].sold_qty;
        p.sold_amount = t->plus[plu].sold_amount;
        t->plus[plu] = p;
    }
    return ret;
}

static void fill_plu(term_t *t, int plu, PLU_TABLE *e)
{
    copy_field(e->descr, t->plus[plu].descr, sizeof e->descr);
    copy_field(e->unit, t->plus[plu].unit, sizeof e->unit);
    copy_field(e->barcode, t->plus[plu].barcode, sizeof e->barcode);
    e->plu = plu;
    e->price = t->plus[plu].price;
    e->section = t->plus[plu].section;
}

int CS_AR_get_plu_entry(const char *terminal_no, int plu, PLU_TABLE *table)
{
    TERM(t, terminal_no);
    if (plu < 1 || plu >= MAX_PLUS || !t->plus[plu].defined)
        return fail(t, E_PLU);
    fill_plu(t, plu, table);
    return OK;
}

/* A page of up to 30 defined PLUs from begin_plu on. */
int CS_AR_get_plu_entries(const char *terminal_no, int begin_plu, PLUS_TABLE *table)
{
    TERM(t, terminal_no);
    table->plu_count = 0;
    for (int plu = begin_plu < 1 ? 1 : begin_plu; plu < MAX_PLUS && table->plu_count < 30; plu++)
        if (t->plus[plu].defined)
            fill_plu(t, plu, &table->table[table->plu_count++]);
    return OK;
}

static plu_cache_t *cache_by_id(term_t *t, int id, int create)
{
    plu_cache_t *free_slot = NULL;
    for (int i = 0; i < MAX_BASKETS; i++) {
        if (t->caches[i].used && t->caches[i].id == id)
            return &t->caches[i];
        if (!t->caches[i].used && !free_slot)
            free_slot = &t->caches[i];
    }
    if (!create || !free_slot)
        return NULL;
    memset(free_slot, 0, sizeof *free_slot);
    free_slot->used = 1;
    free_slot->id = id;
    return free_slot;
}

/* Checks a PLU into the cache named by id; AR_set_plu_entries writes the cache into the table. */
int CS_AR_add_plu_entry_to_cache(const char *terminal_no, int id, const char *descr, int plu,
                                 double price, int section, const char *unit, const char *barcode)
{
    TERM(t, terminal_no);
    plu_cache_t *c = cache_by_id(t, id, 1);
    if (!c || c->n == 30)
        return fail(t, E_BUSY);
    int ret = check_plu(t, &c->plus[c->n], plu, descr, price, section, unit, barcode);
    if (ret == OK)
        c->numbers[c->n++] = plu;
    return ret;
}

int AR_set_plu_entries(const char *terminal_no, int id)
{
    TERM(t, terminal_no);
    plu_cache_t *c = cache_by_id(t, id, 0);
    if (!c)
        return fail(t, E_INVALID_PARA);
    for (int i = 0; i < c->n; i++) {
        plu_t *p = &t->plus[c->numbers[i]];
        c->plus[i].sold_qty = p->sold_qty;
        c->plus[i].sold_amount = p->sold_amount;
        *p = c->plus[i];
    }
    c->used = 0;
    return OK;
}

int AR_clear_plu_cache(const char *terminal_no, int id)
{
    TERM(t, terminal_no);
    plu_cache_t *c = cache_by_id(t, id, 0);
    if (!c)
        return fail(t, E_INVALID_PARA);
    c->used = 0;
    return OK;
}

/* Currency ids 1 to 6, one for each currency slot of the daily data; the rate is in TL. */
int AR_set_currency_table(const char *terminal_no, int id, const char *descr, double rate)
{
    TERM(t, terminal_no);
    if (id < 1 || id > MAX_CURRENCIES)
        return fail(t, E_CURRENCY);
    if (!*S(descr) || strlen(descr) > 23 || rate <= 0)
        return fail(t, E_INVALID_PARA);
    t->currencies[id - 1].defined = 1;
    strcpy(t->currencies[id - 1].descr, descr);
    t->currencies[id - 1].rate = ten_thousandths(rate);
    return OK;
}

int CS_AR_get_currency_table(const char *terminal_no, int id, CURRENCY_TABLE *table)
{
    TERM(t, terminal_no);
    if (id < 1 || id > MAX_CURRENCIES || !t->currencies[id - 1].defined)
        return fail(t, E_CURRENCY);
    copy_field(table->descr, t->currencies[id - 1].descr, sizeof table->descr);
    table->id = id;
    table->rate = t->currencies[id - 1].rate;
    return OK;
}

/* ---------------------------------------------------------------- foo */

/* Fills the demo block with the number of registered devices and the first four of them. */
int foo(STUDENTS *students)
{
    memset(students, 0, sizeof *students);
    students->classno = nterminals;
    for (int i = 0; i < nterminals && i < 4; i++)
        strcpy(students->names[i].name, terminals[i]->no);
    return OK;
}

/* ---------------------------------------------------------------- sale receipt */

static int check_rid(term_t *t, int rid, receipt_t **r)
{
    *r = open_receipt(t);
    if (!*r)
        return fail(t, E_RECEIPT_ID);
    return (*r)->id == rid ? OK : fail(t, E_MATCH);
}

/* A logged-in cashier opens a receipt; its id is the return value, its number counts per Z. */
int AR_begin_sale_receipt(const char *terminal_no)
{
    TERM(t, terminal_no);
    if (!t->active_cashier)
        return fail(t, E_CASHIER_LOGIN);
    if (t->open >= 0)
        return fail(t, E_BUSY);
    t->receipts = realloc(t->receipts, (t->nreceipts + 1) * sizeof(receipt_t));
    receipt_t *r = &t->receipts[t->nreceipts];
    memset(r, 0, sizeof *r);
    r->id = ++t->last_id;
    r->no = ++t->receipt_no;
    r->z = t->nz + 1;
    r->state = R_OPEN;
    t->open = t->nreceipts++;
    t->doc = DOC_RECEIPT;
    t->doc_z = r->z;
    t->doc_no = r->no;
    print_logo(t, 1);
    for (int i = 0; i < MAX_HEADER_LINES; i++)
        if (*t->header[i].descr)
            prt(t, "%s", t->header[i].descr);
    prt(t, "CASHIER %s", t->cashiers[t->active_cashier - 1].descr);
    return r->id;
}

/*
 * Sells one line into the open receipt. A PLU brings its section, and its description and price
 * where none is given; a section brings its VAT rate, and its price where none is given. qty is in
 * ten-thousandths and price in hundredths; dtype 1 discounts dval percent, 2 dval in currency.
 */
static int sell(term_t *t, const char *descr, int plu, int qty, int section, int price, int dtype, double dval)
{
    receipt_t *r = open_receipt(t);
    item_t it;
    if (!r)
        return fail(t, E_RECEIPT_ID);
    if (r->paid)
        return fail(t, E_PAYMENT_IN_PROGRESS);
    if (r->nitems == MAX_ITEMS)
        return fail(t, E_MAX_ITEM);
    if (plu) {
        if (plu < 1 || plu >= MAX_PLUS || !t->plus[plu].defined)
            return fail(t, E_PLU);
        section = t->plus[plu].section;
        descr = *descr ? descr : t->plus[plu].descr;
        price = price ? price : t->plus[plu].price;
    }
    if (section < 1 || section > MAX_SECTIONS || !t->sections[section - 1].defined)
        return fail(t, E_SECTION);
    if (t->vats[t->sections[section - 1].vat - 1] < 0)
        return fail(t, E_VAT);
    if (!*descr || strlen(descr) > 24)
        return fail(t, E_DESCR_LENGTH);
    price = price ? price : t->sections[section - 1].price;
    if (qty <= 0 || price <= 0 || dtype < 0 || dtype > 2 || dval < 0)
        return fail(t, E_INVALID_PARA);
    memset(&it, 0, sizeof it);
    strcpy(it.descr, descr);
    it.plu = plu;
    it.section = section;
    it.vat = t->vats[t->sections[section - 1].vat - 1];
    it.qty = qty;
    it.price = price;
    it.discount = dtype == 1 ? (int)llround(amount_of(&it) * dval / 100) : dtype == 2 ? cents(dval) : 0;
    if (it.discount > amount_of(&it))
        return fail(t, E_INVALID_PARA);
    if (t->sections[section - 1].limit && price > t->sections[section - 1].limit)
        return fail(t, E_SECTION_LIMIT);
    if (t->receipt_limit && total_of(r) + net_of(&it) > t->receipt_limit)
        return fail(t, E_RECEIPT_LIMIT);
    r->items[r->nitems++] = it;
    prt(t, "%s %g x %s %%%s %s", descr, qty / 10000.0, money(price), money(it.vat), money(amount_of(&it)));
    if (it.discount) {
        r->discounts++;
        prt(t, "DISCOUNT %s", money(-it.discount));
    }
    return OK;
}

int AR_print_receipt_product_item(const char *terminal_no, const char *descr, int plu, double qty, int section, double price)
{
    TERM(t, terminal_no);
    return sell(t, S(descr), plu, ten_thousandths(qty), section, cents(price), 0, 0);
}

int AR_print_receipt_product_item_by_vat(const char *terminal_no, int rid, double vat, const char *descr, int plu, double qty, double price)
{
    TERM(t, terminal_no);
    receipt_t *r;
    int section, ret = check_rid(t, rid, &r);
    if (ret == OK)
        ret = section_for_vat(t, vat, &section);
    return ret == OK ? sell(t, S(descr), plu, ten_thousandths(qty), section, cents(price), 0, 0) : ret;
}

/*
 * A discount or surcharge (mode 1 by rate, 2 by amount) on the last item (types 1 and 5) or on
 * the subtotal (2, 3, 6, 7), spread over the items in proportion to their amounts; types 3 and 7
 * print nothing.
 */
static int adjust(term_t *t, receipt_t *r, const char *descr, int mode, int type, double value)
{
    int discount = type >= 1 && type <= 3, first = type == 1 || type == 5 ? r->nitems - 1 : 0;
    int base = 0, amount, left;
    if ((mode != 1 && mode != 2) || (!discount && (type < 5 || type > 7)) || value <= 0 ||
        (mode == 1 && value > 100))
        return fail(t, E_INVALID_PARA);
    if (r->paid)
        return fail(t, E_PAYMENT_IN_PROGRESS);
    for (int i = first < 0 ? 0 : first; i < r->nitems; i++)
        base += net_of(&r->items[i]);
    amount = mode == 1 ? (int)llround(base * value / 100) : cents(value);
    if (base <= 0 || (discount && amount > base))
        return fail(t, E_INVALID_PARA);
    if (!discount && t->receipt_limit && total_of(r) + amount > t->receipt_limit)
        return fail(t, E_RECEIPT_LIMIT);
    left = amount;
    for (int i = first; i < r->nitems; i++) {
        int share = i == r->nitems - 1 ? left : (int)llround((double)amount * net_of(&r->items[i]) / base);
        left -= share;
        if (discount)
            r->items[i].discount += share;
        else
            r->items[i].surcharge += share;
    }
    if (discount)
        r->discounts++;
    else
        r->surcharges++;
    if (type != 3 && type != 7)
        prt(t, "%s %s", *descr ? descr : discount ? "DISCOUNT" : "SURCHARGE", money(discount ? -amount : amount));
    return OK;
}

int AR_receipt_adjustment(const char *terminal_no, const char *descr, int mode, int type, double value, int rid)
{
    TERM(t, terminal_no);
    receipt_t *r;
    int ret = check_rid(t, rid, &r);
    return ret == OK ? adjust(t, r, S(descr), mode, type, value) : ret;
}

/* The patient's identity number and the share the institution pays, taken off the subtotal. */
int AR_print_pharmacy_item(const char *terminal_no, const char *tckn, double amount)
{
    TERM(t, terminal_no);
    receipt_t *r = open_receipt(t);
    if (!r)
        return fail(t, E_RECEIPT_ID);
    if (strlen(S(tckn)) != 11 || strspn(tckn, "0123456789") != 11)
        return fail(t, E_TCKN);
    int ret = adjust(t, r, "PHARMACY", 2, 2, amount);
    if (ret == OK)
        prt(t, "TCKN %s", tckn);
    return ret;
}

/* Takes qty back from the latest matching item: same PLU and price, and for a PLU of 0 the same
 * section and description. */
int AR_print_item_void(const char *terminal_no, const char *descr, int plu, double price, int section, double qty)
{
    TERM(t, terminal_no);
    receipt_t *r = open_receipt(t);
    int q = ten_thousandths(qty), p = cents(price), i, before;
    if (!r)
        return fail(t, E_RECEIPT_ID);
    if (r->paid)
        return fail(t, E_VOID_PAYMENT);
    for (i = r->nitems - 1; i >= 0; i--) {
        item_t *it = &r->items[i];
        if (it->plu == plu && it->price == p && it->qty >= q &&
            (plu || (it->section == section && strcmp(it->descr, S(descr)) == 0)))
            break;
    }
    if (i < 0 || q <= 0)
        return fail(t, E_INVALID_PARA);
    item_t *it = &r->items[i];
    if (it->discount || it->surcharge)
        return fail(t, E_VOID_DISCOUNT);
    before = amount_of(it);
    it->qty -= q;
    r->cancels++;
    r->cancel_total += before - amount_of(it);
    prt(t, "VOID %s %g x %s %s", it->descr, q / 10000.0, money(p), money(amount_of(it) - before));
    if (!it->qty)
        memmove(it, it + 1, (--r->nitems - i) * sizeof(item_t));
    return OK;
}

/* Reads what is left to pay; OnlyRead, the one subtotal type, prints nothing. */
int AR_receipt_subtotal(const char *terminal_no, int rid, double *rest, int type)
{
    TERM(t, terminal_no);
    receipt_t *r;
    int ret = check_rid(t, rid, &r);
    (void)type;
    if (ret == OK)
        *rest = (total_of(r) - r->paid) / 100.0;
    return ret;
}

int AR_query_receipt_status(const char *terminal_no, int rid, RECEIPIT_STATUS *status)
{
    static const char *names[] = {"", "OPEN", "PAYMENT", "CLOSED", "VOIDED"};
    TERM(t, terminal_no);
    receipt_t *r = receipt_by_id(t, rid);
    if (!r)
        return fail(t, E_RECEIPT_ID);
    copy_field(status->descr, names[r->state], sizeof status->descr);
    status->status_code = r->state;
    return OK;
}

/* Ends the open receipt as paid (R_CLOSED) or voided; a paid one counts its PLU sales. */
static void finish(term_t *t, receipt_t *r, int state)
{
    r->state = state;
    now(&r->date, &r->time, &r->timestamp);
    if (state == R_CLOSED) {
        prt(t, "TOTAL %s", money(total_of(r)));
        for (int i = 0; i < r->nitems; i++) {
            int j = 0, gross = 0;
            while (r->items[j].vat != r->items[i].vat)
                j++;
            if (j < i)
                continue;
            for (j = i; j < r->nitems; j++)
                gross += r->items[j].vat == r->items[i].vat ? net_of(&r->items[j]) : 0;
            prt(t, "VAT %%%s %s", money(r->items[i].vat), money(vat_part(gross, r->items[i].vat)));
        }
        if (r->change)
            prt(t, "CHANGE %s", money(r->change));
        for (int i = 0; i < r->nitems; i++)
            if (r->items[i].plu) {
                t->plus[r->items[i].plu].sold_qty += r->items[i].qty;
                t->plus[r->items[i].plu].sold_amount += net_of(&r->items[i]);
            }
    }
    prt(t, "RECEIPT NO %d Z NO %d", r->no, r->z);
    print_logo(t, 2);
    t->doc = DOC_NONE;
    t->open = -1;
}

int AR_print_receipt_void(const char *terminal_no)
{
    TERM(t, terminal_no);
    receipt_t *r = open_receipt(t);
    if (!r)
        return fail(t, E_RECEIPT_ID);
    if (r->paid)
        return fail(t, E_VOID_PAYMENT);
    prt(t, "RECEIPT VOID %s", money(total_of(r)));
    finish(t, r, R_VOIDED);
    return OK;
}

/* ---------------------------------------------------------------- baskets */

static basket_t *basket_by_id(term_t *t, int kind, int id)
{
    for (int i = 0; i < MAX_BASKETS; i++)
        if (t->baskets[kind][i].used && t->baskets[kind][i].id == id)
            return &t->baskets[kind][i];
    return NULL;
}

static int create_basket(const char *terminal_no, int kind, int id)
{
    TERM(t, terminal_no);
    for (int i = 0; !basket_by_id(t, kind, id) && i < MAX_BASKETS; i++)
        if (!t->baskets[kind][i].used) {
            memset(&t->baskets[kind][i], 0, sizeof(basket_t));
            t->baskets[kind][i].used = 1;
            t->baskets[kind][i].id = id;
            return OK;
        }
    return fail(t, E_BUSY);
}

/* Keeps an item for a basket; a section below 1 is looked up from the VAT rate vat. */
static int add_to_basket(const char *terminal_no, int kind, int id, const char *descr, int plu,
                         double qty, int section, double vat, double price, int dtype, double dval)
{
    TERM(t, terminal_no);
    basket_t *b = basket_by_id(t, kind, id);
    if (!b)
        return fail(t, E_INVALID_PARA);
    if (b->n == MAX_ITEMS)
        return fail(t, E_MAX_ITEM);
    if (strlen(S(descr)) > 24)
        return fail(t, E_DESCR_LENGTH);
    if (section < 1 && section_for_vat(t, vat, &section) != OK)
        return t->last_error;
    item_t *it = &b->items[b->n];
    memset(it, 0, sizeof *it);
    strcpy(it->descr, S(descr));
    it->plu = plu;
    it->section = section;
    it->qty = ten_thousandths(qty);
    it->price = cents(price);
    b->dtype[b->n] = dtype;
    b->dval[b->n++] = dval;
    return OK;
}

static int basket_op(const char *terminal_no, int kind, int id, int destroy)
{
    TERM(t, terminal_no);
    basket_t *b = basket_by_id(t, kind, id);
    if (!b)
        return fail(t, E_INVALID_PARA);
    b->n = 0;
    b->used = !destroy;
    return OK;
}

/* 1 while the basket holds no item, 0 once it does. */
static int basket_empty(const char *terminal_no, int kind, int id)
{
    TERM(t, terminal_no);
    basket_t *b = basket_by_id(t, kind, id);
    return b ? b->n == 0 : fail(t, E_INVALID_PARA);
}

/* Sells a basket's items into the open receipt rid, which must match; stops at the first refusal. */
static int sell_basket(const char *terminal_no, int kind, int rid)
{
    TERM(t, terminal_no);
    receipt_t *r;
    basket_t *b = basket_by_id(t, kind, rid);
    int ret = check_rid(t, rid, &r);
    if (ret == OK && !b)
        ret = fail(t, E_INVALID_PARA);
    for (int i = 0; ret == OK && b && i < b->n; i++)
        ret = sell(t, b->items[i].descr, b->items[i].plu, b->items[i].qty, b->items[i].section,
                   b->items[i].price, b->dtype[i], b->dval[i]);
    return ret;
}

int AR_create_basket(const char *terminal_no, int id) { return create_basket(terminal_no, 0, id); }
int AR_create_basket_with_discount(const char *terminal_no, int id) { return create_basket(terminal_no, 1, id); }
int AR_clear_basket(const char *terminal_no, int id) { return basket_op(terminal_no, 0, id, 0); }
int AR_clear_basket_with_discount(const char *terminal_no, int id) { return basket_op(terminal_no, 1, id, 0); }
int AR_destroy_basket(const char *terminal_no, int id) { return basket_op(terminal_no, 0, id, 1); }
int AR_destroy_basket_with_discount(const char *terminal_no, int id) { return basket_op(terminal_no, 1, id, 1); }
int AR_basket_is_empty(const char *terminal_no, int id) { return basket_empty(terminal_no, 0, id); }
int AR_basket_with_discount_is_empty(const char *terminal_no, int id) { return basket_empty(terminal_no, 1, id); }

int CS_AR_add_item_to_basket(const char *terminal_no, int id, const char *descr, int plu, double qty, int section, double price)
{
    return add_to_basket(terminal_no, 0, id, descr, plu, qty, section < 1 ? MAX_SECTIONS + 1 : section, 0, price, 0, 0);
}

int CS_AR_add_item_to_basket_by_vat(const char *terminal_no, int id, const char *descr, int plu, double qty, double vat, double price)
{
    return add_to_basket(terminal_no, 0, id, descr, plu, qty, 0, vat, price, 0, 0);
}

int CS_AR_add_item_to_basket_with_discount(const char *terminal_no, int id, const char *descr, int plu, double qty,
                                           int section, double price, int dtype, double dval)
{
    return add_to_basket(terminal_no, 1, id, descr, plu, qty, section < 1 ? MAX_SECTIONS + 1 : section, 0, price, dtype, dval);
}

int CS_AR_add_item_to_basket_with_discount_by_vat(const char *terminal_no, int id, const char *descr, int plu,
                                                  double qty, double vat, double price, int dtype, double dval)
{
    return add_to_basket(terminal_no, 1, id, descr, plu, qty, 0, vat, price, dtype, dval);
}

int AR_print_receipt_product_items(const char *terminal_no, int rid) { return sell_basket(terminal_no, 0, rid); }

/* The items with their own discounts, then discount_type and discount_value on the subtotal. */
int AR_print_receipt_product_items_with_discount(const char *terminal_no, int rid, int discount_type, double discount_value)
{
    int ret = sell_basket(terminal_no, 1, rid);
    term_t *t = find(terminal_no);
    if (ret == OK && discount_type)
        ret = adjust(t, open_receipt(t), "", discount_type, 2, discount_value);
    return ret;
}

/* ---------------------------------------------------------------- payments */

static void fill_details(const receipt_t *r, PAYMENT_DETAILS *d)
{
    d->is_payment_completed = r->state == R_CLOSED;
    d->change = r->change;
    d->date = r->date;
    d->time = r->time;
    d->timestamp = r->timestamp;
    d->receipt_no = r->no;
    d->z_no = r->z;
    d->receipt_id = r->id;
    d->total_vat = vat_of(r);
    d->net_total = total_of(r);
    d->payment_cash = r->cash;
    d->payment_ccard = r->ccard;
    d->payment_credit = r->credit_pay;
    d->payment_currency = r->currency;
    d->item_count = r->nitems;
}

/*
 * Pays amount (0: all that is left) in currency cid at its rate. Cash may exceed the rest and
 * gives change; a card may not. Cards go through a bank operator, food cards through a food card
 * operator (0 takes the first); the credit exports count as payment_credit, other cards as
 * payment_ccard. Paid in full, the receipt closes.
 */
static int pay(term_t *t, int type, int credit, const char *descr, double amount, int cid, int rid, int op, PAYMENT_DETAILS *d)
{
    receipt_t *r;
    int ret = check_rid(t, rid, &r), rate = 10000, total, local, foreign;
    if (ret != OK)
        return ret;
    total = total_of(r);
    if (type < PT_CASH || type > PT_FOOD_CARD)
        return fail(t, E_PAYMENT_TYPE);
    if (!r->nitems || total <= 0 || amount < 0)
        return fail(t, E_INVALID_PARA);
    if (cid) {
        if (cid < 1 || cid > MAX_CURRENCIES || !t->currencies[cid - 1].defined)
            return fail(t, E_CURRENCY);
        rate = t->currencies[cid - 1].rate;
    }
    foreign = amount ? cents(amount) : (int)llround((total - r->paid) * 10000.0 / rate);
    local = amount ? (int)llround((double)foreign * rate / 10000) : total - r->paid;
    if (type != PT_CASH && local > total - r->paid)
        return fail(t, E_PAY_AMOUNT);
    if (type != PT_CASH) {
        int food = type == PT_FOOD_CARD;
        op = op ? op : food ? FIRST_FOOD_OPERATOR + 1 : operators[0].id;
        if (!operator_name(op) || food != (op > FIRST_FOOD_OPERATOR))
            return fail(t, E_BANK_REFUSED);
        if (r->ncredit == MAX_ITEMS)
            return fail(t, E_MAX_ITEM);
        CREDIT_ITEM_DETAILS *c = &r->credit[r->ncredit++];
        copy_field(c->descr, *descr ? descr : operator_name(op), sizeof c->descr);
        c->type = type;
        c->operator_id = op;
        c->amount = local;
        r->food += food ? local : 0;
        t->batch_count += !food;
        t->batch_total += food ? 0 : local;
    }
    if (cid) {
        r->currency += local;
        r->cur_paid[cid - 1] += foreign * 100;
        r->cur_local[cid - 1] += local * 100;
    } else if (type == PT_CASH)
        r->cash += local;
    else if (credit)
        r->credit_pay += local;
    else
        r->ccard += local;
    r->paid += local;
    r->state = R_PAYMENT;
    prt(t, "%s %s", *descr ? descr : cid ? t->currencies[cid - 1].descr : type == PT_CASH ? "CASH" : "CARD", money(local));
    if (r->paid >= total) {
        r->change = r->paid - total;
        finish(t, r, R_CLOSED);
    }
    if (d)
        fill_details(r, d);
    return OK;
}

int CS_AR_payment_item(const char *terminal_no, const char *descr, int type, double amount, int cid, int rid, int op)
{
    TERM(t, terminal_no);
    return pay(t, type, 0, S(descr), amount, cid, rid, op, NULL);
}

int CS_AR_payment_item_detailed(const char *terminal_no, const char *descr, int type, double amount, int cid, int rid,
                                PAYMENT_DETAILS *details, int op)
{
    TERM(t, terminal_no);
    return pay(t, type, 0, S(descr), amount, cid, rid, op, details);
}

int AR_payment_item_credit_operator_id(const char *terminal_no, const char *descr, double amount, int cid, int rid,
                                       payment_cb cb, int op)
{
    TERM(t, terminal_no);
    int ret = pay(t, PT_CREDIT_CARD, 1, S(descr), amount, cid, rid, op, NULL);
    if (cb)
        cb(ret);
    return ret;
}

int CS_AR_payment_item_credit_detailed(const char *terminal_no, const char *descr, double amount, int cid, int rid,
                                       payment_detailed_cb cb, int op)
{
    TERM(t, terminal_no);
    PAYMENT_DETAILS d;
    memset(&d, 0, sizeof d);
    int ret = pay(t, PT_CREDIT_CARD, 1, S(descr), amount, cid, rid, op, &d);
    if (cb)
        cb(ret, &d);
    return ret;
}

/* Prints and settles the bank card payments taken since the last batch close. */
int AR_bank_batch_close(const char *terminal_no)
{
    TERM(t, terminal_no);
    if (t->open >= 0)
        return fail(t, E_BUSY);
    prt(t, "BATCH CLOSE %d PAYMENTS %s", t->batch_count, money(t->batch_total));
    t->batch_count = t->batch_total = 0;
    return OK;
}

/* ---------------------------------------------------------------- info receipts */

static int check_taxid(term_t *t, const char *taxid)
{
    size_t n = strlen(S(taxid));
    return (n == 10 || n == 11) && strspn(taxid, "0123456789") == n ? OK : fail(t, E_TAXID);
}

/* Marks the open receipt, still unpaid, as issued with an invoice and prints its details. */
static int invoice_info(term_t *t, const char *taxid, const char *title, const char *detail)
{
    receipt_t *r = open_receipt(t);
    if (!r)
        return fail(t, E_RECEIPT_ID);
    if (r->paid)
        return fail(t, E_PAYMENT_IN_PROGRESS);
    if (check_taxid(t, taxid) != OK)
        return t->last_error;
    r->invoice = 1;
    prt(t, "%s %s", title, detail);
    prt(t, "TAX ID %s", taxid);
    return OK;
}

int AR_bill_info_receipt(const char *terminal_no, const char *taxid, const char *serial, int invoice_no)
{
    TERM(t, terminal_no);
    char detail[32];
    if (!*S(serial) || strlen(serial) > 8)
        return fail(t, E_SERIAL);
    if (invoice_no < 1)
        return fail(t, E_INVALID_PARA);
    snprintf(detail, sizeof detail, "%s %d", serial, invoice_no);
    return invoice_info(t, taxid, "INVOICE", detail);
}

static int dispatch_info(const char *terminal_no, const char *taxid, int selection, const char *title)
{
    TERM(t, terminal_no);
    if (selection != 1 && selection != 2)
        return fail(t, E_INVALID_PARA);
    return invoice_info(t, taxid, title, selection == 1 ? "PAPER" : "ELECTRONIC");
}

int AR_ebill_info_receipt(const char *terminal_no, const char *taxid, int selection)
{
    return dispatch_info(terminal_no, taxid, selection, "E-INVOICE");
}

int AR_earchive_info_receipt(const char *terminal_no, const char *taxid, int selection)
{
    return dispatch_info(terminal_no, taxid, selection, "E-ARCHIVE");
}

/* Advance and collection receipts stand alone: non-fiscal, journaled, refused while a sale is open. */
static int begin_info(term_t *t, double amount, const char *title)
{
    if (t->open >= 0)
        return fail(t, E_BUSY);
    if (amount <= 0)
        return fail(t, E_INVALID_PARA);
    t->day_nonfiscal++;
    t->doc = DOC_INFO;
    t->doc_z = t->nz + 1;
    t->doc_no = 0;
    prt(t, "%s", title);
    return OK;
}

static int end_info(term_t *t, double amount)
{
    prt(t, "AMOUNT %s", money(cents(amount)));
    t->doc = DOC_NONE;
    return OK;
}

int AR_advance_info_receipt(const char *terminal_no, const char *taxid, const char *customer, double amount)
{
    TERM(t, terminal_no);
    if (check_taxid(t, taxid) != OK || begin_info(t, amount, "ADVANCE RECEIPT") != OK)
        return t->last_error;
    prt(t, "%s", S(customer));
    prt(t, "TAX ID %s", taxid);
    return end_info(t, amount);
}

int AR_collection_info_receipt(const char *terminal_no, const char *subscriber, const char *bill_no, double amount,
                               const char *company, const FISCAL_REPORT_DATE *date)
{
    TERM(t, terminal_no);
    if (!*S(subscriber) || !*S(bill_no) || date->day < 1 || date->day > 31 || date->month < 1 || date->month > 12)
        return fail(t, E_INVALID_PARA);
    if (begin_info(t, amount, "COLLECTION RECEIPT") != OK)
        return t->last_error;
    prt(t, "%s", S(company));
    prt(t, "SUBSCRIBER %s", subscriber);
    prt(t, "BILL %s %02d.%02d.%d", bill_no, date->day, date->month, date->year);
    return end_info(t, amount);
}

/* ---------------------------------------------------------------- counters and fiscal data */

int AR_get_zno(const char *terminal_no, int rid, int *z_no)
{
    TERM(t, terminal_no);
    receipt_t *r = receipt_by_id(t, rid);
    if (!r)
        return fail(t, E_RECEIPT_ID);
    *z_no = r->z;
    return OK;
}

int AR_get_receiptno(const char *terminal_no, int rid, int *receipt_no)
{
    TERM(t, terminal_no);
    receipt_t *r = receipt_by_id(t, rid);
    if (!r)
        return fail(t, E_RECEIPT_ID);
    *receipt_no = r->no;
    return OK;
}

/* Sums the current day's ended receipts; sections, currencies and VAT rates fill their slots in
 * id order. */
static void fill_daily(term_t *t, DAILY_DATA *d)
{
    int section_slot[MAX_SECTIONS + 1];
    memset(d, 0, sizeof *d);
    now(&d->date, &d->time, NULL);
    d->z_no = t->nz + 1;
    d->ej_no = 1;
    d->receipt_no = t->receipt_no;
    d->nonfiscal_receipt_num = t->day_nonfiscal;
    for (int id = 1; id <= MAX_SECTIONS; id++) {
        section_slot[id] = t->sections[id - 1].defined ? (int)d->section_entry_count : -1;
        if (t->sections[id - 1].defined)
            strcpy(d->section_name[d->section_entry_count++].name, t->sections[id - 1].descr);
    }
    for (int i = 0; i < MAX_VATS; i++)
        if (t->vats[i] >= 0)
            d->vat_rate[d->vat_entry_count++] = t->vats[i];
    for (int i = 0; i < MAX_CURRENCIES; i++)
        if (t->currencies[i].defined)
            strncpy(d->currency_name[d->currency_entry_count++].name, t->currencies[i].descr, 23);
    for (int k = 0; k < t->nreceipts; k++) {
        receipt_t *r = &t->receipts[k];
        if (r->z != d->z_no || r->state < R_CLOSED)
            continue;
        d->fiscal_receipt_num++;
        if (r->state == R_VOIDED) {
            d->void_receipt_num++;
            d->void_receipt_total += total_of(r);
            continue;
        }
        d->sale_receipt_num++;
        d->surcharge_quantity += r->surcharges * 100;
        d->discount_quantity += r->discounts * 100;
        d->itemcancel_quantity += r->cancels * 100;
        d->itemcancel_total += r->cancel_total;
        d->invoice_receipt_num += r->invoice;
        d->invoice_receipt_total += r->invoice ? total_of(r) : 0;
        d->food_receipt_num += r->food > 0;
        d->food_receipt_total += r->food;
        d->cash_total += r->cash - r->change;
        d->credit_total += r->credit_pay;
        d->creditcard_total += r->ccard;
        d->z_total += total_of(r);
        d->z_totalvat += vat_of(r);
        for (int i = 0; i < r->nitems; i++) {
            item_t *it = &r->items[i];
            int slot = section_slot[it->section], v = 0;
            d->discount_total += it->discount;
            d->surcharge_total += it->surcharge;
            if (slot >= 0) {
                d->section_amount[slot] += net_of(it);
                d->section_quantity[slot] += it->qty / 100;
            }
            while (v < (int)d->vat_entry_count && d->vat_rate[v] != it->vat)
                v++;
            if (v < (int)d->vat_entry_count) {
                d->vat_total[v] += net_of(it);
                d->vat_totalvat[v] += vat_part(net_of(it), it->vat);
            }
        }
        for (int i = 0, slot = 0; i < MAX_CURRENCIES; i++)
            if (t->currencies[i].defined) {
                d->currency_total[slot] += r->cur_paid[i];
                d->currency_totalinlocal[slot++] += r->cur_local[i];
            }
    }
    d->cumulative_total = t->cumulative_total + d->z_total;
    d->cumulative_vat = t->cumulative_vat + d->z_totalvat;
}

int CS_AR_get_current_daily_fiscal_data(const char *terminal_no, DAILY_DATA *result)
{
    TERM(t, terminal_no);
    fill_daily(t, result);
    return OK;
}

int CS_AR_get_old_daily_fiscal_data(const char *terminal_no, int z_no, DAILY_DATA *result)
{
    TERM(t, terminal_no);
    if (z_no < 1 || z_no > t->nz)
        return fail(t, E_RECEIPT_NO_OR_ZNO);
    *result = t->zs[z_no - 1];
    return OK;
}

int AR_get_fiscal_report(const char *terminal_no, int z_no, OLD_DAILY_RESULT *result)
{
    TERM(t, terminal_no);
    if (z_no < 1 || z_no > t->nz)
        return fail(t, E_RECEIPT_NO_OR_ZNO);
    DAILY_DATA *d = &t->zs[z_no - 1];
    result->z_index = d->z_no;
    result->ej_no = d->ej_no;
    result->date = d->date;
    result->time = d->time;
    result->z_total = d->z_total;
    result->z_total_vat = d->z_totalvat;
    result->cumulative_total = d->cumulative_total;
    result->cumulative_vat = d->cumulative_vat;
    return OK;
}

/* ---------------------------------------------------------------- reports */

static void print_daily(term_t *t, const DAILY_DATA *d, const char *title)
{
    prt(t, "%s Z NO %d RECEIPTS %d", title, d->z_no, d->sale_receipt_num);
    for (unsigned i = 0; i < d->section_entry_count; i++)
        prt(t, "%s %s", d->section_name[i].name, money(d->section_amount[i]));
    for (unsigned i = 0; i < d->vat_entry_count; i++)
        prt(t, "VAT %%%s %s %s", money(d->vat_rate[i]), money(d->vat_total[i]), money(d->vat_totalvat[i]));
    prt(t, "CASH %s CARD %s CREDIT %s", money(d->cash_total), money(d->creditcard_total), money(d->credit_total));
    prt(t, "VOIDED %d %s", d->void_receipt_num, money(d->void_receipt_total));
    prt(t, "TOTAL %s VAT %s", money(d->z_total), money(d->z_totalvat));
}

int AR_print_daily_Xreport(const char *terminal_no)
{
    TERM(t, terminal_no);
    DAILY_DATA d;
    fill_daily(t, &d);
    print_daily(t, &d, "X REPORT");
    return OK;
}

/* Stores the day's totals under its Z number, journals the report and starts a new day. */
int AR_print_daily_Zreport(const char *terminal_no)
{
    TERM(t, terminal_no);
    DAILY_DATA d;
    if (t->open >= 0)
        return fail(t, E_BUSY);
    fill_daily(t, &d);
    t->doc = DOC_Z;
    t->doc_z = d.z_no;
    t->doc_no = d.receipt_no + 1;
    print_daily(t, &d, "Z REPORT");
    t->doc = DOC_NONE;
    t->zs = realloc(t->zs, (t->nz + 1) * sizeof(DAILY_DATA));
    t->zs[t->nz++] = d;
    t->cumulative_total = d.cumulative_total;
    t->cumulative_vat = d.cumulative_vat;
    t->receipt_no = t->day_nonfiscal = 0;
    return OK;
}

/* The sales of the PLUs plu1 to plu2; a Z report also sets their counters back to 0. */
static int plu_report(const char *terminal_no, const char *title, int plu1, int plu2, int reset)
{
    TERM(t, terminal_no);
    int found = 0;
    if (plu1 < 1 || plu2 >= MAX_PLUS || plu1 > plu2)
        return fail(t, E_INVALID_PARA);
    for (int plu = plu1; plu <= plu2; plu++) {
        plu_t *p = &t->plus[plu];
        if (!p->defined || !p->sold_qty)
            continue;
        if (!found++)
            prt(t, "%s", title);
        prt(t, "PLU %d %s %g %s", plu, p->descr, p->sold_qty / 10000.0, money(p->sold_amount));
        if (reset)
            p->sold_qty = p->sold_amount = 0;
    }
    return found ? OK : fail(t, E_NO_RECORD);
}

int AR_print_Xreport_all_PLUs(const char *terminal_no) { return plu_report(terminal_no, "X PLU REPORT", 1, MAX_PLUS - 1, 0); }
int AR_print_Xreport_between_PLUs(const char *terminal_no, int plu1, int plu2) { return plu_report(terminal_no, "X PLU REPORT", plu1, plu2, 0); }
int AR_print_Zreport_all_PLUs(const char *terminal_no) { return plu_report(terminal_no, "Z PLU REPORT", 1, MAX_PLUS - 1, 1); }
int AR_print_Zreport_between_PLUs(const char *terminal_no, int plu1, int plu2) { return plu_report(terminal_no, "Z PLU REPORT", plu1, plu2, 1); }

int CS_AR_get_plu_sale_record(const char *terminal_no, int plu, PLU_SALE_RECORD *result)
{
    TERM(t, terminal_no);
    if (plu < 1 || plu >= MAX_PLUS || !t->plus[plu].defined)
        return fail(t, E_PLU);
    result->plu_no = plu;
    result->qty = t->plus[plu].sold_qty / 10;
    result->amount = t->plus[plu].sold_amount;
    return OK;
}

/* The stored Z reports whose date (yyyymmdd) or Z number lies between from and to. */
static int fiscal_report(term_t *t, const char *title, long long from, long long to, int by_date)
{
    int found = 0;
    if (from > to)
        return fail(t, E_INVALID_PARA);
    for (int i = 0; i < t->nz; i++) {
        DAILY_DATA *d = &t->zs[i];
        long long key = by_date ? d->date : d->z_no;
        if (key < from || key > to)
            continue;
        if (!found++)
            prt(t, "%s", title);
        prt(t, "Z %d %08d TOTAL %s VAT %s", d->z_no, d->date, money(d->z_total), money(d->z_totalvat));
    }
    return found ? OK : fail(t, E_NO_RECORD);
}

int AR_print_current_fiscal_report(const char *terminal_no)
{
    TERM(t, terminal_no);
    DAILY_DATA d;
    fill_daily(t, &d);
    prt(t, "FISCAL REPORT Z COUNT %d", t->nz);
    prt(t, "CUMULATIVE %s VAT %s", money(d.cumulative_total), money(d.cumulative_vat));
    return OK;
}

int AR_print_past_fiscal_report(const char *terminal_no)
{
    TERM(t, terminal_no);
    return fiscal_report(t, "PAST FISCAL REPORT", 0, 1LL << 62, 0);
}

static long long day_key(const FISCAL_REPORT_DATE *d) { return (long long)d->year * 10000 + d->month * 100 + d->day; }

int AR_print_fiscal_report_between_dates(const char *terminal_no, const FISCAL_REPORT_DATE *start, const FISCAL_REPORT_DATE *end)
{
    TERM(t, terminal_no);
    return fiscal_report(t, "FISCAL REPORT", day_key(start), day_key(end), 1);
}

int AR_print_fiscal_report_between_ZNo(const char *terminal_no, int z1, int z2)
{
    TERM(t, terminal_no);
    return fiscal_report(t, "FISCAL REPORT", z1, z2, 0);
}

/* ---------------------------------------------------------------- electronic journal */

/*
 * The journal lines of mode (EJReportMode: all, Z reports or sale receipts) are numbered 1, 2, ...
 * in the order printed; first and last get the numbers of those whose time (yyyymmddhhmm) or
 * Z/receipt number key lies between from and to.
 */
static int ej_range(term_t *t, int mode, int by_date, long long from, long long to, int *first, int *last)
{
    int k = 0;
    *first = *last = 0;
    if (mode < DOC_ALL || mode > DOC_RECEIPT || from > to)
        return fail(t, E_INVALID_PARA);
    for (int i = 0; i < t->nlines; i++) {
        line_t *l = &t->lines[i];
        long long key = by_date ? l->when : (long long)l->z * 1000000 + l->no;
        if (mode != DOC_ALL && l->doc != mode)
            continue;
        k++;
        if (key >= from && key <= to) {
            *first = *first ? *first : k;
            *last = k;
        }
    }
    return *first ? OK : fail(t, E_NO_RECORD);
}

static const line_t *ej_line(term_t *t, int mode, int n)
{
    for (int i = 0, k = 0; i < t->nlines; i++)
        if ((mode == DOC_ALL || t->lines[i].doc == mode) && ++k == n)
            return &t->lines[i];
    return NULL;
}

static int ej_print(term_t *t, int mode, int by_date, long long from, long long to)
{
    int first, last, ret = ej_range(t, mode, by_date, from, to, &first, &last);
    for (int n = first; ret == OK && n <= last; n++)
        prt(t, "%s", ej_line(t, mode, n)->text);
    return ret;
}

static int ej_handle(term_t *t, int mode, int by_date, long long from, long long to, EJ_REPORT_HANDLE **handle)
{
    int ret = ej_range(t, mode, by_date, from, to, &t->handle.beginline_no, &t->handle.endline_no);
    if (ret != OK)
        return ret;
    t->handle.mode = mode;
    copy_field(t->handle.terminal_no, t->no, sizeof t->handle.terminal_no);
    *handle = &t->handle;
    return OK;
}

static long long minute_key(const EJ_REPORT_DATE *d)
{
    return (((long long)d->year * 100 + d->month) * 100 + d->day) * 10000 + d->hour * 100 + d->minute;
}

int AR_print_EJ_report(const char *terminal_no, int mode)
{
    TERM(t, terminal_no);
    return ej_print(t, mode, 0, 0, 1LL << 62);
}

int AR_print_EJ_report_between_dates(const char *terminal_no, int mode, const EJ_REPORT_DATE *start, const EJ_REPORT_DATE *end)
{
    TERM(t, terminal_no);
    return ej_print(t, mode, 1, minute_key(start), minute_key(end));
}

int AR_print_EJ_report_between_Z_ReceiptNo(const char *terminal_no, int mode, int z1, int z2, int r1, int r2)
{
    TERM(t, terminal_no);
    return ej_print(t, mode, 0, (long long)z1 * 1000000 + r1, (long long)z2 * 1000000 + r2);
}

int AR_get_EJ_report_handle_between_dates(const char *terminal_no, int mode, const EJ_REPORT_DATE *start,
                                          const EJ_REPORT_DATE *end, EJ_REPORT_HANDLE **handle)
{
    TERM(t, terminal_no);
    return ej_handle(t, mode, 1, minute_key(start), minute_key(end), handle);
}

int AR_get_EJ_report_handle_between_Z_ReceiptNo(const char *terminal_no, int mode, int z1, int z2, int r1, int r2,
                                                EJ_REPORT_HANDLE **handle)
{
    TERM(t, terminal_no);
    return ej_handle(t, mode, 0, (long long)z1 * 1000000 + r1, (long long)z2 * 1000000 + r2, handle);
}

/* The line numbered beginline_no of the handle's range, or the end once past endline_no. */
int AR_get_next_EJ_line(const EJ_REPORT_HANDLE *handle, const char **details)
{
    char no[14] = {0};
    memcpy(no, handle->terminal_no, 13);
    TERM(t, no);
    const line_t *l = handle->beginline_no <= handle->endline_no ? ej_line(t, handle->mode, handle->beginline_no) : NULL;
    if (!l)
        return fail(t, E_EJ_END);
    strcpy(t->ej_line, l->text);
    *details = t->ej_line;
    return OK;
}

int AR_get_EJ_detail_report(const char *terminal_no, EJ_DETAILS *e)
{
    TERM(t, terminal_no);
    int sales = 0;
    memset(e, 0, sizeof *e);
    if (t->nz) {
        DAILY_DATA *a = &t->zs[0], *b = &t->zs[t->nz - 1];
        e->first_z_z_no = a->z_no;
        e->first_z_receipt_no = a->receipt_no + 1;
        e->first_z_date = a->date;
        e->first_z_time = a->time;
        e->last_z_z_no = b->z_no;
        e->last_z_receipt_no = b->receipt_no + 1;
        e->last_z_date = b->date;
        e->last_z_time = b->time;
    }
    for (int i = 0; i < t->nreceipts; i++) {
        receipt_t *r = &t->receipts[i];
        if (r->state != R_CLOSED)
            continue;
        if (!sales++) {
            e->first_sale_z_no = r->z;
            e->first_sale_receipt_no = r->no;
            e->first_sale_date = r->date;
            e->first_sale_time = r->time;
        }
        e->last_sale_z_no = r->z;
        e->last_sale_receipt_no = r->no;
        e->last_sale_date = r->date;
        e->last_sale_time = r->time;
    }
    return t->nz || sales ? OK : fail(t, E_NO_RECORD);
}

static void fill_sale(const receipt_t *r, SALE_RECEIPT_DETAILS *s)
{
    memset(s, 0, sizeof *s);
    s->date = r->date;
    s->time = r->time;
    s->timestamp = r->timestamp;
    s->receipt_no = r->no;
    s->z_no = r->z;
    s->total_vat = vat_of(r);
    s->net_total = total_of(r);
    s->payment_cash = r->cash;
    s->payment_ccard = r->ccard;
    s->payment_credit = r->credit_pay;
    s->payment_currency = r->currency;
    s->item_count = r->nitems;
    for (int i = 0; i < r->nitems; i++) {
        copy_field(s->items[i].descr, r->items[i].descr, sizeof s->items[i].descr);
        s->items[i].qty = r->items[i].qty;
        s->items[i].price = r->items[i].price;
        s->items[i].section = r->items[i].section;
        s->items[i].plu = r->items[i].plu;
        s->items[i].discount = r->items[i].discount;
        s->items[i].surcharge = r->items[i].surcharge;
    }
    s->credit_item_count = r->ncredit;
    memcpy(s->credit_items, r->credit, r->ncredit * sizeof(CREDIT_ITEM_DETAILS));
}

int CS_AR_get_sale_receipt_details(const char *terminal_no, int rid, SALE_RECEIPT_DETAILS *details)
{
    TERM(t, terminal_no);
    receipt_t *r = receipt_by_id(t, rid);
    if (!r || r->state != R_CLOSED)
        return fail(t, E_RECEIPT_ID);
    fill_sale(r, details);
    return OK;
}

int CS_AR_get_sale_receipt_details_with_receipt_zno(const char *terminal_no, int receipt_no, int z_no,
                                                    SALE_RECEIPT_DETAILS *details)
{
    TERM(t, terminal_no);
    for (int i = 0; i < t->nreceipts; i++)
        if (t->receipts[i].state == R_CLOSED && t->receipts[i].no == receipt_no && t->receipts[i].z == z_no) {
            fill_sale(&t->receipts[i], details);
            return OK;
        }
    return fail(t, E_RECEIPT_NO_OR_ZNO);
}
