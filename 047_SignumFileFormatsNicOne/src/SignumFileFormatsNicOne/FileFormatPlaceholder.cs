/*
 * Declares an empty public class in this namespace, with no members.
 */
namespace SignumFileFormatsNicOne
{
	public class FileFormatPlaceholder
	{
	}
}
