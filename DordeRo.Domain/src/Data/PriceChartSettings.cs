/*
 * Supplies the colors a price chart draws with: panel and scroller backgrounds, bull and bear
 * bars, axis and grid, crosshairs, and lines for moving averages, ATR, stochastic, LT force and
 * the TAS box and breadth bands. The constructor reads the global app config and runs one of two
 * theme methods, each of which assigns all 33 color properties, so no color keeps its default
 * after construction. The theme methods parse hex strings through the WPF ColorConverter and cast
 * the boxed result to Color.
 */
using DordeRo.Domain.Helpers;
using System.Windows;
using System.Windows.Media;

namespace DordeRo.Domain.Data
{
    public class PriceChartSettings
    {
        public Color InfoPanelBackground { get; set; }
        public Color ScrollerBackground { get; set; }
        public Color ScrollerAreaBackground { get; set; }
        public Color ScrollerAreaActiveBackground { get; set; }
        public Color BullColor { get; set; }
        public Color BearColor { get; set; }

        public Color BackgroundColor { get; set; }
        public Color YAxisBackgroundColor { get; set; }

        public Color BarUpColor{ get; set; }
        public Color ForeColor { get; set; }
        public Color GridColor { get; set; }
        public Color BarDownColor { get; set; }
        public Color LineColor { get; set; }
        public Color LineColorRed { get; set; }

        public Color ATRColor { get; set; }
        public Color LTForceColor { get; set; }

        public Color MA5Color { get; set; }
        public Color MA20Color { get; set; }
        public Color MA50Color { get; set; }
        public Color MA200Color { get; set; }

        public Color EMA5Color { get; set; }
        public Color EMA20Color { get; set; }
        public Color EMA50Color { get; set; }
        public Color EMA200Color { get; set; }

        public Color TASBoxTopColor { get; set; }
        public Color TASBoxPoCColor { get; set; }
        public Color TASBoxBotColor { get; set; }

        public Color TASBreadthAboveColor { get; set; }
        public Color TASBreadthInsideColor { get; set; }
        public Color TASBreadthBelowColor { get; set; }

        public Color Crosshairs { get; set; }
        public Color StochColorK { get; set; }
        public Color StochColorD { get; set; }

        /// <summary>
        /// Each new instance reads the dark-mode flag again, so a change to that setting reaches
        /// only settings objects created afterward; existing instances keep their colors unless
        /// their setters are assigned.
        /// </summary>
        public PriceChartSettings() {
            // Only IsDarkMode is read from the loaded config.
            var c = SettingsService.LoadSettingsConfig("DSGlobalConfig", new AppConfig());
            if(c.IsDarkMode)
            {
                GetDarkThemeNew();
            }
            else
            {
                GetLightTheme();
            }
        }

