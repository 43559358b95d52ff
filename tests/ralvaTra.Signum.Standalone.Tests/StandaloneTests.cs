using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Xunit;

namespace ralvaTra.Signum.Standalone.Tests
{
    public class StandaloneTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "standalone_" + Guid.NewGuid().ToString("N"));

        public StandaloneTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>A config server reader whose GetConfigInfo throws the given exception.</summary>
        private class ThrowingReader : RealProxy
        {
            private readonly Exception _error;
            public ThrowingReader(Exception error) : base(typeof(IReader)) { _error = error; }
            public override IMessage Invoke(IMessage msg)
            {
                return new ReturnMessage(_error, (IMethodCallMessage)msg);
            }
        }

        private string _File(string name)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            return path;
        }

        /// <summary>
        /// Without a config server the default perspective opens on a montage and an event palette
        /// that the same cache supplies.
        /// </summary>
        [Fact]
        public void DefaultPerspectiveUsesMontageAndPaletteOfTheCache()
        {
            var cache = new StandaloneConfigCache(null, null);

            var perspective = (Perspective)cache.GetConfigInfo(InfoTypes.PerspectiveInfo).Single();
            var montages = cache.GetConfigInfo(InfoTypes.MontageInfo).Cast<Montage>();
            var palettes = cache.GetConfigInfo(InfoTypes.EventPaletteInfo).Cast<EventPalette>();

            Assert.Contains(montages, m => m.MontageId == perspective.MontageId);
            Assert.Contains(palettes, p => p.EventPaletteId == perspective.EventPaletteId);
        }

        [Fact]
        public void ConfigServerThatDoesNotKnowTheInfoGivesNullOtherErrorsAreThrown()
        {
            var unknown = new StandaloneConfigCache((IReader)new ThrowingReader(new Exception("Unrecognized info type")).GetTransparentProxy(), new Version(1, 1));
            var broken = new StandaloneConfigCache((IReader)new ThrowingReader(new InvalidOperationException("down")).GetTransparentProxy(), new Version(1, 1));

            Assert.Null(unknown.GetConfigInfo(InfoTypes.MontageInfo));
            Assert.Throws<InvalidOperationException>(() => broken.GetConfigInfo(InfoTypes.MontageInfo));
        }

        /// <summary>
        /// Opening a file: a plain path opens without import; the piped form from the patient
        /// program needs all five parts.
        /// </summary>
        [Fact]
        public void ConnectToReaderServiceTakesAPathOrTheFullPipedForm()
        {
            var edf = _File("exam.edf");
            var proxy = new StandalonePatientStateManager(new StandaloneDataSource());
            var state = new StandaloneReaderStateManager(null, proxy, Guid.NewGuid());
            var piped = new StandaloneReaderStateManager(null, proxy, Guid.NewGuid());

            Assert.True(state.ConnectToReaderService(edf, Guid.Empty));
            Assert.Equal(edf, state.ExamFilePath);
            Assert.False(state.ImportEnabled);
            Assert.False(piped.ConnectToReaderService(edf + "|net.tcp://127.0.0.1:1/config", Guid.Empty));
        }

        /// <summary>
        /// Export from the file menu: the target the user picks gets the open file (same format is
        /// a copy).
        /// </summary>
        [Fact]
        public void FileMenuExportWritesTheChosenTarget()
        {
            var edf = _File("exam.edf");
            var target = Path.Combine(_dir, "copy.edf");
            var proxy = new StandalonePatientStateManager(new StandaloneDataSource());
            var state = new StandaloneReaderStateManager(null, proxy, Guid.NewGuid());
            Assert.True(state.ConnectToReaderService(edf, Guid.Empty));
            ServiceContainer.Current.AddService<IFileDialogService>(new SaveDialog(target));

            new StandaloneFileMenuViewModel(state, null, proxy).ExportCommand.Execute(null);

            for (int i = 0; i < 100 && !File.Exists(target); i++)
                System.Threading.Thread.Sleep(50);
            Assert.Equal(File.ReadAllBytes(edf), File.ReadAllBytes(target));
        }

        [Fact]
        public void ConvertToAnUnsupportedFormatEndsInError()
        {
            var edf = _File("exam.edf");
            var state = new StandaloneReaderStateManager(null, new StandalonePatientStateManager(new StandaloneDataSource()), Guid.NewGuid());
            Assert.True(state.ConnectToReaderService(edf, Guid.Empty));

            state.ConvertCurrentFileAsync(Path.Combine(_dir, "out.txt"), new ExamInfo { Path = edf }, new PatientInfo());

            for (int i = 0; i < 100 && state.Error == null; i++)
                System.Threading.Thread.Sleep(50);
            Assert.IsType<NotImplementedException>(state.Error);
        }

        private class SaveDialog : IFileDialogService
        {
            private readonly string _path;
            public SaveDialog(string path) { _path = path; }
            public string ShowSaveFileDialog(string filter, string defaultExt, string selectedFilename, string initialDir, out bool result) { result = true; return _path; }
            public string[] ShowOpenFileDialog(string filter, string defaultExt, bool multiselect, string selectedFilename) => throw new NotSupportedException();
            public Tuple<string, int> ShowOpenFileDialog(string filter, string defaultExt, string selectedFileName, string initialDir) => throw new NotSupportedException();
            public string[] ShowOpenFileDialog(string filter, string defaultExt, bool multiselect, string selectedFilename, string initialDir) => throw new NotSupportedException();
            public string ShowSaveFileDialog(string filter, string defaultExt, string selectedFilename, out bool save) => throw new NotSupportedException();
            public string ShowBrowseFolderDialog(string description, out bool folderSelected) => throw new NotSupportedException();
        }
    }
}
