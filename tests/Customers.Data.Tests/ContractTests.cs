using System.IO;
using System.Runtime.Serialization;
using Customers.Data;
using Xunit;

namespace Customers.Data.Tests
{
    public class ContractTests
    {
        /// <summary>
        /// Writes and reads back with one DataContractSerializer, so the result is a separate
        /// object built only from the serialized data.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewind; ReadObject reads from the current stream position, which sits at the end
                // after writing.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void LicenseStatusWithTariffSurvivesADataContractRoundTrip()
        {
            var type = new TariffItemType { TariffItemTypeId = 3, TariffItemTypeName = "Routine EEG" };
            var status = new LicenseStatus
            {
                CurrentMonthCapacity = 40,
                UsedUnitsThisMonth = 12,
                Tariff = new Tariff(new[]
                {
                    TariffItem.CreateTariffItem(type, "EEG", 0, 2, 1, 100, 20, 30, 5),
                    TariffItem.CreateTariffItem(type, "EEG premium", 0, 2, 1, 150, 20, 30, 5)
                })
            };

            var copy = RoundTrip(status);

            Assert.Equal(12, copy.UsedUnitsThisMonth);
            // Both items must survive, not only the cheaper one that the cost is computed from.
            Assert.Equal(2, copy.Tariff.Count);
            // The cheapest item wins: 100 + 30 video, then two extra blocks of 20 + 5.
            Assert.Equal(180, copy.Tariff.GetOperationCost(3, 3.5, 64, true));
        }

        [Fact]
        public void ServerRegistrationCarriesItsPrivateFieldsAndIsServer()
        {
            var registration = new ServerRegistrationInfo3 { ServerName = "srv", CustomerName = "clinic", IsServer = true };

            var copy = RoundTrip(registration);

            Assert.Equal("srv", copy.ServerName);
            Assert.Equal("clinic", copy.CustomerName);
            Assert.True(copy.IsServer);
        }
    }
}
