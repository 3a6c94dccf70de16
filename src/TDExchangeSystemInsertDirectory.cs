/*
 * Copies a directory tree from disk into the protected window's folders, one entry per step. Begin
 * creates the top destination folder and starts an IOFind over the source. Next advances that
 * search, and when a folder runs dry it moves on to the next subdirectory queued in MyItemList, so
 * the tree is walked breadth-first. Working handles the entry Next found: it creates and queues
 * subfolders, and creates files with the stored override choice. A clash is reported through
 * Message as a new exchange item that carries a fresh insert handler.
 */
using System;
using IOSystem;
using TDDrawUser;
using System.Collections.Generic;

namespace TDFileProtected {
	/// <summary>
	/// Pairs a source directory with its destination path and the window folder row created for it;
	/// that row is the parent for everything found inside the source.
	/// </summary>
	public class TDExchangeSystemInsertItem {
		public string Name { get; set; }
		public string SourcePath { get; set; }
		public string DestPath { get; set; }
		public TDProtectedFolderRow Item { get; set; }
		public TDExchangeSystemInsertItem(string Name, string SourcePath, string DestPath, TDProtectedFolderRow Item) {
			this.Name = Name;
			this.SourcePath = SourcePath;
			this.DestPath = DestPath;
			this.Item = Item;
		}
	}

	public class TDExchangeSystemInsertDirectory: ITDExchangeSystem {
		private IOFind MyFind;
		private bool MyOverrideFile;
		private int MyIndex;
		private List<TDExchangeSystemInsertItem> MyItemList;
		private TDExchangeSystemInsertItem MyItem;
		private TDProtectedWindow MyWindow;

		private string[] MyLanguage;

		public TDExchangeUpdate Message { get; set; }
	#region Init / Exit
		public TDExchangeSystemInsertDirectory(TDProtectedWindow Window) {
			MyWindow = Window;

			MyItemList = new List<TDExchangeSystemInsertItem>();
			MyLanguage = TDProtectedLanguage.ExchangeWindowText;
		}
	#endregion
	#region ITDExchangeSystem Members
		/// <summary>
		/// A new directory is allowed only where nothing exists yet and the parent is either empty
		/// (top level) or an existing folder in the window.
		/// </summary>
		public bool CanChanged(string Path) {
			if (MyWindow.Exists(Path))
				return false;

			string path = IODirectory.GetDirectoryName(Path);
			if (path == String.Empty)
				return true;

			if (MyWindow.IsDirectory(path))
				return true;

			return false;
		}
		public bool Begin(bool CombineDirectory, bool OverrideFile, bool MaxFreeSize, TDExchangeItem Item) {
			TDProtectedFolderRow newItem;
			TDExchangeSystemResult result = MyWindow.CreateDirectory(CombineDirectory, IODirectory.GetName((string)Item.Destination), IODirectory.GetDirectoryName((string)Item.Destination), out newItem);
			switch (result) {
				case TDExchangeSystemResult.ExitsAsFolder:
					Item.Error = IOSystemErrorType.FolderExists;
					Item.Message = MyLanguage[27];
					return false;
				case TDExchangeSystemResult.ExitsAsFile:
					Item.Error = IOSystemErrorType.Error;
					Item.Message = MyLanguage[30];
					return false;
				default:
					// Only a successful create reaches here; MyItem becomes the first folder to
					// scan, and its row is the parent for the source's direct children.
					MyOverrideFile = OverrideFile;
					MyItem = new TDExchangeSystemInsertItem(Item.Name, Item.Source, (string)Item.Destination, newItem);
					MyFind = new IOFind(false, Item.Source);
					return true;
			}
		}
		public bool Next() {
			Message = null;

			// Each false from MyFind means the current folder is exhausted. The loop skips empty
			// queued folders and returns false only after MyIndex has consumed every queued item
			// and the last search is released.
			while (!MyFind.Next()) {
				if (MyItemList.Count == MyIndex) {
					MyFind.Release();
					return false;
				}
				
				MyItem = MyItemList[MyIndex];
				++MyIndex;
				MyFind.Release();

				MyFind = new IOFind(false, MyItem.SourcePath);

				Message = new TDExchangeUpdateInfo(IOSystemAction.Create, MyItem.SourcePath);
			}
			
			return true;
		}
		public bool Working() {
			Message = null;

			if (MyFind.IsDirectory) {
				TDProtectedFolderRow newItem;
				// Only a clash with an existing file counts as an error here; any other result,
				// ExitsAsFolder included, queues the folder for scanning.
				TDExchangeSystemResult result = MyWindow.CreateDirectory(true, MyFind.Name, MyItem.Item, out newItem);

				switch (result) {
					case TDExchangeSystemResult.ExitsAsFile:
						string destPath = MyItem.DestPath + IODirectory.DirectorySeparator + MyFind.Name;

						Message = new TDExchangeUpdateItem(new TDExchangeItem(false, false, true, new IOSystemError(true, IOSystemErrorType.Error, IOSystemAction.Create, MyFind.Name, MyFind.Path, destPath), MyLanguage[30], new TDExchangeSystemInsertDirectory(MyWindow)));
						// Returning before the Add means the clashing folder's contents are never
						// scanned.
						return false;
					default:
						MyItemList.Add(new TDExchangeSystemInsertItem(MyFind.Name, MyFind.Path, MyItem.DestPath + IODirectory.DirectorySeparator + MyFind.Name, newItem));
						break;
				}
			} else {
				switch (MyWindow.CreateFile(MyOverrideFile, MyFind.Name, MyFind.Path, MyItem.DestPath, MyFind.Size, MyItem.Item)) {
					case TDExchangeSystemResult.ExitsAsFolder:
						string destPath = MyItem.DestPath + IODirectory.DirectorySeparator + MyFind.Name;

						Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, true, new IOSystemError(false, IOSystemErrorType.FileExists, IOSystemAction.Create, MyFind.Name, MyFind.Path, destPath), MyLanguage[31], new TDExchangeSystemInsertFile(MyWindow)));
						break;
					case TDExchangeSystemResult.ExitsAsFile:
						destPath = MyItem.DestPath + IODirectory.DirectorySeparator + MyFind.Name;

						Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, true, new IOSystemError(false, IOSystemErrorType.FileExists, IOSystemAction.Create, MyFind.Name, MyFind.Path, destPath), MyLanguage[29], new TDExchangeSystemInsertFile(MyWindow)));
						break;
					case TDExchangeSystemResult.Nothing:
						break;
				}
			}

			// Working handles one entry per call, so it always returns false and control goes back
			// to Next.
			return false;
		}
	#endregion
	}
}
