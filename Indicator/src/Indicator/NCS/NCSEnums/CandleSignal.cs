/*
 * Names the candlestick patterns that a signal can report. None comes first and marks an entry
 * without a pattern.
 */
namespace Indicator.NCS.NCSEnums
{
    public enum CandleSignal
    {
        /// <summary>
        /// As the first member, None has the value 0, so a default CandleSignal equals None.
        /// </summary>
        None,
        Hammer,
        ShootingStar,
        Doji,
        NorthernDoji,
        SouthernDoji,
        Piercing,
        DarkCloudCover,
        BullishEngulfing,
        BearishEngulfing,
        BullHarami,
        BearHarami,
        MorningStar,
        EveningStar,
        RisingWindow,
        FallingWindow,
        InvertedHammer,
        HanginMan,
        TweezersBottom,
        TweezersTop,
        BullCounterAttack,
        BearCounterAttack,
        BullSash,
        BearSash,
        BullSeperatingLine,
        BearSeperatingLine,
        HighWave,
        ThreeWhiteSoldiers,
        ThreeBlackCrows,
        RisingThree,
        FallingThree
    }
}
