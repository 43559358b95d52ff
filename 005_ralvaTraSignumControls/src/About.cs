/*
 * Builds a fixed-size dialog whose only content is a text block, one line per item: brand name
 * with Acquire or Reader, this assembly's version, then the optional lines.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Branding;

namespace ralvaTra.Signum.Controls
{
    /// <summary>
    /// About box: product, client and server version, serial number and the evaluation notice.
    /// </summary>
    public class About : Window
    {
        public About(DependencyObject owner, string evaluation, bool isAcquire, Version serverVersion, string serial)
        {
            // The window containing the owner element becomes the owner, so CenterOwner places the
            // box over it.
            Owner = GetWindow(owner);
            Title = "About";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            var text = new TextBlock { Margin = new Thickness(20) };
            // Server and SN lines are dropped when null; the evaluation line when null or empty.
            text.Text = BrandHelper.GetBrand().GetFullBrandName() + (isAcquire ? " Acquire" : " Reader")
                + Environment.NewLine + "Version " + Assembly.GetExecutingAssembly().GetName().Version
                + (serverVersion != null ? Environment.NewLine + "Server " + serverVersion : "")
                + (serial != null ? Environment.NewLine + "SN " + serial : "")
                + (string.IsNullOrEmpty(evaluation) ? "" : Environment.NewLine + evaluation);
            Content = text;
        }

        public void ShowAbout()
        {
            // Modal: returns only once the box is closed.
            ShowDialog();
        }
    }
}
