/*
 * Holds the options for a protected save and lets subscribers adjust them through an update
 * callback. TDProtectedSaveArgs gathers backup, split, password, naming and path settings plus a
 * format list built by AddFormat. Install sets the main options and checks the format index
 * against the list, so formats should be added first. Update passes a TDProtectedSaveUpdate,
 * carrying the current format index and the given sizes, to the subscribed handlers and returns
 * that same object, so the caller reads back whatever they set.
 */
using System;
using System.Collections.Generic;
using TDDrawUser;

namespace TDFileProtected {
	///<summary>以擴充保護資料夾的更新以及相關情報</summary>
	public class TDProtectedSaveUpdate {
		///<summary>要不要用檔案大小</summary>
		public bool UseFileSize;
		///<summary>要不要用檔案大小動態更新</summary>
		public bool UseFileSizeRefresh;
		///<summary>要不要用分割檔案大小</summary>
		public bool UseSplitSize;
		///<summary>更新的標籤類型</summary>
		public TDProtectedSaveUpdateType Type;
		///<summary>檔案格式列表的索引</summary>
		public int FormatIndex;
		///<summary>檔案大小</summary>
		public long FileSize;
		///<summary>檔案分割最小單位</summary>
		public long SplitMinSize;

		///<summary>初始化空的更新情報</summary>
		public TDProtectedSaveUpdate() {
		}

		///<summary>以指定的值初始化更新情報</summary>
		///<param name="Type">更新的標籤類型</param>
		///<param name="FormatIndex">檔案格式列表的索引</param>
		///<param name="FileSize">檔案大小</param>
		///<param name="SplitMinSize">檔案分割最小單位</param>
		public TDProtectedSaveUpdate(TDProtectedSaveUpdateType Type,int FormatIndex,long FileSize,long SplitMinSize) {
			// Only these four values are copied; the three Use flags stay false unless a handler
			// sets them.
			this.Type=Type;
			this.FormatIndex=FormatIndex;
			this.FileSize=FileSize;
			this.SplitMinSize=SplitMinSize;
		}
	}

	///<summary>資訊進入讀取視窗的相關情報</summary>
	public class TDProtectedSaveArgs {
		//委派變數
		///<summary>自訂的委派</summary>
		///<param name="Args">擴充保護資料夾的更新以及相關情報</param>
		public delegate void UpdateHandle(TDProtectedSaveUpdate Args);
		/// <summary>
		/// Backing delegate for UpdateEvent; it is null while nothing is subscribed, which Update
		/// checks before building any update.
		/// </summary>
		private UpdateHandle _Update;

		//屬性變數
		///<summary>要不要 使用備份</summary>
		public bool UseBackup;
		///<summary>要不要 使用檔案分割的大小 设定</summary>
		public bool UseSplitSize;
		///<summary>要不要 使用加密的密碼</summary>
		public bool UsePassword;
		///<summary>要不要 使用加入檔案的金鑰</summary>
		public bool UseFileKey;
		///<summary>要不要 使用格式選取</summary>
		public bool SplitSelect;
		///<summary>要不要 使用備份選取</summary>
		public bool BackupSelect;
		///<summary>以 KB 為單位，拆分檔案的大小</summary>
		public long SplitSize;
		///<summary>使用備份的資料夾名稱</summary>
		public string BackupText;
		///<summary>保護資料的加密密碼</summary>
		public string Password;
		///<summary>存檔的預設名稱</summary>
		public string DefaultName;
		///<summary>存檔的預設類型</summary>
		public TDProtectedSaveDefault DefaultType;
		///<summary>基本參照路徑</summary>
		public string FilePath;
		///<summary>目前格式列表的編號</summary>
		public int FormatIndex;
		///<summary>格式列表</summary>
		public List<TDRowItem> FormatList;

