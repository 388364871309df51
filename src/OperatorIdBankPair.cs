/*
 * A managed id and name pair mirroring OPERATOR_ID_BANK_PAIR, without its fixed 33-character
 * buffer.
 */
namespace Pridetra.Okc.External
{
    public struct OperatorIdBankPair
    {
        public int id;
        public string name;
    }
}
