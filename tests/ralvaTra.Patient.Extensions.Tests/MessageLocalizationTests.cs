/*
 * Checks that a LocalizableMessage whose resource key has no resource falls back to showing the
 * key itself.
 */
using ralvaTra.Patient.Extensions;
using Xunit;

namespace ralvaTra.Patient.Extensions.Tests
{
	public class MessageLocalizationTests
	{
		[Fact]
		public void MessageWithOnlyAResourceKeyIsLocalized()
		{
			var message = new LocalizableMessage { MessageResourceKey = "NoSuchResourceKey" };

			Assert.Equal("NoSuchResourceKey", message.LocalizedMessage);
		}
	}
}
