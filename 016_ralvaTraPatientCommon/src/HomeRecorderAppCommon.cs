using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;
using System.Linq;
using System.Windows;
using ralvaTra.Patient.CommonUI;
using Toolbox.Utils;
using Toolbox.Utils.ViewModelServices;
using ralvaTra.Patient.Controls.ViewModelServices;
using Toolbox.Utils.Interfaces;
using Unity;
using System.Windows.Controls;
using log4net;
using ralvaTra.Patient.ViewModels.Logics;
using System.Windows.Markup;

namespace ralvaTra.Patient.Common
{
    /// <summary>
    /// Common startup for LinkApp. Reading from Patient DB
    /// </summary>
    public abstract class HomeRecorderAppCommon : ReaderAppCommon
    {
    }
}
