/*
 * Maps bank names to numeric operator ids; the members are not in numeric order, and 0 is
 * SHOW_BANK_OPERATOR_LIST rather than a bank.
 */
namespace Pridetra.Okc.External
{
    public enum BankOperatorId
    {
        YAPI_KREDI = 67,
        GARANTI_BANKASI = 62,
		AKBANK = 46,
		IS_BANKASI = 64,					
		ZIRAAT_BANKASI = 10,
		HALK_BANKASI = 12,
		VAKIFBANK = 15,
		TEB = 32,
		SEKERBANK = 59,
		FORTISBANK = 71,
		CITIBANK = 92,
		INGBANK = 99,
		ADABANK = 100,
		QNB_FINANS_BANK = 111,
		HSBC = 123,
		ALTERNATIFBANK = 124,
		BURGAN_BANK = 125,
		DENIZBANK = 134,
		ANADOLUBANK = 135,
		ALBARAKA = 203,
		KUVEYT_TURK = 205,
		TURKIYE_FINANS = 206,
		BANK_ASYA = 208,		
		ICBC = 109,
		FIBA = 103,
		SHOW_BANK_OPERATOR_LIST = 0
    }
}
