/*
 * The first operator is 1001 and the next two follow as 1002 and 1003, above every id in
 * BankOperatorId; 0 is SHOW_FOOD_OPERATOR_LIST.
 */
namespace Pridetra.Okc.External
{
    public enum FoodCardOperatorId
    {
        EDENRED = 1001,
        MULTINET,
        SETCARD,
        SHOW_FOOD_OPERATOR_LIST = 0
    }
}
