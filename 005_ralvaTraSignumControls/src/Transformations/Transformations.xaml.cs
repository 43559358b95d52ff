/*
 * Hosts one TransformationDisplay per Overview in its own row of the PART_Items grid, with the
 * concrete control type read at run time from the overview's Transformation.UITypeName and created
 * through Activator. Setting Overviews rebuilds the grid in DisplayOrder and subscribes to the
 * collection, whose later changes are applied on the dispatcher by appending rows or collapsing
 * the row of a removed item. Dropping a dragged display onto the grid swaps it with the display in
 * the row under the pointer and writes both new row indices back to DisplayOrder. EnableSplitter
 * reports whether any display is in the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using log4net;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using System.Windows.Controls;
using ralvaTra.Signum.Data.Exceptions;


namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for Transformations.xaml
    /// </summary>
    public partial class Transformations : UserControl
    {
        private static ILog _logger = LogManager.GetLogger(typeof(Transformations));

        public static readonly System.Windows.DependencyProperty OverviewsProperty =
            System.Windows.DependencyProperty.Register("Overviews", typeof(ObservableCollection<ralvaTra.Signum.Data.Overview>), typeof(Transformations));

        public static readonly System.Windows.DependencyProperty LabelWidthProperty =
            System.Windows.DependencyProperty.Register("LabelWidth", typeof(double), typeof(Transformations));

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(SignumStateManager), typeof(Transformations));

        public ObservableCollection<ralvaTra.Signum.Data.Overview> Overviews
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<ralvaTra.Signum.Data.Overview>)this.GetValue(OverviewsProperty); }
            set { this.SetValue(OverviewsProperty, value); }
        }

        public double LabelWidth
        {
            get { return (double)this.GetValue(LabelWidthProperty); }
            set { this.SetValue(LabelWidthProperty, value); }
        }

        

        /// <summary>
        /// The catch rethrows unchanged, so a failure inside InitializeComponent still reaches the
        /// caller with its original stack.
        /// </summary>
        public Transformations()
        {

            try
            {
                
                
                InitializeComponent();
                
            }
            catch (Exception)
            {
                
                throw;
            }
            
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }


        /// <summary>
        /// Any exception is logged and swallowed and base.OnPropertyChanged is skipped for that
        /// change; an overview whose control cannot be created stops the remaining overviews from
        /// being added.
        /// </summary>
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {

            try
            {
                if (e.Property == OverviewsProperty)
                {
                    this.PART_Items.Children.Clear();
                    this.PART_Items.RowDefinitions.Clear();

                    var oldOverviews = e.OldValue as ObservableCollection<ralvaTra.Signum.Data.Overview>;
                    if (oldOverviews != null)
                        oldOverviews.CollectionChanged -= new NotifyCollectionChangedEventHandler(_OverviewsCollectionChanged);

                    if (Overviews == null)
                    {
                        base.OnPropertyChanged(e);
                        return;
                    }
                    
                    Overviews.CollectionChanged -= new NotifyCollectionChangedEventHandler(_OverviewsCollectionChanged);
                    Overviews.CollectionChanged += new NotifyCollectionChangedEventHandler(_OverviewsCollectionChanged);

                    foreach (Overview item in Overviews.OrderBy(x => x.DisplayOrder).ToList())
                    {
                        _AddOverView(item);
                    }
                }

                else if (e.Property == UIElement.VisibilityProperty)
                {
                    if (((Visibility)e.OldValue) == Visibility.Collapsed && ((Visibility)e.NewValue) == Visibility.Visible)
                        if (this.Height == 0)
                            this.Height = 200;

                    foreach (var item in this.PART_Items.Children)
                    {
                        ((UIElement)item).Visibility = (Visibility)e.NewValue;
                    }
                }

                base.OnPropertyChanged(e);
            }
            catch (Exception ex)
            {
                
                _logger.Error(ex.ToString());
            }
        }

        void _AddOverView(Overview overview, int position = -1)
        {
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and mscorlib, and returns null when no type matches.
            Type trandformationKeyType = Type.GetType(overview.Transformation.UITypeName);
            // A missing type raises LocalizedException carrying the transformation's Name and
            // UITypeName; the callers here catch and log it.
            if (trandformationKeyType == null)
                throw new LocalizedException("TransformationNotSupportedString", overview.Transformation.Name,overview.Transformation.UITypeName);
            
            
            

            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            // The named type needs a public parameterless constructor and must derive from
            // TransformationDisplay for the DataContext assignment below to succeed.
            var item = Activator.CreateInstance(trandformationKeyType) as TransformationDisplay;
            TransformationItem data = (TransformationItem)overview.DataContext;
            item.DataContext = data;

            if (position < 0)
            {
                // The new row index equals the row count before adding, so with two rows the
                // display goes into row 2 at the same 200-star weight as the others.
                position = this.PART_Items.RowDefinitions.Count;
                var newRow = new System.Windows.Controls.RowDefinition()
                {
                    Height = new GridLength(200, GridUnitType.Star)
                };
                this.PART_Items.RowDefinitions.Add(newRow);
                System.Windows.Controls.Grid.SetRow(item, position);
            }
            else
            {
                System.Windows.Controls.Grid.SetRow(item, position);
            }

            this.PART_Items.Children.Add(item);
        }

        void _OverviewsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // BeginInvoke queues the update on the UI thread; a Reset clears the grid, new items
            // are appended and then old items are removed, so a Replace appends before it removes.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        PART_Items.Children.Clear();
                        PART_Items.RowDefinitions.Clear();
                    }
                    if (e.NewItems != null)
                    {
                        foreach (Overview item in e.NewItems)
                        {
                            _AddOverView(item);
                        }
                    }
                    if (e.OldItems != null)
                    {
                        foreach (Overview item in e.OldItems)
                        {
                            int x = this._RemoveOverView(item);
                            if (x >= 0)
                            {
                                // The emptied row stays and shrinks to Auto height, so other rows
                                // keep their indices and the drop handler still counts its zero
                                // ActualHeight.
                                PART_Items.RowDefinitions[x].Height = new GridLength(0, GridUnitType.Auto);
                            }
                        }

                    }

                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }));
        }

        /// <summary>
        /// Matches on each display's own Overview rather than its DataContext, skips displays whose
        /// Overview is null, and returns the first match's row or -1.
        /// </summary>
        int _RemoveOverView(Overview remove)
        {

            foreach (TransformationDisplay item in PART_Items.Children)
            {
                if (item.Overview != null && item.Overview.OverviewId == remove.OverviewId)
                {
                    int row = System.Windows.Controls.Grid.GetRow(item);
                    
                    item.DataContext = null;
                    PART_Items.Children.Remove(item);

                    return row;
                }
                    
            }

            return -1;

        }

        public SignumStateManager State
        {
            get { return (SignumStateManager)GetValue(StateProperty); }
            set
            {
                SetValue(StateProperty, value);
            }
        }

        /// <summary>
        /// Computed on each read and raises no change notification; it is false before PART_Items
        /// exists and true once any child is in the grid.
        /// </summary>
        public bool EnableSplitter
        {
            get
            {
                if (PART_Items == null)
                {
                    return false;
                }
                else
                {
                    return (PART_Items.Children.Count > 0);
                }
            }
        }


        /// <summary>
        /// Only data stored under the DragDropTrend format as a TransformationDisplay is handled;
        /// anything else is ignored.
        /// </summary>
        private void PART_Items_Drop(object sender, DragEventArgs e)
        {
            var tempTrend = e.Data.GetData("DragDropTrend") as TransformationDisplay;
            if (tempTrend != null)
            {
                double tempHeight = 0;
                int i = 0;

                // The drop point is measured from the top of the grid and row heights are summed
                // until one passes it; with rows of 150, 150 and 0 a drop at Y 200 selects row 1.
                // A point below all rows matches nothing and changes nothing.
                Point p = e.GetPosition(PART_Items);
                foreach (RowDefinition item in PART_Items.RowDefinitions)
                {
                    tempHeight += item.ActualHeight;
                    if (p.Y < tempHeight)
                    {
                        foreach (TransformationDisplay row in PART_Items.Children)
                        {
                            if (Grid.GetRow(row) == i)
                            {
                                // The display in the target row takes the dragged display's old
                                // row; dropping from row 0 onto row 2 leaves the dragged one in
                                // row 2 with DisplayOrder 2 and the other in row 0 with
                                // DisplayOrder 0.
                                var tmpRow = Grid.GetRow(tempTrend);
                                Grid.SetRow(tempTrend, i);
                                Grid.SetRow(row, tmpRow);
                                row.Overview.DisplayOrder = tmpRow;
                                tempTrend.Overview.DisplayOrder = i;




                            }
                        }

                        // Stops after the first row that contains the point.
                        break;
                    }
                    i++;
                }
            }
        }
    }
}