        /// <summary>
        /// Unlike the two light themes, this theme sets the background from a literal rather than
        /// the shared constant, and it makes the grid transparent.
        /// </summary>
        void GetDarkTheme()
        {
            // ColorConverter.ConvertFromString throws when it cannot parse a string, so a
            // malformed literal in whichever theme method runs makes the whole constructor fail.
            Crosshairs = (Color)ColorConverter.ConvertFromString("#ffffff");

            // The bull and up-bar colors share one value, as do the bear and down-bar colors, and
            // this pairing holds in all four theme methods.
            BullColor = (Color)ColorConverter.ConvertFromString("#09bc8a");
            BarUpColor = (Color)ColorConverter.ConvertFromString("#09bc8a");

            BearColor = (Color)ColorConverter.ConvertFromString("#bc1b09"); ;
            BarDownColor = (Color)ColorConverter.ConvertFromString("#bc1b09");

            // ForeColor, GridColor and LineColor use named WPF Colors values here rather than
            // parsed strings.
            BackgroundColor = (Color)ColorConverter.ConvertFromString("#424242");
            ForeColor = Colors.White;
            GridColor = Colors.Transparent;
            LineColor = Colors.White;
            LineColorRed = (Color)ColorConverter.ConvertFromString("#bc1b09");

            YAxisBackgroundColor = Colors.Transparent;
            YAxisBackgroundColor = (Color)ColorConverter.ConvertFromString("#eaeaf2");

            InfoPanelBackground = (Color)ColorConverter.ConvertFromString("#eaeaf2");
            ScrollerAreaBackground = (Color)ColorConverter.ConvertFromString("#eaeaf2");
            ScrollerBackground = (Color)ColorConverter.ConvertFromString("#eaeaf2");
            ScrollerAreaActiveBackground = (Color)ColorConverter.ConvertFromString("#C0C0C7");

            // The LT force color is the same literal in all four theme methods.
            LTForceColor = (Color)ColorConverter.ConvertFromString("#ff00ff");

            ATRColor = (Color)ColorConverter.ConvertFromString("#ffffff");

            // Each moving-average and exponential-average period gets its own color here, unlike
            // GetLightTheme and GetDarkThemeNew, which share one color across all four periods.
            MA5Color = (Color)ColorConverter.ConvertFromString("#ffff21");
            MA20Color = (Color)ColorConverter.ConvertFromString("#2121ff");
            MA50Color = (Color)ColorConverter.ConvertFromString("#ffd3d3");
            MA200Color = (Color)ColorConverter.ConvertFromString("#1cd8d8"); ;

            EMA5Color = (Color)ColorConverter.ConvertFromString("#ffff91");
            EMA20Color = (Color)ColorConverter.ConvertFromString("#9191ff");
            EMA50Color = (Color)ColorConverter.ConvertFromString("#ffd9d9");
            EMA200Color = (Color)ColorConverter.ConvertFromString("#9cd8d8"); ;

            // The TAS box, TAS breadth and stochastic colors below are identical in all four theme
            // methods, so changing one of them means changing it in each method.
            TASBoxTopColor = (Color)ColorConverter.ConvertFromString("#bc1b09");
            TASBoxPoCColor = (Color)ColorConverter.ConvertFromString("#0981bc");
            TASBoxBotColor = (Color)ColorConverter.ConvertFromString("#09bc8a");

            TASBreadthAboveColor = (Color)ColorConverter.ConvertFromString("#09bc8a");
            TASBreadthInsideColor = (Color)ColorConverter.ConvertFromString("#0981bc");
            TASBreadthBelowColor = (Color)ColorConverter.ConvertFromString("#bc1b09");

            StochColorD = (Color)ColorConverter.ConvertFromString("#bc1b09");
            StochColorK = (Color)ColorConverter.ConvertFromString("#FF6A00");
        }

        /// <summary>
        /// Differs from GetLightTheme only in ForeColor, GridColor, LineColor, ATRColor and the
        /// moving-average and exponential-average colors; every other assignment matches.
        /// </summary>
        void GetLightThemeOld()
        {
            Crosshairs = (Color)ColorConverter.ConvertFromString("#000000");
            BullColor = (Color)ColorConverter.ConvertFromString("#619d70");
            BarUpColor = (Color)ColorConverter.ConvertFromString("#619d70");

            BearColor = (Color)ColorConverter.ConvertFromString("#b35e61"); ;
            BarDownColor = (Color)ColorConverter.ConvertFromString("#b35e61");

            // The background comes from Constants.Colors.ChartBackgroundGrey instead of a literal,
            // so that constant decides it, not this method.
            BackgroundColor = Constants.Colors.ChartBackgroundGrey;
            ForeColor = (Color)ColorConverter.ConvertFromString("#333333");
            GridColor = (Color)ColorConverter.ConvertFromString("#ffffff");
            LineColor = (Color)ColorConverter.ConvertFromString("#4e73ae");
            LineColorRed = (Color)ColorConverter.ConvertFromString("#bc1b09");

            // This theme and GetLightTheme give the y-axis, the scroller and the active scroller
            // area the same literals.
            YAxisBackgroundColor = (Color)ColorConverter.ConvertFromString("#eaeaf2");

            InfoPanelBackground = (Color)ColorConverter.ConvertFromString("#D5D5DC");
            ScrollerAreaBackground = (Color)ColorConverter.ConvertFromString("#D5D5DC");
            ScrollerBackground = (Color)ColorConverter.ConvertFromString("#eaeaf2");
            ScrollerAreaActiveBackground = (Color)ColorConverter.ConvertFromString("#C0C0C7");

            LTForceColor = (Color)ColorConverter.ConvertFromString("#ff00ff");

            ATRColor = (Color)ColorConverter.ConvertFromString("#ffffff");

            // These per-period average colors match those in GetDarkTheme exactly.
            MA5Color = (Color)ColorConverter.ConvertFromString("#ffff21");
            MA20Color = (Color)ColorConverter.ConvertFromString("#2121ff");
            MA50Color = (Color)ColorConverter.ConvertFromString("#ffd3d3");
            MA200Color = (Color)ColorConverter.ConvertFromString("#1cd8d8"); ;

            EMA5Color = (Color)ColorConverter.ConvertFromString("#ffff91");
            EMA20Color = (Color)ColorConverter.ConvertFromString("#9191ff");
            EMA50Color = (Color)ColorConverter.ConvertFromString("#ffd9d9");
            EMA200Color = (Color)ColorConverter.ConvertFromString("#9cd8d8"); ;

            TASBoxTopColor = (Color)ColorConverter.ConvertFromString("#bc1b09");
            TASBoxPoCColor = (Color)ColorConverter.ConvertFromString("#0981bc");
            TASBoxBotColor = (Color)ColorConverter.ConvertFromString("#09bc8a");

            TASBreadthAboveColor = (Color)ColorConverter.ConvertFromString("#09bc8a");
            TASBreadthInsideColor = (Color)ColorConverter.ConvertFromString("#0981bc");
            TASBreadthBelowColor = (Color)ColorConverter.ConvertFromString("#bc1b09");

            StochColorD = (Color)ColorConverter.ConvertFromString("#bc1b09");
            StochColorK = (Color)ColorConverter.ConvertFromString("#FF6A00");
        }

