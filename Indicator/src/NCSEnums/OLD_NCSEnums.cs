/*
 * Option sets for filtering: FilterType adds a Strict level to the plain No and Yes of
 * FilterType2, and the two near-mode enums name position tests such as price above or below the
 * fast MA.
 */
namespace NCSEnums
{
    public enum FilterType
    {
        No,
        Yes,
        Strict
    }

    public enum FilterType2
    {
        No,
        Yes
    }

    public enum BBNearMode
    {
        Outside,
        Above,
        Below,
        Inside
    }

    public enum MANearMode
    {
        PriceAboveFastMA,
        PriceBelowFastMA,
        FastAboveSlow,
        FastBelowSlow,
    }
}
