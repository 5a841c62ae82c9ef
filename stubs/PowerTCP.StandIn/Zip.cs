// Stand-in for the commercial Dart PowerTCP Zip component: only the members emldetach uses, with the
// unzipping handed to System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace Dart.PowerTCP.Zip
{
	public class Archive
	{
		// Set by the form's designer code; this stand-in does not use them.
		public string Comment { get; set; }
		public string ExcludePattern { get; set; }
		public object SelfExtractConfiguration { get; set; }
		public object SpanConfiguration { get; set; }
		public string TempFileDirectory { get; set; }
		public string VolumeLabel { get; set; }

		/// <summary>When false, every file is extracted straight into the target folder, without its folders.</summary>
		public bool PreservePath { get; set; } = true;

		/// <summary>Extracts every file of zipFile into folder. A broken zip throws.</summary>
		public void QuickUnzip(string zipFile, string folder)
		{
			using (ZipArchive zip = ZipFile.OpenRead(zipFile))
			{
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					if (entry.Name.Length == 0) continue; // a folder entry
					string target = Path.Combine(folder, PreservePath ? entry.FullName : entry.Name);
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					entry.ExtractToFile(target, true);
				}
			}
		}
	}
}
