/*
 * Maps each UI element to a Color chosen by the skin held in the static selectedSkin property.
 * Every getter re-reads that property on each call and caches nothing, so assigning a new skin
 * only changes what later calls return; controls already painted keep their colors until the
 * getters are called again. In each switch the default label shares a branch with STANDARD (or
 * with STANDARD and GRAY), so any skin value without its own case gets the light-theme color. Dark
 * skins pair a base shade for main surfaces with a lighter companion shade for headers, buttons
 * and strips. The two notice methods turn a color name into skin colors by calling the other
 * getters.
 */
using System.Drawing;

namespace WELRITRO.BL.Data
{
    public class SkinDefs
    {
        /// <summary>
        /// ColorTranslator.FromWin32 reads this integer as a Win32 COLORREF, with red in the low
        /// byte. All three bytes here are 0x22, so byte order does not matter and the result is
        /// RGB(34, 34, 34). A value whose bytes differ would come out with red and blue swapped
        /// compared with HTML-style hex.
        /// </summary>
        const int CHARCOAL = 0x222222;
        /// <summary>
        /// Passed through FromWin32 like CHARCOAL. Each byte is 0x4C, which gives RGB(76, 76, 76).
        /// The CHARCOAL skin uses this lighter gray for secondary surfaces such as buttons,
        /// captions, tool strips and grid headers.
        /// </summary>
        const int LIGHT_CHARCOAL = 0x4C4C4C;

        /// <summary>
        /// Both Color fields are static and built once, when the class is first used, so the
        /// getters below return the same Color value on every call instead of converting again.
        /// </summary>
        static Color Charcoal = ColorTranslator.FromWin32(CHARCOAL);
        static Color LightCharcoal = ColorTranslator.FromWin32(LIGHT_CHARCOAL);
        /// <summary>
        /// The only state in the class; every switch reads it. Until something assigns it, it holds
        /// default(SKINS). Any value not named in a switch, including an integer cast to SKINS that
        /// is out of range, falls to that switch's default branch.
        /// </summary>
        public static SKINS selectedSkin { get; set; }

