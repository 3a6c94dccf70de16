/*
 * Data holder pairing an old folder row and its source path with a new folder row and its
 * destination path.
 */
namespace TDFileProtected {
	public class TDExchangeSystemMoveItem {
		public string SourcePath { get; set; }
		public string DestPath { get; set; }
		public TDProtectedFolderRow OldItem { get; set; }
		public TDProtectedFolderRow NewItem { get; set; }
		public TDExchangeSystemMoveItem(TDProtectedFolderRow OldItem, string SourcePath, TDProtectedFolderRow NewItem, string DestPath) {
			this.OldItem = OldItem;
			this.NewItem = NewItem;
			this.SourcePath = SourcePath;
			this.DestPath = DestPath;
		}
	}
}
