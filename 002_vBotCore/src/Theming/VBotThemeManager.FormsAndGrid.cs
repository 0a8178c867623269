namespace vBot.Core.Theming
{
    public static partial class VBotThemeManager
    {
        /// <summary>Themes every open form again, for example after the mode changed.</summary>
        public static void ThemeForms()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                ApplyIfDark(form);
        }

        /// <summary>Themes a control in the configured mode (another name of ApplyIfDark).</summary>
        public static void ApplyTheme(Control control) => ApplyIfDark(control);

        public static bool IsDark => IsDarkMode;

        /// <summary>Themes a control that follows the theme (another name of ApplyIfDark).</summary>
        public static void Register(Control control) => ApplyIfDark(control);

        public static void Apply(Control control) => ApplyIfDark(control);

        /// <summary>Form background and control text colour in the configured mode.</summary>
        public static Color FormBack => IsDarkMode ? CurrentPalette.WindowBackground : SystemColors.Control;

        public static Color ControlFore => IsDarkMode ? CurrentPalette.PrimaryText : SystemColors.ControlText;

        private static void ApplyDarkDataGridView(DataGridView grid, VBotThemePalette theme)
        {
            grid.BackgroundColor = theme.PanelBackground;
            grid.GridColor = theme.Border;
            grid.BorderStyle = BorderStyle.None;
            grid.EnableHeadersVisualStyles = false;
            grid.DefaultCellStyle.BackColor = theme.InputBackground;
            grid.DefaultCellStyle.ForeColor = theme.PrimaryText;
            grid.DefaultCellStyle.SelectionBackColor = theme.SelectionBackground;
            grid.DefaultCellStyle.SelectionForeColor = theme.PrimaryText;
            grid.ColumnHeadersDefaultCellStyle.BackColor = theme.MenuBackground;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = theme.PrimaryText;
            grid.RowHeadersDefaultCellStyle.BackColor = theme.MenuBackground;
            grid.RowHeadersDefaultCellStyle.ForeColor = theme.PrimaryText;
        }
    }
}
