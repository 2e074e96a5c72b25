/*
 * Wraps System.IO calls on absolute paths, turning every backslash into a forward slash first.
 * Only CreateDirectory and SaveToFile catch exceptions, log them and return false; the others let
 * file-system exceptions through. DeleteFile returns false only when the file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace K
{
	/// <summary>
	/// File helpers on absolute paths; either separator is accepted.
	/// </summary>
	public static class IO
	{
		static string Norm(string inPath) { return inPath.Replace('\\', '/'); }

		public static bool FileExists(string inPath) { return File.Exists(Norm(inPath)); }
		public static bool DirectoryExists(string inPath) { return Directory.Exists(Norm(inPath)); }

		public static bool CreateDirectory(string inPath)
		{
			try { Directory.CreateDirectory(Norm(inPath)); return true; }
			catch (Exception e) { Log.Error("IO: CreateDirectory " + inPath + ": " + e.Message); return false; }
		}

		/// <summary>
		/// Gives bare names, not full paths, so callers must join them to inDir again.
		/// </summary>
		public static List<string> GetFilesInDir(string inDir) { return SortedNames(Directory.GetFiles(Norm(inDir))); }

		public static List<string> GetFoldersInDir(string inDir) { return SortedNames(Directory.GetDirectories(Norm(inDir))); }

		// The last part of each path, sorted.
		static List<string> SortedNames(string[] inPaths)
		{
			List<string> names = new List<string>();
			foreach (string p in inPaths)
				names.Add(Path.GetFileName(p));
			// Sorts with the default culture-aware string comparer, not in ordinal order.
			names.Sort();
			return names;
		}

		public static string ReadFromFile(string inPath) { return File.ReadAllText(Norm(inPath)); }

		public static bool SaveToFile(string inPath, string inData)
		{
			try { File.WriteAllText(Norm(inPath), inData); return true; }
			catch (Exception e) { Log.Error("IO: SaveToFile " + inPath + ": " + e.Message); return false; }
		}

		public static bool DeleteFile(string inPath)
		{
			if (!File.Exists(Norm(inPath)))
				return false;
			File.Delete(Norm(inPath));
			return true;
		}
	}
}
