/*
 * Inserts a single disk file into the protected window in one step: Begin creates it under the
 * destination's parent folder and records any clash on the item. Begin always returns false, so
 * Next and Working have nothing to do.
 */
using System;
using IOSystem;
using TDDrawUser;

namespace TDFileProtected {
	public class TDExchangeSystemInsertFile: ITDExchangeSystem {
		private TDProtectedWindow MyWindow;

		private string[] MyLanguage;

		public TDExchangeUpdate Message { get; set; }
	#region Init / Exit
		public TDExchangeSystemInsertFile(TDProtectedWindow Window) {
			MyWindow = Window;

			MyLanguage = TDProtectedLanguage.ExchangeWindowText;
		}
	#endregion
	#region ITDExchangeSystem Members
		/// <summary>
		/// Unlike the directory handler, an empty parent path is rejected, so files cannot be
		/// placed at top level.
		/// </summary>
		public bool CanChanged(string Path) {
			if (MyWindow.Exists(Path))
				return false;

			string path = IODirectory.GetDirectoryName(Path);
			if (path == String.Empty)
				return false;

			if (MyWindow.IsDirectory(path))
				return true;

			return false;
		}
		public bool Begin(bool CombineDirectory, bool OverrideFile, bool MaxFreeSize, TDExchangeItem Item) {
			long fileSize = IOFile.GetFileSize(Item.Source);
			string destination = (string)Item.Destination;

			// Results not listed in the switch leave Item untouched.
			switch (MyWindow.CreateFile(OverrideFile, IOFile.GetFileName(destination), Item.Source, IODirectory.GetDirectoryName(destination), fileSize)) {
				case TDExchangeSystemResult.ExitsAsFolder:
					Item.Error = IOSystemErrorType.Error;
					Item.Message = MyLanguage[31];
					break;
				case TDExchangeSystemResult.ExitsAsFile:
					Item.Error = IOSystemErrorType.FileExists;
					Item.Message = MyLanguage[29];
					break;
				case TDExchangeSystemResult.Nothing:
					break;
			}

			return false;
		}
		public bool Next() {
			return false;
		}
		public bool Working() {
			return false;
		}
	#endregion
	}
}
