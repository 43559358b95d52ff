/*
 * A TraceView for print pages that draws traces as vector Polyline elements on a canvas from the
 * template. Whenever Packets changes, the canvas is emptied and one polyline is added for each
 * series that is switched on and of polyline type. Its vertical position comes from DisplayService
 * and its width from the scaled display size. Writing to the bitmap map is overridden to do
 * nothing, so the canvas holds the only drawing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ralvaTra.Signum.Controls.TraceControls;
using ralvaTra.Signum.Data.Packets;
using DisplaySerieType = ralvaTra.Signum.Data.Packets.DisplaySerie.DisplayTypeFlag;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Print
{
	[TemplatePart(Name = ElementCanvas, Type = typeof(Canvas))]
	public class PrintTraces : TraceView
	{
		private static ILog _logger = LogManager.GetLogger(typeof(PrintTraces));
		private const string ElementCanvas = "PART_PrintTraceCanvas";

		private Canvas _canvas;
		public static readonly DependencyProperty TraceThicknessProperty;
		public int TraceThickness { get { return (int)GetValue(TraceThicknessProperty); } set { SetValue(TraceThicknessProperty, value); } }

		static PrintTraces()
		{
			// Trace thickness defaults to 1 and is passed to each plotted polyline.
			TraceThicknessProperty = DependencyProperty.Register("TraceThickness", typeof(int), typeof(PrintTraces), new PropertyMetadata(1));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PrintTraces), new FrameworkPropertyMetadata(typeof(PrintTraces)));
		}

		public PrintTraces()
		{

		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_canvas = GetTemplateChild(ElementCanvas) as Canvas;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// Packets changes are drawn here and never reach the base handler; every other
			// property goes to the base.
			if (e.Property == PacketsProperty)
				_DrawTraces(Packets);
			else
				base.OnPropertyChanged(e);
		}
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			_ResizeDisplayWithTimer();
		}

		protected override void _OnResize(Size newSize)
		{
            // && binds tighter than ||, so the size test fails only when both sides are zero or
            // less. For example, 0 by 300 still passes.
            if (newSize.Width <= 0 && newSize.Height <= 0 ||
                _image == null || DisplayService == null)
			return;
		    TraceViewSize = newSize;
		}

		protected override void _DrawTraces(IPacket[] packets)
		{
			try
			{
				if (DisplayService?.DisplayInfo == null || _canvas == null ||
					DisplayService.DisplayInfo.ScaledDisplaySize.Width <= 0)
					return;
				// The canvas is cleared before the data check, so a page without data prints no
				// traces.
				_canvas.Children.Clear();
				if (!_IsDataAvailable(packets))
					return;
				// The scaled width is truncated to whole units before plotting.
				int _W = (int) DisplayService.DisplayInfo.ScaledDisplaySize.Width;
				// Each packet is cast to DisplayPacket. Any other kind throws, and the exception
				// is caught and logged below with the canvas partly drawn.
				foreach (DisplayPacket packet in packets)
				{
					// Y positions are looked up for the packet's traces and indexed by each
					// series' Index.
					var yPositions = DisplayService.GetAllYPositions(packet.TraceIndices.ToArray());
					foreach (DisplaySerie serie in packet)
					{
						if ((false == serie.On) || (serie.DisplayType != DisplaySerieType.PolyLine))
							continue;
						Polyline poly = serie.PlotSamples(_W, yPositions[serie.Index], TraceThickness);
						_canvas.Children.Add(poly);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error("_DrawTraces failed.", ex);
			}
		}

		protected override void _WriteToMap(Int32Rect dataRectInt, IPacket[] packets)
		{
			return;
		}
	}
}
