/*
 * Handles tab switching on the main form and builds the themed icons shown on its flat buttons. On
 * a tab change it refreshes the scripts panel and referrals, loads the main tab when it is
 * selected, and always reapplies the form theme at the end. Button icons go from a key, to an
 * embedded PNG resource name, to a 16-pixel bitmap that is recolored with the dark theme's
 * foreground color when the source art is mostly dark. Loaded icons are cached per theme, so a
 * dark-mode copy never replaces a light-mode copy.
 */
using vBot.Controls;
using vBot.Core;
using vBot.Core.Theming;
using vBot.Theme;
using vBot.Types;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace vBot.Views;

public partial class Main : Form
{
    private void UpdateSelectedTab(object sender, EventArgs e)
    {
        // The finally block reapplies the theme even if loading a tab throws, so newly created
        // controls are still styled.
        try
        {
            try
            {
                // SelectedIndex is -1 when no tab is selected, so the bounds check falls back to
                // "other" instead of indexing out of range.
                var selectedTab = MainTabs2.SelectedIndex >= 0 && MainTabs2.SelectedIndex < MainTabs2.TabCount
                    ? MainTabs2.TabPages[MainTabs2.SelectedIndex].Name
                    : "other";

                Logger.Trace($"Main.Click main={MainTabs2.SelectedIndex} selectedTab='{selectedTab}'");
            }
            catch { }

            // Searches the whole control tree for a control named "scripts", then takes the first
            // FlowLayoutPanel directly inside it.
            var scriptsHost = Controls.Find("scripts", true).FirstOrDefault();
            var script = scriptsHost?.Controls.OfType<FlowLayoutPanel>().FirstOrDefault();
            if (script is not null)
            {
                UpdateScriptsTab(script, MainTabs2.SelectedIndex);
            }

            UpdateReferrals();

            var selectedPage = MainTabs2.SelectedIndex >= 0 && MainTabs2.SelectedIndex < MainTabs2.TabCount
                ? MainTabs2.TabPages[MainTabs2.SelectedIndex]
                : null;
            if (string.Equals(selectedPage?.Text.ToKey(), "main"))
            {
                try
                {
                    Logger.Debug("Main tab selected");
                }
                catch { }

                LoadMainTab();

                // Update navigator from main tabs
                var subTabControl = MainTabs2.Controls.Cast<Control>().FirstOrDefault(x => x.Text.ToKey() == "main")?.Controls
                    .Find("tabControl", true).FirstOrDefault() as TabControl;
                // The sub tab control is filled only while it has no pages, so selecting the main
                // tab again does not rebuild it.
                if (subTabControl is not null && subTabControl.TabCount == 0)
                {
                    UpdateTabs(subTabControl);
                }
            }
        }
        finally
        {
            ThemedUiTheme.ApplyMainForm(this);
        }
    }

    /// <summary>
    /// A live button registered under the key in ThemedControls is reused, with its text, tooltip
    /// and width refreshed to fit the panel. Otherwise a new 30-pixel-high button is made, and only
    /// that new button gets the click handler.
    /// </summary>
    private FlatButton GetOrCreateButton(string buttonKey, string name, Panel flowLayout, string sourcePath)
    {
        var width = flowLayout.Width;

        if (ThemedControls.TryGetValue(buttonKey, out var enableBtn))
        {
            if (enableBtn is not null && enableBtn.IsDisposed is false)
            {
                enableBtn.Text = name;
                AddToolTip(enableBtn, sourcePath);
                enableBtn.Width = width;
                return enableBtn;
            }
        }

        enableBtn = new FlatButton
        {
            Text = name,
            Name = buttonKey,
            Width = width,
            Height = 30,
            Margin = new Padding(0, 0, 0, 0),
            Tag = sourcePath
        };
        AddToolTip(enableBtn, sourcePath);
        enableBtn.Click += OnSearchClick;
        return enableBtn;
    }

    private void ApplyButtonImage(FlatButton control, string path)
    {
        // When the key has no icon, the image is cleared but the same left alignment and padding
        // are kept, so text lines up with buttons that do have icons.
        if (control is null)
        {
            return;
        }

        var imageFile = MapIconResourceName(path);
        if (string.IsNullOrEmpty(imageFile))
        {
            control.Image = null;
            control.TextImageRelation = TextImageRelation.Overlay;
            control.TextAlign = ContentAlignment.MiddleLeft;
            control.Padding = new Padding(15, 0, 9, 0);
            return;
        }

        var imageKey = BuildThemedName(imageFile);
        if (!imageCache.TryGetValue(imageKey, out var image))
        {
            image = LoadThemedIcon(imageFile, 16);
            // A failed load is not cached, so a later call tries again, and the button keeps
            // whatever image it already had.
            if (image is null)
            {
                return;
            }

            imageCache[imageKey] = image;
        }

        control.Image = image;
        control.ImageAlign = ContentAlignment.MiddleLeft;
        control.TextImageRelation = TextImageRelation.ImageBeforeText;
        control.TextAlign = ContentAlignment.MiddleLeft;
        control.Padding = new Padding(15, 0, 9, 0);
    }

