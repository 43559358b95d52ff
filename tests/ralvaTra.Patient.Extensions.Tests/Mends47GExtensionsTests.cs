using ralvaTra.Patient.Extensions;
using Xunit;

namespace ralvaTra.Patient.Extensions.Tests
{
	public class Mends47GExtensionsTests
	{
		[Fact]
		public void MessageWithOnlyAResourceKeyIsLocalized()
		{
			var message = new LocalizableMessage { MessageResourceKey = "Mends47NoSuchKey" };

			Assert.Equal("Mends47NoSuchKey", message.LocalizedMessage);
		}
	}
}
