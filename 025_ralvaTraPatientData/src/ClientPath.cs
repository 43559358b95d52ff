/*
 * Works out where client settings live and creates those folders on first use: a per-user local
 * folder, a machine-wide common folder, a Client subfolder of the common one, and an OfflineExams
 * subfolder of the local one. The static constructor creates all of these folders once, before any
 * property is read, so callers can assume each returned path existed at that moment.
 * ClientSideCompanyInfoPaths builds image file paths under the local folder, with one subfolder
 * for each connection id.
 */
using System;
using System.IO;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Статичкий класс содержит пути доступа к настройкам клиента
    /// </summary>
    public static class CommonPaths
    {
        /// <summary>
        /// This constructor runs once per process before first access; if a directory cannot be
        /// created, the exception surfaces as a TypeInitializationException and the class stays
        /// unusable.
        /// </summary>
        static CommonPaths()
        {
            _localAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Fenmerio\Config");
            if (!Directory.Exists(_localAppData))
            {
                Directory.CreateDirectory(_localAppData);
            }

            _commonAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Fenmerio\Config");
            if (!Directory.Exists(_commonAppData))
            {
                Directory.CreateDirectory(_commonAppData);
            }

            _commonAppDataClient = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Fenmerio\Config\Client");
            if (!Directory.Exists(_commonAppDataClient))
            {
                Directory.CreateDirectory(_commonAppDataClient);
            }

            // _offlineExams is built from _localAppData, so it has to be assigned after the local
            // folder is set.
            _offlineExams = Path.Combine(_localAppData, @"OfflineExams");
            if (!Directory.Exists(_offlineExams))
            {
                Directory.CreateDirectory(_offlineExams);
            }
        }

        public static string LocalAppData
        {
            get { return _localAppData; }
        }
        public static string CommonAppDataClient
        {
            get { return _commonAppDataClient; }
        }
        public static string CommonAppData
        {
            get { return _commonAppData; }
        }
        public static string OfflineExams
        {
            get { return _offlineExams; }
        }

        private static string _localAppData;
        private static string _commonAppData;
        private static string _commonAppDataClient;
        private static string _offlineExams;
    }

    /// <summary>
    /// Структура данных которая должна содержать пути для клиентских данных в когфировании
    /// </summary>
    public class ClientSideCompanyInfoPaths
    {
        public static string IconPath(IConnection connection)
        {
            // ToString("d") gives the hyphenated form, e.g. 00000000-0000-0000-0000-000000000000,
            // so the folder name stays stable for a connection; this folder itself is not created
            // here.
            return Path.Combine(CommonPaths.LocalAppData, connection.ConnectionId.ToString("d"), "icon.png");
        }
        public static string BannerPath(IConnection connection)
        {
            return Path.Combine(CommonPaths.LocalAppData, connection.ConnectionId.ToString("d"), "banner.png");
        }
    }
}
