/*
 * Extracts and builds zip archives with SharpZipLib. Extraction without names takes every entry;
 * with names, it makes one FastZip pass per name, each name used as the filter. Compression adds
 * all listed files in one update of a newly created archive, logging and rethrowing any failure.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Aoc;
using Aoc.Utils;
using ICSharpCode.SharpZipLib.Zip;

namespace AocDaySync {
	public class Zip : FastZipEvents {
		private List<string> files_ = new List<string>();
		public void AddFile(string file) { files_.Add(file); }
		public static void Decompress(string archive, string[] files) {
			// The full path is taken so that a bare file name still yields its directory.
			string dir = Path.GetDirectoryName(Path.GetFullPath(archive));
			Zip.Decompress(archive, dir, files);
		}
		public static void Decompress(string archive, string targetDir, string[] files) {
			FastZip fastZip = new FastZip();
			if (files == null) fastZip.ExtractZip(archive, targetDir,null);
			else foreach (string f in files)
				fastZip.ExtractZip(archive, targetDir, f);

		}
		public static void Compress(string archive, string[] files) {
			Zip zip = new Zip();
			zip.files_ = new System.Collections.Generic.List<string>(files );
			zip.Compress( archive);
		}
		public void Compress(string archive) {
			try {
				using (var zp = ZipFile.Create(archive)) {
					zp.BeginUpdate();
					foreach (string f in files_) zp.Add(f);
					zp.CommitUpdate();
					zp.Close();
				}
			}  catch (Exception) {
				Logger.WriteError("fail to zip " + archive);
				throw;
			}

		}
  }
}
