/*
 * Wraps a Grid or Expander panel so it can be listed by name, shown or hidden, and restored with
 * its remembered size and neighbours. While the panel is visible, Description reads the expander
 * header text. Once the panel is hidden, Description returns a cached copy, refreshed at the
 * moment Visible turns false. Setting Visible raises VisibilityChanged only on an actual change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace Toolbox.Utils.CustomControls
{
    public class GridPanelDescription
    {
        private string _oldDescription;

        /// <summary>
        /// A grid shows its name and an expander shows "header text - name"; any other element
        /// falls back to object.ToString, which gives the type name.
        /// </summary>
        public override string ToString()
        {
            Grid grid = Element as Grid;
            if (grid != null)
            {
                return Name;
            }
            else
            {
                Expander exp = Element as Expander;
                if (exp != null)
                {
                    return Description + " - " + Name;
                }
            }

            return base.ToString();
        }

      
        public UIElement Element
        {
            get;
            set;
        }

        private bool _visible = false;
        /// <summary>
        /// Setting Visible here fires the event before anyone can subscribe. The sizes are
        /// ActualWidth and ActualHeight, which are 0 if the element has not yet been laid out.
        /// </summary>
        public GridPanelDescription(UIElement element)
        {
            Element = element;
            Visible = true;

            Grid grid = Element as Grid;
            if (grid != null)
            {
                LastKnownWidth = grid.ActualWidth;
                LastKnownHeight = grid.ActualHeight;
            }

            Expander Expander = Element as Expander;
            if (Expander != null)
            {
                LastKnownWidth = Expander.ActualWidth;
                LastKnownHeight = Expander.ActualHeight;
            }
        }

        public string Name
        {
            get
            {
                Grid grid = Element as Grid;
                if (grid != null)
                {
                    return grid.Name;
                }

                Expander expander = Element as Expander;
                if (expander != null)
                {
                    return expander.Name;
                }

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A DockPanel header must hold a TextBlock as its first child; any other header gives its
        /// ToString, so a string header returns itself.
        /// </summary>
        private string _GetDescriptionFromControl()
        {
            Expander expander = Element as Expander;
            if (expander != null)
            {
                DockPanel panel = expander.Header as DockPanel;
                if (panel != null)
                {
                    return ((TextBlock)panel.Children[0]).Text;
                }
                else
                {
                    return expander.Header.ToString();
                }
            }
            throw new NotSupportedException();

        }
        public string Description
        {
            get
            {
                // Each read while visible re-reads the header and refreshes the cache; while
                // hidden, the last cached text is returned.
                if (Visible)
                {
                    _oldDescription = _GetDescriptionFromControl();
                    return _oldDescription;
                }
                else
                {
                    return _oldDescription;
                }
            }
        }


        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                if (_visible != value)
                {
                    _visible = value;

                    // The cache is filled before the event fires, so handlers that read
                    // Description after hiding get the last header text; grids have no header and
                    // are skipped.
                    if(!_visible && Element is Expander)
                    {
                        _oldDescription = _GetDescriptionFromControl();
                    }

                    OnVisibilityChanged(EventArgs.Empty);
                }
            }


        }

        public Tuple<string, string> LastKnownNeighbours { get; set; }

        public double LastKnownWidth { get; set; }

        public double LastKnownHeight { get; set; }

        public event EventHandler VisibilityChanged;
        protected virtual void OnVisibilityChanged(EventArgs e)
        {
            EventHandler handler = VisibilityChanged;
            if (handler != null)
            {
                handler(this, e);
            }

        }
        public IEnumerable<EventHandler> GetVisibilityChangedHandlers()
        {
            // The event field is null when no handler is attached; that gives an empty sequence.
            EventHandler handler = VisibilityChanged;
            if (handler == null)
            {
                return Enumerable.Empty<EventHandler>();
            }
            return handler.GetInvocationList().Select(d => (EventHandler)d);
        }

    }
}
