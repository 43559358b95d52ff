/*
 * Shows one TransformationNumerical control per Overview of the bound collection, each in its own
 * row of the PART_Items grid. Setting Overviews clears the grid, moves the CollectionChanged
 * subscription from the old collection to the new one and rebuilds the rows in DisplayOrder. Later
 * adds, removes and resets are applied on the application dispatcher: an added item gets a new row
 * at the end, while a removed item leaves its row in place at Auto height. A change to this
 * control's Visibility is copied onto every child.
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


namespace ralvaTra.Signum.Controls.Transformations
{
    /// <summary>
    /// Interaction logic for TransformationNumericalView.xaml
    /// </summary>
    public partial class TransformationNumericalView : UserControl 
    {

        public static readonly System.Windows.DependencyProperty OverviewsProperty =
            System.Windows.DependencyProperty.Register("Overviews", typeof(ObservableCollection<ralvaTra.Signum.Data.Overview>), typeof(TransformationNumericalView));

        public ObservableCollection<ralvaTra.Signum.Data.Overview> Overviews
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<ralvaTra.Signum.Data.Overview>)this.GetValue(OverviewsProperty); }
            set { this.SetValue(OverviewsProperty, value); }
        }


        ILog _logger = LogManager.GetLogger(typeof(TransformationNumericalView));


        public TransformationNumericalView()
        {
            InitializeComponent();
            
        }



        /// <summary>
        /// Any exception from the rebuild or the visibility pass is logged and swallowed, and
        /// base.OnPropertyChanged is then skipped for that change.
        /// </summary>
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.Property == OverviewsProperty)
                {
                    // Children and RowDefinitions are both cleared, so a rebuild starts from row zero.
                    this.PART_Items.Children.Clear();
                    this.PART_Items.RowDefinitions.Clear();

                    // Unsubscribing from the previous collection stops its later changes from
                    // adding rows to this view.
                    var oldOverviews = e.OldValue as ObservableCollection<ralvaTra.Signum.Data.Overview>;
                    if (oldOverviews != null)
                        oldOverviews.CollectionChanged -= new NotifyCollectionChangedEventHandler(_OverviewsCollectionChanged);

                    if (Overviews == null)
                    {
                        base.OnPropertyChanged(e);
                        return;
                    }

                    // Removing before adding keeps this handler attached at most once to the
                    // collection.
                    Overviews.CollectionChanged -= new NotifyCollectionChangedEventHandler(_OverviewsCollectionChanged);
                    Overviews.CollectionChanged += new NotifyCollectionChangedEventHandler(_OverviewsCollectionChanged);

                    // The sorted sequence is copied to a list before any row is made; with
                    // DisplayOrder values 2, 0, 1 the items land in rows 0, 1, 2 in the order 0,
                    // 1, 2.
                    foreach (Overview item in Overviews.OrderBy(x => x.DisplayOrder).ToList())
                    {
                        _AddOverView(item);
                    }
                }

                else if (e.Property == UIElement.VisibilityProperty)
                {
                    // The 200 fallback applies only on a Collapsed to Visible change with an
                    // explicit Height of 0; an unset Height is NaN and is left alone.
                    if (((Visibility)e.OldValue) == Visibility.Collapsed && ((Visibility)e.NewValue) == Visibility.Visible)
                        if(this.Height ==0)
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

        /// <summary>
        /// A negative position appends a new row; a non-negative one reuses that row index without
        /// adding a RowDefinition, so that row must already exist.
        /// </summary>
        void _AddOverView(Overview overview, int position = -1)
        {
            TransformationNumerical item;

            item = new TransformationNumerical(overview.OverviewId);

            TransformationItem data = (TransformationItem)overview.DataContext;
            item.DataContext = data;

            if (position < 0)
            {
                // The new row index equals the row count before adding, so with three rows the
                // item goes into row 3; every appended row has the same 200-star weight and so
                // shares space equally.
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

        /// <summary>
        /// The update is queued with BeginInvoke and runs on the UI thread after this handler
        /// returns. For a Replace both lists are set, so the new item is appended before the old
        /// one is removed.
        /// </summary>
        void _OverviewsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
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
                                // The emptied row is kept and sized Auto so it takes no space and
                                // the row numbers of other items do not change; such rows remain
                                // until a Reset or a new Overviews value.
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
        /// Returns the grid row of the first child whose OverViewId matches, or -1 when none does;
        /// returning right after Remove ends the enumeration of the Children collection it just
        /// changed.
        /// </summary>
        int _RemoveOverView(Overview remove)
        {

            foreach (TransformationNumerical item in PART_Items.Children)
            {
                if (item.OverViewId == remove.OverviewId)
                {
                    int row = System.Windows.Controls.Grid.GetRow(item);
                    item.DataContext = null;
                    PART_Items.Children.Remove(item);

                    return row;
                }
            }

            return -1;

        }

    }
}