        /// <summary>
        /// This is the theme the constructor picks when IsDarkMode is false. It shares its MA, EMA
        /// and ATR colors with GetDarkThemeNew, so the averages look the same in both themes the
        /// constructor can choose.
        /// </summary>
        void GetLightTheme()
        {
            Crosshairs = (Color)ColorConverter.ConvertFromString("#000000");
            BullColor = (Color)ColorConverter.ConvertFromString("#619d70");
            BarUpColor = (Color)ColorConverter.ConvertFromString("#619d70");

            BearColor = (Color)ColorConverter.ConvertFromString("#b35e61"); ;
            BarDownColor = (Color)ColorConverter.ConvertFromString("#b35e61");

            // Uses the same shared background constant as GetLightThemeOld.
            BackgroundColor = Constants.Colors.ChartBackgroundGrey;
            ForeColor = (Color)ColorConverter.ConvertFromString("#223951");
            GridColor = (Color)ColorConverter.ConvertFromString("#8aa0c1");
            LineColor = (Color)ColorConverter.ConvertFromString("#223951");
            LineColorRed = (Color)ColorConverter.ConvertFromString("#bc1b09");

            YAxisBackgroundColor = (Color)ColorConverter.ConvertFromString("#eaeaf2");

            InfoPanelBackground = (Color)ColorConverter.ConvertFromString("#D5D5DC");
            ScrollerAreaBackground = (Color)ColorConverter.ConvertFromString("#D5D5DC");
            ScrollerBackground = (Color)ColorConverter.ConvertFromString("#eaeaf2");
            ScrollerAreaActiveBackground = (Color)ColorConverter.ConvertFromString("#C0C0C7");

            LTForceColor = (Color)ColorConverter.ConvertFromString("#ff00ff");

            ATRColor = (Color)ColorConverter.ConvertFromString("#3A85AD");

            // All four moving-average periods share one color, and all four exponential periods
            // share another, so a chart cannot tell the periods apart by color under this theme.
            MA5Color = (Color)ColorConverter.ConvertFromString("#387EA4");
            MA20Color = (Color)ColorConverter.ConvertFromString("#387EA4");
            MA50Color = (Color)ColorConverter.ConvertFromString("#387EA4");
            MA200Color = (Color)ColorConverter.ConvertFromString("#387EA4"); ;

            EMA5Color = (Color)ColorConverter.ConvertFromString("#D5A6BD");
            EMA20Color = (Color)ColorConverter.ConvertFromString("#D5A6BD");
            EMA50Color = (Color)ColorConverter.ConvertFromString("#D5A6BD");
            EMA200Color = (Color)ColorConverter.ConvertFromString("#D5A6BD"); ;

            TASBoxTopColor = (Color)ColorConverter.ConvertFromString("#bc1b09");
            TASBoxPoCColor = (Color)ColorConverter.ConvertFromString("#0981bc");
            TASBoxBotColor = (Color)ColorConverter.ConvertFromString("#09bc8a");

            TASBreadthAboveColor = (Color)ColorConverter.ConvertFromString("#09bc8a");
            TASBreadthInsideColor = (Color)ColorConverter.ConvertFromString("#0981bc");
            TASBreadthBelowColor = (Color)ColorConverter.ConvertFromString("#bc1b09");

            StochColorD = (Color)ColorConverter.ConvertFromString("#bc1b09");
            StochColorK = (Color)ColorConverter.ConvertFromString("#FF6A00");
        }

