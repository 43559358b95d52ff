/*
 * Draws a Code 39 barcode for the Code property onto PART_Canvas as alternating black and white
 * rectangles, with the human-readable text below. The drawing is redone whenever Code or the
 * control's rendered width or height changes.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System;

namespace Toolbox.Utils.BarCodes {
    public partial class BarCodeControl : System.Windows.Controls.UserControl {
        /// <summary>
        /// Registered with no default value or metadata, so changes are handled in
        /// OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty CodeProperty =
            DependencyProperty.Register("Code", typeof(string), typeof(BarCodeControl));

        public BarCodeControl () {
            InitializeComponent();
        }

        public string Code {
            get { return (string)GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            if (e.Property == CodeProperty) {
                //this is the actual value set now in the Code property
                if (PART_Canvas != null) {
                    _DrawBarCode(this.Code);
                }
            }

            // Size changes redraw because every bar width and the font size are scaled from
            // ActualWidth.
            if (e.Property == FrameworkElement.ActualWidthProperty || e.Property == FrameworkElement.ActualHeightProperty) {
                _DrawBarCode(this.Code);
            }
        }

        private void _DrawBarCode (string code) {
            // Encodes without a check digit; EncodedData comes back as a string of 't' (thin) and
            // 'w' (wide) elements.
            Barcodes bc = new Barcodes();
            bc.BarcodeType = Barcodes.BarcodeEnum.Code39;
            bc.Data = code;
            bc.CheckDigit = Barcodes.YesNoEnum.No;
            bc.encode();

            String encodedStrip = bc.EncodedData;
            String humanText = bc.HumanText;

            // The width is split into 185 units, and a wide element is three units. Example: a
            // 370-pixel width gives 2-pixel thin bars and 6-pixel wide bars.
            double UnitByPixel = (this.ActualWidth) / 185.0;
            double ThinWide = 3.0 * UnitByPixel;

            int encodedLength = encodedStrip.Length;

            this.PART_Canvas.Children.Clear();

            double Left = 10;
            int Top = 10;
            int foreground = 0;

            for (int i = 0; i < encodedLength; i++) {
                Rectangle _Rectangle = new Rectangle();
                // Bars leave room at the bottom for the text, whose font size is also one tenth of
                // the width.
                _Rectangle.Height = this.ActualHeight - (this.ActualWidth / 10.0);

                // Colours alternate per element, starting with black, so even positions are bars
                // and odd positions are spaces.
                if (foreground == 0) {
                    foreground = 1;
                    _Rectangle.Fill = new SolidColorBrush(Colors.Black);
                } else {
                    foreground = 0;
                    _Rectangle.Fill = new SolidColorBrush(Colors.White);
                }

                Canvas.SetLeft(_Rectangle, Left);
                Canvas.SetTop(_Rectangle, Top);

                // Any other character adds a rectangle with no width set and does not move Left,
                // though it still flips the colour.
                if (encodedStrip[i] == 't') {
                    _Rectangle.Width = UnitByPixel;
                    Left = Left + UnitByPixel;
                } else if (encodedStrip[i] == 'w') {
                    _Rectangle.Width = ThinWide;
                    Left = Left + ThinWide;
                }

                this.PART_Canvas.Children.Add(_Rectangle);
            }

            TextBlock Text = new TextBlock();
            Text.Background = Brushes.White;
            Text.Text = humanText;
            double h = this.ActualWidth / 10;
            Text.FontSize = h;
            Text.FontFamily = new FontFamily("Courier New");
            Rect rect = new Rect(0, 0, 0, 0);
            Text.Arrange(rect);

            // Left now holds the right edge of the last bar, and that value sets where the text is
            // placed.
            Canvas.SetLeft(Text, (Left - Text.ActualWidth) / 2);

            Canvas.SetTop(Text, this.ActualHeight - Text.FontSize);

            PART_Canvas.Children.Add(Text);
        }
    }
}