        /// <summary>
        /// The main surface color. For each skin it matches GetTreeBackColor, and it matches
        /// GetDockPanelBackColor and GetGridViewCellBackColor except for the STANDARD fallback,
        /// where those two use system colors instead of plain white.
        /// </summary>
        public static Color GetFormBackColor()
        {
            // Because the default label sits with STANDARD, an unlisted skin gets white rather
            // than an exception.
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return Color.White;
                case SKINS.CHARCOAL:
                    return Charcoal;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
                case SKINS.STEELBLUE:
                    return Color.SteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.DarkSlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkSlateGray;
            }
        }
        /// <summary>
        /// The alternate shade for inactive forms. DARKSLATEGRAY gets DarkGray here, while the
        /// button and caption getters give it SlateGray. NAVY gets RoyalBlue, and GRAY gets
        /// DarkGray, which is darker than its LightGray form background.
        /// </summary>
        public static Color GetFormInactiveBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return Color.LightGray;
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkGray;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
                case SKINS.GRAY:
                    return Color.DarkGray;
            }
        }
        /// <summary>
        /// GRAY has no case here, so it takes the default branch and gets Black, like STANDARD.
        /// Only the five dark skins listed get white text.
        /// </summary>
        public static Color GetTextNormalColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return Color.Black;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// The light skins, including GRAY through the default branch, get Red. Dark skins get
        /// Yellow. GetEssNoticeForeColor returns this color for both "RED" and "YELLOW".
        /// </summary>
        public static Color GetTextWarningColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return Color.Red;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.Yellow;
            }
        }
        /// <summary>
        /// Both branches return White, so the result never depends on the skin. As a result,
        /// GetEssNoticeForeColor("BLUE") is white for every skin.
        /// </summary>
        public static Color GetTextSelectedColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return Color.White;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// Returns the same color as GetFormBackColor for every listed skin and for the default.
        /// </summary>
        public static Color GetTreeBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return Color.White;
                case SKINS.CHARCOAL:
                    return Charcoal;
                case SKINS.STEELBLUE:
                    return Color.SteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.DarkSlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkSlateGray;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
            }
        }
        /// <summary>
        /// Black for STANDARD, GRAY and unlisted skins; white for the five dark skins, which
        /// matches GetTextNormalColor.
        /// </summary>
        public static Color GetTreeNodeForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return Color.Black;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// Red on light skins and Yellow on dark ones, the same split as GetTextWarningColor and
        /// GetAlertLabelForeColor.
        /// </summary>
        public static Color GetTreeNodeForeAlertColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return Color.Red;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.Yellow;
            }
        }
        /// <summary>
        /// Every skin gets Blue except NAVY, the one case that differs. It gets RoyalBlue, shown
        /// against the Navy background that GetTreeBackColor returns for that skin.
        /// </summary>
        public static Color GetTreeNodeSelectedForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return Color.Blue;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                    return Color.Blue;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
            }
        }
        /// <summary>
        /// STANDARD, GRAY and unlisted skins use SystemColors.ControlText, so it follows the
        /// operating system theme. Dark skins get White.
        /// </summary>
        public static Color GetStandardButtonForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.ControlText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// STANDARD uses SystemColors.Control. NAVY returns Navy, the same as its form background,
        /// while the other dark skins return their lighter companion shade.
        /// </summary>
        public static Color GetStandardButtonBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.Control;
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.SlateGray;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
            }
        }
        /// <summary>
        /// Same mapping as GetStandardButtonForeColor, so a disabled run-window button keeps the
        /// normal button text color.
        /// </summary>
        public static Color GetRunWindowButtonDisabledForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.ControlText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// The default label comes after the named cases here, but case order in a C# switch does
        /// not change which branch runs. STANDARD and unlisted skins get White, not
        /// SystemColors.Control.
        /// </summary>
        public static Color GetRunWindowButtonDisabledBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.SlateGray;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
                case SKINS.GRAY:
                    return Color.DarkGray;
                case SKINS.STANDARD:
                default:
                    return Color.White;
            }
        }
        /// <summary>
        /// Does not depend on the skin. The enabled run-window button is always blue on yellow,
        /// whatever selectedSkin holds.
        /// </summary>
        public static Color GetRunWindowButtonEnabledForeColor()
        {
            return Color.Blue;
        }
        /// <summary>
        /// Constant yellow; pairs with the blue text from GetRunWindowButtonEnabledForeColor.
        /// </summary>
        public static Color GetRunWindowButtonEnabledBackColor()
        {
            return Color.Yellow;
        }
        /// <summary>
        /// Does not depend on the skin: the sort button is always white on ForestGreen.
        /// </summary>
        public static Color GetRunWindowSortButtonForeColor()
        {
            return Color.White;
        }
        public static Color GetRunWindowSortButtonBackColor()
        {
            return Color.ForestGreen;
        }
        /// <summary>
        /// Does not depend on the skin: the remove-vehicle button is always white on red.
        /// </summary>
        public static Color GetRunWindowRemoveVehicleButtonForeColor()
        {
            return Color.White;
        }
        public static Color GetRunWindowRemoveVehicleButtonBackColor()
        {
            return Color.Red;
        }
        /// <summary>
        /// Does not depend on the skin. It is the same blue-on-yellow pair as the enabled
        /// run-window button, so the two look identical.
        /// </summary>
        public static Color GetRunWindowAbortVehicleButtonForeColor()
        {
            return Color.Blue;
        }
        public static Color GetRunWindowAbortVehicleButtonBackColor()
        {
            return Color.Yellow;
        }
        /// <summary>
        /// Same split as the button text: system ControlText for light and unlisted skins, White
        /// for dark skins.
        /// </summary>
        public static Color GetLabelForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.ControlText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// Red or Yellow, with the same grouping as GetTreeNodeForeAlertColor.
        /// </summary>
        public static Color GetAlertLabelForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return Color.Red;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.Yellow;
            }
        }
        /// <summary>
        /// Text color for the dock panel, with the same light/dark split as the labels.
        /// </summary>
        public static Color GetDockPanelForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.ControlText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// STANDARD uses SystemColors.Control. The dark skins and GRAY get their base shade, the
        /// same as their form background.
        /// </summary>
        public static Color GetDockPanelBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.Control;
                case SKINS.CHARCOAL:
                    return Charcoal;
                case SKINS.STEELBLUE:
                    return Color.SteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.DarkSlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkSlateGray;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
            }
        }
        /// <summary>
        /// Same as GetDockPanelBackColor except that STANDARD falls back to
        /// SystemColors.AppWorkspace.
        /// </summary>
        public static Color GetDockPanelDockBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.AppWorkspace;
                case SKINS.CHARCOAL:
                    return Charcoal;
                case SKINS.STEELBLUE:
                    return Color.SteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.DarkSlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkSlateGray;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
            }
        }
        /// <summary>
        /// Returns exactly what GetDocumentGradientEndColor returns for every case, so the document
        /// gradient is a flat fill whichever skin is chosen.
        /// </summary>
        public static Color GetDocumentGradientStartColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.Control;
                case SKINS.CHARCOAL:
                    return Charcoal;
                case SKINS.STEELBLUE:
                    return Color.SteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.DarkSlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkSlateGray;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
            }
        }
        /// <summary>
        /// Must stay identical to the start color for the fill to remain flat. Changing only one of
        /// the two getters would bring back a visible gradient.
        /// </summary>
        public static Color GetDocumentGradientEndColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.Control;
                case SKINS.CHARCOAL:
                    return Charcoal;
                case SKINS.STEELBLUE:
                    return Color.SteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.DarkSlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkSlateGray;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
            }
        }
        /// <summary>
        /// Start and end of the dock-strip gradient return the same values, so the fill is flat.
        /// STANDARD uses SystemColors.ControlLight for both.
        /// </summary>
        public static Color GetToolWindowGradientDockStripStartColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.ControlLight;
                case SKINS.CHARCOAL:
                    return Charcoal;
                case SKINS.STEELBLUE:
                    return Color.SteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.DarkSlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkSlateGray;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
            }
        }
        /// <summary>
        /// Mirrors GetToolWindowGradientDockStripStartColor case for case.
        /// </summary>
        public static Color GetToolWindowGradientDockStripEndColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.ControlLight;
                case SKINS.CHARCOAL:
                    return Charcoal;
                case SKINS.STEELBLUE:
                    return Color.SteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.DarkSlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkSlateGray;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
            }
        }
        /// <summary>
        /// For STANDARD the start is GradientActiveCaption and the end is ActiveCaption, two
        /// different system colors, which gives a real gradient. Every other skin returns the same
        /// color from both getters.
        /// </summary>
        public static Color GetToolWindowActiveCaptionGradientStartColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.GradientActiveCaption;
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.SlateGray;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
                case SKINS.GRAY:
                    return Color.DarkGray;
            }
        }
        /// <summary>
        /// Paired with the start color above; only the STANDARD branch differs between the two.
        /// </summary>
        public static Color GetToolWindowActiveCaptionGradientEndColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.ActiveCaption;
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.SlateGray;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
                case SKINS.GRAY:
                    return Color.DarkGray;
            }
        }
        /// <summary>
        /// Same pattern as the active caption: STANDARD pairs GradientInactiveCaption with
        /// InactiveCaption, while other skins use one companion shade for both ends.
        /// </summary>
        public static Color GetToolWindowInactiveCaptionGradientStartColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.GradientInactiveCaption;
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.SlateGray;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
                case SKINS.GRAY:
                    return Color.DarkGray;
            }
        }
        /// <summary>
        /// The end color for the inactive caption; it matches the start color for every skin except
        /// STANDARD.
        /// </summary>
        public static Color GetToolWindowInactiveCaptionGradientEndColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.InactiveCaption;
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.SlateGray;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
                case SKINS.GRAY:
                    return Color.DarkGray;
            }
        }
        /// <summary>
        /// Light skins keep the system caption text color. Dark skins get White to match their
        /// companion caption shade.
        /// </summary>
        public static Color GetToolWindowActiveCaptionTextColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.ActiveCaptionText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// Same mapping as the active caption text, but it falls back to
        /// SystemColors.InactiveCaptionText.
        /// </summary>
        public static Color GetToolWindowInactiveCaptionTextColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.InactiveCaptionText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// Light skins use SystemColors.ControlDarkDark. Dark skins use White, so inactive and
        /// active tabs look the same on them.
        /// </summary>
        public static Color GetToolWindowInactiveTabTextColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.ControlDarkDark;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// The companion shade for tool strips. Both notice methods below also use it as the
        /// default notice background.
        /// </summary>
        public static Color GetToolStripBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.Control;
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.SlateGray;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
                case SKINS.GRAY:
                    return Color.DarkGray;
            }
        }
        /// <summary>
        /// STEELBLUE has no case here, so like GRAY it takes the default branch and gets
        /// SystemColors.ControlText. DARKSLATEGRAY, DARKSLATEBLUE, CHARCOAL and NAVY get White.
        /// </summary>
        public static Color GetToolStripForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.ControlText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// STANDARD uses SystemColors.Window. Other skins use their base shade, so grid cells match
        /// the form background.
        /// </summary>
        public static Color GetGridViewCellBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.Window;
                case SKINS.CHARCOAL:
                    return Charcoal;
                case SKINS.STEELBLUE:
                    return Color.SteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.DarkSlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.DarkSlateGray;
                case SKINS.NAVY:
                    return Color.Navy;
                case SKINS.GRAY:
                    return Color.LightGray;
            }
        }
        /// <summary>
        /// WindowText for light and unlisted skins, White for the dark ones, in line with
        /// GetGridViewCellBackColor.
        /// </summary>
        public static Color GetGridViewCellForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.WindowText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// Row headers use the companion shade, the same as the tool strip, which sets them apart
        /// from the base-shade cells.
        /// </summary>
        public static Color GetGridViewRowHeaderBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.Control;
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.SlateGray;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
                case SKINS.GRAY:
                    return Color.DarkGray;
            }
        }
        /// <summary>
        /// Same mapping as GetGridViewCellForeColor.
        /// </summary>
        public static Color GetGridViewRowHeaderForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.WindowText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// Column headers get the same colors as the row headers for every skin.
        /// </summary>
        public static Color GetGridViewColHeaderBackColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                default:
                    return SystemColors.Control;
                case SKINS.CHARCOAL:
                    return LightCharcoal;
                case SKINS.STEELBLUE:
                    return Color.LightSteelBlue;
                case SKINS.DARKSLATEBLUE:
                    return Color.SlateBlue;
                case SKINS.DARKSLATEGRAY:
                    return Color.SlateGray;
                case SKINS.NAVY:
                    return Color.RoyalBlue;
                case SKINS.GRAY:
                    return Color.DarkGray;
            }
        }
        /// <summary>
        /// Same mapping as the row header text.
        /// </summary>
        public static Color GetGridViewColHeaderForeColor()
        {
            switch (selectedSkin)
            {
                case SKINS.STANDARD:
                case SKINS.GRAY:
                default:
                    return SystemColors.WindowText;
                case SKINS.DARKSLATEGRAY:
                case SKINS.DARKSLATEBLUE:
                case SKINS.STEELBLUE:
                case SKINS.CHARCOAL:
                case SKINS.NAVY:
                    return Color.White;
            }
        }
        /// <summary>
        /// Maps a color name to a skin color, so that a notice follows the skin and is not painted
        /// in that literal color. The match is exact and case-sensitive: "red" or null takes the
        /// default branch. For example, with NAVY, "RED" gives Yellow and "BLACK" gives White.
        /// </summary>
        public static Color GetEssNoticeForeColor(string foreColorName)
        {
            switch (foreColorName)
            {
                // "WHITE" uses the tool strip background as the text color. GetEssNoticeBackColor
                // returns the tool strip foreground for "WHITE", so the pair is inverted. For
                // example, with NAVY the text is RoyalBlue on White.
                case "WHITE":
                    return GetToolStripBackColor();
                case "RED":
                case "YELLOW":
                    return GetTextWarningColor();
                case "BLUE":
                    // GetTextSelectedColor is always White, so a "BLUE" notice is white text
                    // whatever the skin.
                    return GetTextSelectedColor();
                case "BLACK":
                case "GREEN":
                default:
                    return GetToolStripForeColor();
            }
        }
        /// <summary>
        /// Uses the same names as GetEssNoticeForeColor and should be called with the same name so
        /// the two colors match. Every name except "WHITE", including null and unknown names,
        /// reaches the first branch; the named labels next to default do not change the result.
        /// </summary>
        public static Color GetEssNoticeBackColor(string foreColorName)
        {
            switch (foreColorName)
            {
                case "BLACK":
                case "GREEN":
                case "RED":
                case "YELLOW":
                case "BLUE":
                default:
                    return GetToolStripBackColor();
                // The only name that changes the background. It swaps in the tool strip text
                // color, which inverts the notice.
                case "WHITE":
                    return GetToolStripForeColor();
            }
        }
    }
}
