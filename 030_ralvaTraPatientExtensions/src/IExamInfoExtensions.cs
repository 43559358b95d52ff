/*
 * Picks an exam file extension, trying the exam's Path, then its RecordedPath, then the brand's
 * default extension.
 */
using System.IO;
using ralvaTra.Branding;

namespace ralvaTra.Patient.Extensions
{
	public static class IExamInfoExtensions
	{
		/// <summary>
		/// Returns extension including full stop (period)
		/// </summary>
		public static string GuessExamExtension(this IExamInfo examInfo)
		{
			// A null exam goes straight to the brand default instead of throwing.
			if (examInfo == null)
			{
				return BrandHelper.GetBrand().GetFENVEZAFileExtension();
			}

			string ext = Path.GetExtension(examInfo.Path);
			if (!string.IsNullOrEmpty(ext))
			{
				return ext;
			}

			ext = Path.GetExtension(examInfo.RecordedPath);
			if (!string.IsNullOrEmpty(ext))
			{
				return ext;
			}

			return BrandHelper.GetBrand().GetFENVEZAFileExtension();
		}
	}
}
