/*
 * Holds the list of exam spaces shown on the settings screen and passes the chosen one to the
 * layout settings. Both constructors fill ExamSpaces from the data source right away, adding one
 * entry per non-deleted bed through the WPF dispatcher. Setting SelectedExamSpace raises change
 * notification and then asks LayoutSettingsViewModel to move that exam space into the cell
 * currently selected there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Config;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.Settings
{
    public class ExamSpaceViewModel: CentralMonitorViewModelBase
    {

        private ExamSpace _examSpace;


        /// <summary>
        /// Выбранное рабочее пространство из таблицы пространств
        /// </summary>
        public ExamSpace SelectedExamSpace
        {
            get => _examSpace;
            set 
            {
                _examSpace = value;

                // Notification is raised before the layout call, so the view sees the new
                // selection even if the move fails.
                _OnSendPropertyChanged(nameof(SelectedExamSpace));

                // Any exception from the move is discarded, including the one thrown when the new
                // value is null, and the selection stays as set.
                try {
                    //посылаем позицию рабочего пространства на менеджер мониторов
                    MainViewModel.OperatorViewModel.SettingsViewModel.LayoutSettingsViewModel.ChangeMonitorPosition(SelectedExamSpace.ExamSpaceName);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Коллекция рабочих пространств
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ExamSpace> ExamSpaces { get; set; }


        /// <summary>
        /// Конструктор
        /// </summary>
        public ExamSpaceViewModel() { 
            ExamSpaces = new System.Collections.ObjectModel.ObservableCollection<ExamSpace>();
            LoadFromServer(); 
        }
        public ExamSpaceViewModel(MainViewModel mainViewModel) : base(mainViewModel) {
            ExamSpaces = new System.Collections.ObjectModel.ObservableCollection<ExamSpace>();
            LoadFromServer(); 
        }


        /// <summary>
        /// Подгрузка данных о пространствах из конфига
        /// </summary>
        private void LoadDataFromConfig()
        {
            // Reads the section named ThumbnailConfig from the application's default
            // configuration, not from the mapped file that AppConfig opens.
            var section = System.Configuration.ConfigurationManager.GetSection(ConfigHelper.SingleMonitorConfig) as DisplayConfig;
            if (section != null)
            {
                foreach (var config in section.Instance)
                {
                    if (config is ThumbnailConfigElement singleMonitorElement)
                    {
                        //тестовые значения
                        System.Windows.Application.Current.Dispatcher.Invoke(() => {
                            ExamSpaces.Add(new ExamSpace()
                            {
                                ExamSpaceName = singleMonitorElement.ExamSpace,
                                ComputerName = "Test PC",
                                DefaultExamType = "ER",
                                DefaultPerspective = "Acquire",
                                Licenses = "Video",
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Подгружает данные из БД
        /// </summary>
        public void LoadFromServer()
        {
            // Beds flagged as deleted are left out. The exam types are fetched once and reused for
            // the lookups inside the loop.
            IEnumerable<Bed> beds = MainViewModel.DataSource.GetBeds().Where(x => x.Deleted == false);
            ExamType[] examTypes = MainViewModel.DataSource.GetExamTypes();

            foreach (Bed bed in beds) {
                // Each add runs synchronously on the application's dispatcher thread, so this
                // method can be called from a background thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    // An empty default exam type id gives an empty name. Otherwise the name comes
                    // from the first exam type with a matching id.
                    ExamSpaces.Add(new ExamSpace()
                    {
                        ExamSpaceName = bed.BedName,
                        ComputerName = bed.ComputerName,
                        DefaultExamType = bed.DefaultExamTypeId == Guid.Empty ? "" : examTypes.FirstOrDefault(x => x.ExamTypeId == bed.DefaultExamTypeId).ExamTypeName,
                        DefaultPerspective = "??",
                        Licenses = "??",
                    });
                });
            }
        }
    }
}
