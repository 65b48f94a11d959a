/*
 * A producer calls one of four update methods with a symbol, a value and a SignalColor, and that
 * method passes those arguments synchronously to the handlers on the matching static event.
 * Subscriptions are static, so they are shared across the whole process.
 */
namespace EvvaVex.Domain
{
    /// <summary>
    /// NONE is listed first, so it is the zero value and the default for an unset SignalColor.
    /// </summary>
    public enum SignalColor
    {
        NONE, GREEN, RED, BLUE, MAGENTA, GRAY, OTHER_0_128_255, PURPLE
    }

    public delegate void PercentHandler(string _symbol, double _percent, SignalColor _color);
    public delegate void T_BHandler(string _symbol, double _t_b, SignalColor _color);
    public delegate void SignalInHandler(string _symbol, string _signalIn, SignalColor _color);
    public delegate void PocHandler(string _symbol, int _poc, SignalColor _color);

    public static class UpdateNotifier
    {
        public static event PercentHandler PercentEvent;
        public static event T_BHandler T_BEvent;
        public static event SignalInHandler SignalInEvent;
        public static event PocHandler PocEvent;

        public static void PercentUpdate(string _symbol, double _percent, SignalColor _color)
        {
            // An event with no subscribers is null, so this check avoids a NullReferenceException;
            // with no handlers the update is simply dropped.
            if (PercentEvent != null)
            {
                PercentEvent(_symbol, _percent, _color);
            }
        }

        public static void T_B_Update(string _symbol, double _t_b, SignalColor _color)
        {
            if (T_BEvent != null)
            {
                T_BEvent(_symbol, _t_b, _color);
            }
        }

        public static void SignalInUpdate(string _symbol, string _signalIn, SignalColor _color)
        {
            if (SignalInEvent != null)
            {
                SignalInEvent(_symbol, _signalIn, _color);
            }
        }

        public static void PocUpdate(string _symbol, int _poc, SignalColor _color)
        {
            if (PocEvent != null)
            {
                // Same null guard; the handlers run in subscription order on the caller's thread.
                PocEvent(_symbol, _poc, _color);
            }
        }
    }
}
