/*
 * Checks that BindingsFactory makes bindings and endpoint addresses matching the scheme it was
 * given. It also checks how scheme names and aliases parse, that https ignores the port and
 * refuses one option, and which transports RecorderBindings uses.
 */
using System;
using ralvaTra.Patient.Data;
using Xunit;

namespace ralvaTra.Patient.Data.Tests
{
    public class BindingsFactoryTests
    {
        [Theory]
        [InlineData(BindingsFactory.Schemes.NetTcp, "net.tcp")]
        [InlineData(BindingsFactory.Schemes.Https, "https")]
        [InlineData(BindingsFactory.Schemes.NetPipe, "net.pipe")]
        public void EachSchemeMakesItsReaderBindingAndAddress(BindingsFactory.Schemes scheme, string uriScheme)
        {
            var factory = new BindingsFactory(scheme);

            Assert.Equal(uriScheme, factory.CreateReaderBinding().Scheme);
            Assert.Equal(uriScheme, factory.CreateReaderEndpointUri(23152, "127.0.0.1").Scheme);
        }

        [Fact]
        public void HttpSchemeMakesTheCompressedCompanyInfoBinding()
        {
            var factory = new BindingsFactory(BindingsFactory.Schemes.Http);

            var binding = factory.CreateCompanyInfoBinding();

            Assert.IsType<CompressingBinding>(binding);
            Assert.Equal("http", binding.Scheme);
            // The host argument has spaces around it, and the address is expected to have them
            // removed.
            Assert.Equal(new Uri("http://127.0.0.1:8080/CompanyInfo"), factory.CreateCompanyInfoEndpointUri(8080, " 127.0.0.1 "));
        }

        [Fact]
        public void SchemeNamesParseWithoutDotsAndAliasesMeanTheSameScheme()
        {
            Assert.Equal(BindingsFactory.Schemes.NetTcp, new BindingsFactory("net.tcp").Scheme);
            // A named pipe address is expected to carry no port even though 1 is passed.
            Assert.Equal(new Uri("net.pipe://localhost/ieeg/reader"), new BindingsFactory(BindingsFactory.Schemes.NamedPipe).CreateReaderEndpointUri(1));
        }

        [Fact]
        public void HttpsIgnoresThePortAndRefusesIntranet()
        {
            // Any port given is replaced by 443 for https.
            Assert.Equal(443, new BindingsFactory(BindingsFactory.Schemes.Https).CreateRecorderEndpointUri(23150).Port);
            // With https, passing true as the third constructor argument throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new BindingsFactory(BindingsFactory.Schemes.Https, false, true));
        }

        [Fact]
        public void RecorderBindingsUseNamedPipesLocallyAndTcpForRemoteAcquire()
        {
            Assert.Equal("net.pipe://localhost/ieeg/2/1/IRecorder", RecorderBindings.RecorderEndpoint.Uri.ToString());
            Assert.Equal("net.pipe", RecorderBindings.CreateRecorderBinding(true, "RecorderNamedPipe").Scheme);
            Assert.Equal("net.tcp", RecorderBindings.ReaderTcpEndpoint.Uri.Scheme);
            Assert.Equal("net.tcp", RecorderBindings.CreateRemoteAcquireTcpBinding(true, "RANetTCP").Scheme);
        }
    }
}
