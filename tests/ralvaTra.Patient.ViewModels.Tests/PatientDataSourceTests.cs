using System;
using ralvaTra.Patient.Data;
using Toolbox.Utils.Interfaces;
using Xunit;

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// A failing server call of the client data source: reported to the error handler (the
    /// default value is returned) or, without one, thrown to the caller.
    /// </summary>
    public class PatientDataSourceTests
    {
        private class Errors : IErrorHandler
        {
            public Exception Error { get; set; }
            public event EventHandler<ErrorHandlerEventArgs> ExceptionCaught { add { } remove { } }
        }

        private readonly PatientDataSource _source = new PatientDataSource();

        public PatientDataSourceTests()
        {
            var server = new Fake<IPatientData>().Answer("GetServerVersion", a => { throw new TimeoutException("server gone"); });
            _source.DataSource = server.Instance;
        }

        [Fact]
        public void AFailedCallIsReportedToTheErrorHandler()
        {
            var errors = new Errors();
            _source.ErrorHandler = errors;

            Assert.Null(_source.GetServerVersion());
            Assert.IsType<TimeoutException>(errors.Error);
        }

        [Fact]
        public void WithoutAnErrorHandlerTheFailureReachesTheCaller()
        {
            Assert.Throws<TimeoutException>(() => _source.GetServerVersion());
        }
    }
}
