/*
 * Path-string helpers that build a timestamped capture file path inside a folder created on
 * demand, and delete or rename files only when the source exists.
 */
using System.IO;
using libmpv.Extensions;

namespace belreren.Extensions
{
	public static class FilePathExtensions
	{
		public static string GetCaptureFilePath(this string folderPath, string prefix, string extension)
		{
			var date = UnixtimeExtensions.UtcNow;
			var uniqFileName =
			$"{date.Year}{date.Month}{date.Day}{date.Hour}{date.Minute}{date.Second}{date.Millisecond}";

			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}

			// Gives folder/prefix_digits.extension, where the digits are the date parts run
			// together without padding.
			var filePath = Path.Combine(folderPath, $"{prefix}" + $"_{uniqFileName}" + $".{extension}");

			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}

			return filePath;
		}

		public static void FileDelete(this string fileName)
		{
			if (File.Exists(fileName))
			{
				File.Delete(fileName);
			}
		}

		public static void FileRename(this string oldName, string newName)
		{
			if (File.Exists(oldName))
			{
				// File.Move throws when the target exists, so any existing target is deleted
				// first.
				if (File.Exists(newName))
				{
					File.Delete(newName);
				}

				File.Move(oldName, newName);
			}
		}
	}
}
