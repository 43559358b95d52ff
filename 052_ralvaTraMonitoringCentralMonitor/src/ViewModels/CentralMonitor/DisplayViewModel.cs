/*
 * Builds the grid of thumbnail view models for one physical monitor and relays pin and unpin
 * events among them. When fromConfig is true, the constructor lays out a square grid sized from
 * the configured panels-per-screen count. Each cell gets the exam space stored in configuration
 * for this monitor and position. Every thumbnail's four pin events go to handlers here, which
 * broadcast the event id to all thumbnails on this display, so a pin or unpin on one thumbnail
 * reaches its siblings. The pinned and unpinned handlers also update CurrentUnpinnedId, and
 * Dispose releases every thumbnail before the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Config;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.CentralMonitor
{
    public class DisplayViewModel : CentralMonitorViewModelBase
    {
        /// <summary>
        /// Id carried by the most recent unpinned event. Guid.Empty means nothing is unpinned on
        /// this display.
        /// </summary>
        private Guid _currentUnpinnedId;
        public Guid CurrentUnpinnedId
        {
            get => _currentUnpinnedId;
            // HasUnpinned is raised as well, because it is computed from this value and has no
            // setter of its own.
            set { _currentUnpinnedId = value; _SendPropertyChanged("CurrentUnpinnedId"); _SendPropertyChanged("HasUnpinned"); }
        }

        public bool HasUnpinned => CurrentUnpinnedId != Guid.Empty;

        public string MonitorUID { get; set; }

        public List<ThumbnailViewModel> Thumbnails { get; set; }

        private bool _oneMonitorMode;
        public bool OneMonitorMode
        {
            get => _oneMonitorMode;
            set { _oneMonitorMode = value; _SendPropertyChanged("OneMonitorMode"); }
        }

        public DisplayViewModel(MainViewModel mainViewModel, string monitorUID, bool fromConfig = true) : base(mainViewModel)
        {
            Thumbnails = new List<ThumbnailViewModel>();

            MonitorUID = monitorUID;
            // Copied once at construction, so later changes on the operator view model are not
            // seen by this display.
            OneMonitorMode = mainViewModel.OperatorViewModel.OneMonitorMode;

            // When false, Thumbnails stays an empty list after construction.
            if (fromConfig)
            {
                _InitFromConfig();
            }
        }

        /// <summary>
        /// Инициализация из API
        /// </summary>
        /// <param name="activeExams"></param>
        private void _InitFromList(List<ExamPatientView> activeExams)
        {
            // Cells are filled in x-major order with x from 1 to 3 and y from 1 to 2, so at most
            // six exams are placed. For example, four exams occupy (1,1), (1,2), (2,1) and (2,2),
            // and the loop returns early when the list runs out.
            Thumbnails.Clear();
            int currentItemIndex = 0;

            if (!activeExams.Any())
            {
                return;
            }
            for (int x = 1; x < 4; x++)
            {
                for (int y = 1; y < 3; y++)
                {
                    if(currentItemIndex > activeExams.Count - 1)
                    {
                        return;
                    }

                    ExamPatientView exam = activeExams[currentItemIndex];
                    ThumbnailConfigElement config = new ThumbnailConfigElement();
                    config.PositionX = x;
                    config.PositionY = y;
                    config.MonitorUID = MonitorUID;
                    config.ExamSpace = exam.BedId.ToString();

                    ThumbnailViewModel model = new ThumbnailViewModel(MainViewModel);
                    model.PinningEvent += _SingleMonitorOnPinningEvent;
                    model.PinnedEvent += _SingleMonitorOnPinnedEvent;
                    model.UnpinningEvent += _SingleMonitorOnUnpinningEvent;
                    model.UnpinnedEvent += _SingleMonitorOnUnpinnedEvent;

                    Thumbnails.Add(model);
                    currentItemIndex++;
                }
            }
        }

        /// <summary>
        /// Инициализация из конфигурационного файла
        /// </summary>
        private void _InitFromConfig()
        {
            Thumbnails.Clear();

            // Grid side length. For example, 9 panels gives 3 and so a 3×3 grid. The loops run
            // while x < size + 1, which rounds up: 5 panels gives a size of about 2.24, x and y
            // still reach 3, and the result is a 3×3 grid.
            double size = Math.Sqrt(MainViewModel.Config.PanelsPerScreenCount);

            for ( int x = 1; x < size + 1; x++)
            {
                for (int y = 1; y < size + 1; y++)
                {
                    // Null when no configured cell matches this monitor and position, and the
                    // check below then leaves the thumbnail without an exam space. The config
                    // reads its file only on the first lookup and answers later lookups from its
                    // cache.
                    ThumbnailConfigElement currentConfigElement = MainViewModel.Config.Thumbnails(MonitorUID, x, y);

                    ThumbnailViewModel model = new ThumbnailViewModel(MainViewModel)
                    {
                        PositionX = x,
                        PositionY = y,
                        MonitorUID = MonitorUID
                    };

                    // These subscriptions are what carry each thumbnail's pin state changes to the
                    // other thumbnails through the handlers below.
                    model.PinningEvent += _SingleMonitorOnPinningEvent;
                    model.PinnedEvent += _SingleMonitorOnPinnedEvent;
                    model.UnpinningEvent += _SingleMonitorOnUnpinningEvent;
                    model.UnpinnedEvent += _SingleMonitorOnUnpinnedEvent;

                    if(!string.IsNullOrWhiteSpace(currentConfigElement?.ExamSpace)) 
                    {
                        model.AssignExamSpace(currentConfigElement.ExamSpace);
                    }

                    Thumbnails.Add(model);
                }
            }
            return;
        }

        /// <summary>
        /// Every thumbnail is told first and the id is recorded after, so CurrentUnpinnedId and
        /// HasUnpinned change only once the broadcast is done.
        /// </summary>
        private void _SingleMonitorOnUnpinnedEvent(object sender, Guid e)
        {
            foreach (var thumb in Thumbnails)
            {
                thumb.OnGlobalUnpinned(e);
            }
            CurrentUnpinnedId = e;
        }

        private void _SingleMonitorOnUnpinningEvent(object sender, Guid e)
        {
            foreach (var thumb in Thumbnails)
            {
                thumb.OnGlobalUnpinning(e);
            }
        }

        private void _SingleMonitorOnPinnedEvent(object sender, Guid e)
        {
            foreach (var thumb in Thumbnails)
            {
                thumb.OnGlobalPinned(e);
            }
            // Pinning clears the unpinned marker, which makes HasUnpinned false.
            CurrentUnpinnedId = Guid.Empty;
        }

        private void _SingleMonitorOnPinningEvent(object sender, Guid e)
        {
            foreach (var thumb in Thumbnails)
            {
                thumb.OnGlobalPinning(e);
            }
        }

        public override void Dispose()
        {
            // Each thumbnail is disposed before the base view model.
            foreach (var x in Thumbnails)
            {
                x.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Public handler that forwards size changes of the unpinned container to every thumbnail,
        /// passing sender and arguments unchanged.
        /// </summary>
        public void _OnUnpinContainerSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            foreach (var thumb in Thumbnails)
            {
                thumb.OnUnpinnedContainerSizeChanged(sender, e);
            }
        }
    }
}