    private static string BuildThemedName(string name)
    {
        // Adds the theme to the cache key, e.g. "vBot.Resources.Icons.icon01.png" becomes
        // "vBot.Resources.Icons.icon01.png:dark" in dark mode.
        return string.Concat(name, ":", VBotThemeManager.IsDarkMode ? "dark" : "light");
    }

    private static string MapIconResourceName(string name)
    {
        // Only "key21" depends on the theme, choosing a different icon for dark and light mode.
        // Any key not listed gives null.
        var resource = name switch
        {
            "key01" => "icon01",
            "key02" => "icon02",
            "key03" => "icon03",
            "key04" => "icon04",
            "key05" => "icon05",
            "key06" => "icon06",
            "key07" => "icon07",
            "key08" => "icon08",
            "key09" => "icon09",
            "key10" => "icon10",
            "key11" => "icon11",
            "key12" => "icon12",
            "key13" => "icon13",
            "key14" => "icon14",
            "key15" => "icon15",
            "key16" => "icon16",
            "key17" => "icon17",
            "key18" => "icon18",
            "key19" => "icon19",
            "key20" => "icon20",
            "key21" => VBotThemeManager.IsDarkMode ? "icon21" : "icon22",
            _ => null
        };

        if (resource is null)
        {
            return null;
        }

        return string.Format("vBot.Resources.Icons.{0}.png", resource);
    }

    private static Image LoadThemedIcon(string resourceName, int targetSize)
    {
        try
        {
            using var image = LoadEmbeddedImage(resourceName);
            if (image is null)
            {
                return null;
            }

            using var resized = new Bitmap(image, new Size(targetSize, targetSize));

            // Resource names containing "colored" or "logo", in any case, keep their original
            // colors.
            var keepColors = resourceName is not null
                && (resourceName.IndexOf("colored", StringComparison.OrdinalIgnoreCase) >= 0
                    || resourceName.IndexOf("logo", StringComparison.OrdinalIgnoreCase) >= 0);

            if (keepColors is false && VBotThemeManager.IsDarkMode && IsMostlyDark(resized))
            {
                return RecolorBitmap(resized, VBotThemeManager.Dark.ForeColor);
            }

            // Copies the resized bitmap because the using declaration disposes it when the method
            // returns.
            return new Bitmap(resized);
        }
        catch
        {
            return null;
        }
    }

    private static Image LoadEmbeddedImage(string resourceName)
    {
        try
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            if (stream is null)
            {
                return null;
            }

            // Image.FromStream needs its stream for the image's lifetime, so the pixels are copied
            // into a new Bitmap before the stream is disposed.
            using var image = Image.FromStream(stream);
            return new Bitmap(image);
        }
        catch
        {
            return null;
        }
    }

    private static bool IsMostlyDark(Bitmap bitmap)
    {
        if (bitmap is null)
        {
            return false;
        }

        var checkedPixels = 0;
        var lightPixels = 0;

        for (var y = 0; y < bitmap.Height; y++)
        {
            for (var x = 0; x < bitmap.Width; x++)
            {
                var pixel = bitmap.GetPixel(x, y);
                // Pixels with alpha under 45 are treated as background and ignored.
                if (pixel.A < 45)
                {
                    continue;
                }

                checkedPixels++;

                var spread = Math.Max(Math.Abs(pixel.R - pixel.G),
                    Math.Max(Math.Abs(pixel.R - pixel.B), Math.Abs(pixel.G - pixel.B)));
                // A pixel counts as light if it is clearly colored (channels differ by more than
                // 20) or bright (brightness above 0.44).
                if (spread > 20 || pixel.GetBrightness() > 0.44f)
                {
                    lightPixels++;
                }
            }
        }

        if (checkedPixels > 0)
        {
            // True when fewer than one fifth of the checked pixels are light. For example, with
            // 200 checked pixels, 39 light ones give 195 < 200 (dark), but 40 give 200, which is
            // not less than 200. An image with no opaque pixels returns false.
            return lightPixels * 5 < checkedPixels;
        }

        return false;
    }

    private static Bitmap RecolorBitmap(Bitmap source, Color tint)
    {
        var recolored = new Bitmap(source.Width, source.Height);

        for (var y = 0; y < source.Height; y++)
        {
            for (var x = 0; x < source.Width; x++)
            {
                var pixel = source.GetPixel(x, y);
                // Keeps each pixel's alpha and replaces its color with the tint, so edges stay
                // smooth. Fully transparent pixels stay transparent.
                recolored.SetPixel(x, y, pixel.A == 0 ? Color.Transparent : Color.FromArgb(pixel.A, tint));
            }
        }

        return recolored;
    }

    private string GetTabNames()
    {
        // Joins the key of each tab's text with "|", in the order of the tab control's Controls
        // collection.
        var tabStates = MainTabs2.Controls.Cast<Control>().Select(x => x.Text.ToKey());
        return string.Join("|", tabStates.ToArray());
    }
}