		///<summary>自訂的更新事件</summary>
		public event UpdateHandle UpdateEvent {
			add {
				UpdateHandle hd;
				UpdateHandle hd2 = _Update;
				// Lock-free retry: the exchange stores the combined delegate only if _Update still
				// equals the snapshot hd, otherwise the loop repeats with the newer value.
				do {
					hd = hd2;
					hd2 = System.Threading.Interlocked.CompareExchange<UpdateHandle>(ref _Update, (UpdateHandle)Delegate.Combine(hd, value), hd);
				} while (hd2 != hd);
			}
			remove {
				UpdateHandle hd;
				UpdateHandle hd2 = _Update;
				do {
					hd = hd2;
					// Same retry pattern as add; Delegate.Remove yields null once the last handler
					// is gone, which returns Update to its no-subscriber path.
					hd2 = System.Threading.Interlocked.CompareExchange<UpdateHandle>(ref _Update, (UpdateHandle)Delegate.Remove(hd, value), hd);
				} while (hd2 != hd);
			}
		}

		//共用屬性
		///<summary>以位元組為單位，拆分檔案的大小</summary>
		public long SplitSizeLong {
			// Converts kilobytes to bytes, e.g. SplitSize 512 gives 524288.
			get { return 1024L * SplitSize; }
		}

		//編號與建構資訊
		///<summary>初始化 TDFile 檔案保護資料的載入資訊</summary>
		public TDProtectedSaveArgs() {
			// Created up front so Install and AddFormat can use Count and Add without a null
			// check.
			FormatList=new List<TDRowItem>();
		}
		
		///<summary>安裝相應的值</summary>
		///<param name="SplitSelect">要不要 使用格式選取</param>
		///<param name="UseBackup">要不要 使用備份</param>
		///<param name="BackupSelect">要不要 使用備份選取</param>
		///<param name="BackupText">備份的預設名稱</param>
		///<param name="DefaultType">檔案存檔的預設類型</param>
		///<param name="DefaultName">檔案存檔的預設名稱</param>
		///<param name="FormatIndex">目前格式列表的編號</param>
		///<param name="FilePath">基本參照路徑</param>
		public void Install(bool SplitSelect,bool UseBackup,bool BackupSelect,string BackupText,TDProtectedSaveDefault DefaultType,string DefaultName,int FormatIndex,string FilePath) {
			this.SplitSelect=SplitSelect;
			this.UseBackup=UseBackup;
			this.BackupSelect=BackupSelect;
			this.BackupText=BackupText;
			this.DefaultType=DefaultType;
			this.DefaultName=DefaultName;
			this.FilePath=FilePath;
			// The index is kept only when it is below the current count, e.g. with 3 formats an
			// index of 5 falls back to 0, and with no formats any index becomes 0.
			if(FormatIndex<FormatList.Count)this.FormatIndex=FormatIndex;
			else this.FormatIndex=0;
		}

		///<summary>增加一個檔案格式</summary>
		///<param name="Name">檔案名稱</param>
		///<param name="Extention">檔案類型</param>
		///<param name="Description">檔案描述</param>
		public void AddFormat(string Name,string Extention,string Description) {
			// Null or empty parts are ignored silently rather than added as blank rows.
			if(Name==null||Extention==null||Description==null)return;
			if(Name==string.Empty||Extention==string.Empty||Description==string.Empty)return;
			// Normalizes the extension, so " .TXT " becomes ".txt" before it is checked and
			// stored.
			Extention=Extention.Trim().ToLower();
			// A lone dot left after trimming is rejected.
			if(Extention==".")return;
			// The extension is passed to the row constructor, and the row then gets three
			// selectable texts in the order name, extension, description.
			TDRowItem Format=new TDRowItem(Extention);
			Format.AddRowSelectableText(Name);
			Format.AddRowSelectableText(Extention);
			Format.AddRowSelectableText(Description);
			FormatList.Add(Format);
		}

		//更新
		///<summary>通知更新並取得更新的情報</summary>
		///<param name="Type">更新的標籤類型</param>
		///<param name="FileSize">檔案大小</param>
		///<param name="SplitMinSize">檔案分割最小單位</param>
		///<returns>更新以及相關情報</returns>
		public TDProtectedSaveUpdate Update(TDProtectedSaveUpdateType Type,long FileSize,long SplitMinSize) {
			// With no subscriber the caller gets default values: all flags false, zero sizes and
			// index 0.
			if(_Update==null)return new TDProtectedSaveUpdate();
			TDProtectedSaveUpdate Args=new TDProtectedSaveUpdate(Type,FormatIndex,FileSize,SplitMinSize);
			// Handlers run synchronously on this call and fill in Args, which is then returned as
			// is.
			_Update(Args);
			return Args;
		}
	}
}
