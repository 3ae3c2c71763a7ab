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
		public static void Decompress(string lzh, string[] files) {
			string dir = Path.GetDirectoryName(Path.GetFullPath(lzh));
			Zip.Decompress(lzh, dir, files);
		}
		public static void Decompress(string lzh, string targetDir, string[] files) {
			FastZip lha = new FastZip();
			if (files == null) lha.ExtractZip(lzh, targetDir,null);
			else foreach (string f in files)
				lha.ExtractZip(lzh, targetDir, f);

		}
		public static void Compress(string lzh, string[] files) {
			Zip zip = new Zip();
			zip.files_ = new System.Collections.Generic.List<string>(files );
			zip.Compress( lzh);
		}
		public void Compress(string lzh) {
			try {
				using (var zp = ZipFile.Create(lzh)) {
					zp.BeginUpdate();
					foreach (string f in files_) zp.Add(f);
					zp.CommitUpdate();
					zp.Close();
				}
			}  catch (Exception) {
				Logger.WriteError("fail to zip " + lzh);
				throw;
			}

		}
  }
}
