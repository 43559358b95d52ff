/*
 * Control that shows one line of page information: the page start time, the recorded offset and
 * the page duration. The text is formatted through a localized format string into the
 * PART_PageInfo text block. When any of the three properties changes, the text is rebuilt, but
 * only after the template part has been found. OnApplyTemplate does not fill in the text itself.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.TraceControls
{
    [TemplatePart(Name = ElementTextBlock, Type = typeof(TextBlock))]
    public class PageInfoView : Control
    {
        protected const string ElementTextBlock = "PART_PageInfo";
        protected TextBlock _pageInfo;

        public static readonly DependencyProperty PageStartProperty = DependencyProperty.Register("PageStart", typeof(DateTime), typeof(PageInfoView));

        public static readonly DependencyProperty PageStartRecordedSecondsProperty = DependencyProperty.Register("PageStartRecordedSeconds", typeof(TimeSpan), typeof(PageInfoView));

        public static readonly DependencyProperty PageDurationProperty = DependencyProperty.Register("PageDuration", typeof(TimeSpan), typeof(PageInfoView));

        public DateTime PageStart
        {
            get { return (DateTime)GetValue(PageStartProperty); }
            set { SetValue(PageStartProperty, value); }
        }
        public TimeSpan PageStartRecordedSeconds
        {
            get { return (TimeSpan)GetValue(PageStartRecordedSecondsProperty); }
            set { SetValue(PageStartRecordedSecondsProperty, value); }
        }

        public TimeSpan PageDuration
        {
            get { return (TimeSpan)GetValue(PageDurationProperty); }
            set { SetValue(PageDurationProperty, value); }
        }

        static PageInfoView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PageInfoView),
                new FrameworkPropertyMetadata(typeof(PageInfoView)));
        }

        public override void OnApplyTemplate()
        {
            // A template without the part leaves _pageInfo null, and all text updates are then
            // skipped.
            _pageInfo = GetTemplateChild(ElementTextBlock) as TextBlock;
            base.OnApplyTemplate();
        }
        public string PageInfoStringBuild
        {
            get
            {
                // Adds up to two fractional-second digits to the culture's long time pattern. For
                // example, "HH:mm:ss" becomes "HH:mm:ss.FF", and 14:05:07.5 shows as "14:05:07.5",
                // because FF drops trailing zeros.
                var formatName = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
                formatName = formatName.Replace("ss", "ss.FF");
                // The duration is passed as total seconds, a double. The recorded offset is passed
                // as a TimeSpan, so its format depends on the localized string.
                return string.Format(ralvaTra.Localization.Strings.PageInfoString, PageStart.ToString(formatName, CultureInfo.CurrentCulture), PageStartRecordedSeconds, PageDuration.TotalSeconds);
            }
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == PageStartProperty ||
                e.Property == PageDurationProperty ||
                e.Property == PageStartRecordedSecondsProperty)
            {
                if(_pageInfo != null)
                {
                    _pageInfo.Text = PageInfoStringBuild;
                }
            }
            base.OnPropertyChanged(e);
        }
    }
}