        /// <summary>
        /// This is the theme the constructor picks when IsDarkMode is true. Unlike GetDarkTheme,
        /// its y-axis, info panel and scroller backgrounds reuse the chart background literal.
        /// </summary>
        void GetDarkThemeNew() {
            Crosshairs = (Color)ColorConverter.ConvertFromString("#363C4E");
            BullColor = (Color)ColorConverter.ConvertFromString("#26A69A");
            BarUpColor = (Color)ColorConverter.ConvertFromString("#26A69A");

            BearColor = (Color)ColorConverter.ConvertFromString("#EF5350"); ;
            BarDownColor = (Color)ColorConverter.ConvertFromString("#EF5350");

            BackgroundColor = (Color)ColorConverter.ConvertFromString("#333337");
            ForeColor = (Color)ColorConverter.ConvertFromString("#9D9EA1");
            GridColor = (Color)ColorConverter.ConvertFromString("#131722");
            LineColor = (Color)ColorConverter.ConvertFromString("#9D9EA1");
            // LineColorRed reuses the bear color, as it also does in GetDarkTheme.
            LineColorRed = (Color)ColorConverter.ConvertFromString("#EF5350");

            YAxisBackgroundColor = (Color)ColorConverter.ConvertFromString("#333337");

            InfoPanelBackground = (Color)ColorConverter.ConvertFromString("#333337");
            // The scroller area and the active scroller area each take their own literal rather
            // than the shared background value.
            ScrollerAreaBackground = (Color)ColorConverter.ConvertFromString("#787B86");
            ScrollerBackground = (Color)ColorConverter.ConvertFromString("#333337");
            ScrollerAreaActiveBackground = (Color)ColorConverter.ConvertFromString("#2A2E39");

            LTForceColor = (Color)ColorConverter.ConvertFromString("#ff00ff");

            ATRColor = (Color)ColorConverter.ConvertFromString("#3A85AD");

            MA5Color = (Color)ColorConverter.ConvertFromString("#387EA4");
            MA20Color = (Color)ColorConverter.ConvertFromString("#387EA4");
            MA50Color = (Color)ColorConverter.ConvertFromString("#387EA4");
            MA200Color = (Color)ColorConverter.ConvertFromString("#387EA4"); ;

            EMA5Color = (Color)ColorConverter.ConvertFromString("#D5A6BD");
            EMA20Color = (Color)ColorConverter.ConvertFromString("#D5A6BD");
            EMA50Color = (Color)ColorConverter.ConvertFromString("#D5A6BD");
            EMA200Color = (Color)ColorConverter.ConvertFromString("#D5A6BD"); ;

            // These TAS and stochastic literals are the same as in the other themes rather than
            // this method's bull and bear values, so they do not match the bar colors under this
            // theme.
            TASBoxTopColor = (Color)ColorConverter.ConvertFromString("#bc1b09");
            TASBoxPoCColor = (Color)ColorConverter.ConvertFromString("#0981bc");
            TASBoxBotColor = (Color)ColorConverter.ConvertFromString("#09bc8a");

            TASBreadthAboveColor = (Color)ColorConverter.ConvertFromString("#09bc8a");
            TASBreadthInsideColor = (Color)ColorConverter.ConvertFromString("#0981bc");
            TASBreadthBelowColor = (Color)ColorConverter.ConvertFromString("#bc1b09");

            StochColorD = (Color)ColorConverter.ConvertFromString("#bc1b09");
            StochColorK = (Color)ColorConverter.ConvertFromString("#FF6A00");
        }
    }
}
