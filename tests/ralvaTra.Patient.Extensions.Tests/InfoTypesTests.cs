/*
 * Tests the types and helpers the patient service works with: a round trip of ServiceAccessInfo
 * through the serializer of the ServiceRequestExamInfo operation, the mapping between legacy and
 * current access levels, stripping HTML from text, and the failure when no patient service
 * answers. _AssertSameProperties compares every non-indexed public property by reflection, so a
 * member the contract drops fails with its type and property name.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using ralvaTra.Patient.Extensions;
using ralvaTra.Server;
using Xunit;

namespace ralvaTra.Patient.Extensions.Tests
{
	public class InfoTypesTests
	{
		/// <summary>
		/// ServiceRequestExamInfo returns the user, exam, visit and patient of an access code in one
		/// ServiceAccessInfo; serialized with the operation's own serializer, every value must come
		/// back.
		/// </summary>
		[Fact]
		public void InfoTypes_RoundTripThroughPatientServiceContract()
		{
			// The values differ from the defaults and include edges such as ulong.MaxValue and a
			// null OnlineTransfer, so a member that is lost or truncated in transit fails the
			// comparison.
			var exam = new ExamInfo
			{
				ExamId = Guid.NewGuid(), VisitId = Guid.NewGuid(), Id = "E-17", AssignedTo = Guid.NewGuid().ToString(),
				RecordedDate = new DateTime(2024, 3, 1, 8, 30, 0), RecordedDateUTC = new DateTime(2024, 3, 1, 7, 30, 0, DateTimeKind.Utc),
				Duration = 3600.5, HoursSinceLastMeal = 2.5, HasVideo = true, OnlineTransfer = null, RecordingMode = 3,
				MonitoringGroupId = Guid.NewGuid(), IsDataGenertedFromFile = true, CounterAtStart = ulong.MaxValue, ChannelCount = 32,
				RecordedPath = @"C:\Exams\a.e"
			};
			var visit = new VisitInfo { VisitId = exam.VisitId, Site = "Ward 3", Height = 180, Weight = 75.5, SiteId = Guid.NewGuid() };
			var patient = new PatientInfo
			{
				PatientId = Guid.NewGuid(), Id = "P-1", FirstName = "Ann", LastName = "Lee", DateOfBirth = new DateTime(1980, 5, 4),
				GenderMale = false, HandDominanceId = 1, GestationalAge = 40, ImageOfPatient = new byte[] { 1, 2, 3 },
				LastUpdated = new DateTime(2024, 1, 2)
			};
			var user = new UserInfo { Id = Guid.NewGuid(), Name = "nurse" };
			var sent = new ServiceAccessInfo(user, exam, visit, patient, @"C:\Exams", @"\\srv\wa", "da", "DA", 7, "pa", "PA", "ta", "TA");

			var operation = ContractDescription.GetContract(typeof(IPatientServiceInfo)).Operations.Find("ServiceRequestExamInfo");
			// The serializer gets the operation's result element name and namespace, so the object
			// is written the same way the operation writes its return value.
			var serializer = new DataContractSerializerOperationBehavior(operation).CreateSerializer(typeof(ServiceAccessInfo), "ServiceRequestExamInfoResult", "http://tempuri.org/", null);
			var stream = new MemoryStream();
			serializer.WriteObject(stream, sent);
			// The stream is rewound first, because ReadObject would otherwise start reading at the
			// end of what was written.
			stream.Position = 0;
			var received = (ServiceAccessInfo)serializer.ReadObject(stream);

			Assert.Equal(7, received.AccessLevelGranted);
			Assert.Equal(@"\\srv\wa", received.ExamWorkareaPath);
			_AssertSameProperties(sent.ExamInfo, received.ExamInfo);
			_AssertSameProperties(sent.VisitInfo, received.VisitInfo);
			_AssertSameProperties(sent.PatientInfo, received.PatientInfo);
			_AssertSameProperties(sent.UserInfo, received.UserInfo);
		}

		private static void _AssertSameProperties<T>(T expected, T actual)
		{
			Assert.NotNull(actual);
			// Indexers are skipped because GetValue with no index arguments cannot read them.
			foreach (var property in typeof(T).GetProperties().Where(p => p.GetIndexParameters().Length == 0))
			{
				var value = property.GetValue(expected);
				// Arrays are equal under Equals only by reference, so byte arrays are compared
				// element by element instead.
				if (value is byte[] bytes)
					Assert.Equal(bytes, (byte[])property.GetValue(actual));
				else
					Assert.True(Equals(value, property.GetValue(actual)), typeof(T).Name + "." + property.Name + " was not carried");
			}
		}

		/// <summary>
		/// Access levels stored as legacy ints must convert both ways, and the 2.0 levels and
		/// detailed rights must fall back to the legacy level they extend.
		/// </summary>
		[Fact]
		public void AccessLevels_ConvertToAndFromLegacyLevels()
		{
			foreach (LegacyAccessLevel legacy in Enum.GetValues(typeof(LegacyAccessLevel)))
			{
				// Each legacy value must come back as itself after going to int, to AccessLevel
				// and back to a legacy level.
				Assert.Equal(legacy, ((int)legacy).ToAccessLevel().ToLegacyAccessLevel());
			}
			// Blinded falls back to Anonymous and Analysis to FullAccess, and a combination of
			// flags that includes FullReadOnlyAccess falls back to FullReadOnlyAccess.
			Assert.Equal(LegacyAccessLevel.Anonymous, AccessLevel.Blinded.ToLegacyAccessLevel());
			Assert.Equal(LegacyAccessLevel.FullAccess, AccessLevel.Analysis.ToLegacyAccessLevel());
			Assert.Equal(LegacyAccessLevel.FullReadOnlyAccess,
				(AccessLevel.FullReadOnlyAccess | AccessLevel.FullReadOnlyAccess20 | AccessLevel.DisplayRawData | AccessLevel.Read).ToLegacyAccessLevel());
		}

		[Fact]
		public void RemoveHtmlTags_KeepsOnlyText()
		{
			Assert.Equal("Seizures since 2019", PatientInfo.RemoveHtmlTags("<p>Seizures <b>since</b> 2019</p>"));
			// Null input gives null back, not an empty string.
			Assert.Null(PatientInfo.RemoveHtmlTags(null));
		}

		/// <summary>
		/// With no patient service listening, a zero timeout still makes one attempt and then
		/// reports a TimeoutException carrying the connection error.
		/// </summary>
		[Fact]
		public void ConnectToPatientService_WithoutService_ThrowsTimeout()
		{
			// A timeout of zero keeps the test from waiting, yet one connection attempt is still
			// made, so its error is the inner exception.
			var e = Assert.Throws<TimeoutException>(() => PatientServiceInfo.ConnectToPatientService(0.0));
			Assert.NotNull(e.InnerException);
		}
	}
}
