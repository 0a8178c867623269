/*
 * Provides the xPacketTool content control. It creates the control lazily through
 * DesktopForm.Instance, caches it, and creates it again once the cached control is disposed. If
 * creation throws, it logs the exception and caches a fallback panel with an error label, so later
 * reads return that panel without retrying until the panel is disposed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using vBot.Core;

namespace vBot.xPacketTool.Views
{
    /// <summary>
    /// Tab bileşenlerini render eden yardımcı sınıf
    /// </summary>
    internal static class ErrorPanelHost
    {
        private static Control? _cachedContent;
        
        public static Control ErrorPanel
        {
            get
            {
                // A disposed control cannot be shown again, so the cache is rebuilt in that case
                // as well as when it is empty.
                if (_cachedContent == null || _cachedContent.IsDisposed)
                {
                    try
                    {
                        _cachedContent = DesktopForm.Instance();
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(LogLevel.Error, $"[xPacketTool] DesktopForm oluşturma hatası: {ex}");
                        
                        // Fallback: Basit bir hata paneli
                        var panel = new Panel();
                        panel.Name = "xPacketToolErrorPanel";
                        panel.Dock = DockStyle.Fill;
                        
                        var errorLabel = new Label();
                        errorLabel.Text = "xPacketTool failed to load.\nPlease restart the application.";
                        errorLabel.Dock = DockStyle.Fill;
                        errorLabel.TextAlign = ContentAlignment.MiddleCenter;
                        
                        panel.Controls.Add(errorLabel);
                        // Caching the fallback means a single failure is logged once, not on every
                        // read.
                        _cachedContent = panel;
                    }
                }
                
                return _cachedContent;
            }
        }
    }
}
