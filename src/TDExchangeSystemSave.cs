/*
 * Writes a protected container file in stages the caller drives: Begin creates the target, each
 * Next call starts the next stage, and Working repeats until it returns false for that stage.
 * Stages 0 to 3 generate code and value tables in MySaveProtected in 1% steps. Stage 4 writes a
 * record for every folder and file, then copies file contents in chunks. MyIndex and MyCount are
 * reused as counters by every stage, and MyMemory is the one buffer for headers and chunks. A
 * failure sets Error, which stops Next, and Close then deletes the output or writes the final
 * header.
 */
using System;
using System.Collections.Generic;
using IOSystem;
using TDDrawUser;

namespace TDFileProtected {
	public class TDExchangeSystemSave: ITDExchangeSystem {
		public bool MyUsePageCount;
		public bool MyUseFileKey;
		public byte MyVersionNumber;
		private IOFileProtected MySaveProtected;
		private IOFileProtected MyLoadProtected;
		/// <summary>
		/// Shared work buffer: each record is built in it after Reset, and disk and loaded file
		/// data pass through it in chunks of up to MemorySize bytes.
		/// </summary>
		private IOFileProtectedMemory MyMemory;
		//
		private IOFileProtectedHandle MyFileHandle;
		/// <summary>
		/// A non-null MyFileHandle, MyFileMemory or MyFileProtected marks a file whose content is
		/// still being copied, and CreateItems continues that file before it takes the next item.
		/// </summary>
		private IOFileMemory MyFileMemory;
		private IOFileProtected MyFileProtected;
		private string MyFileName;
		private string MyFileSource;
		private UInt64 MyFileSize;
		/// <summary>
		/// MyFileOffset is the read position in MyLoadProtected when the content comes from a
		/// loaded file, and MyFileIndex counts the bytes of the current file already written.
		/// </summary>
		private UInt64 MyFileOffset;
		private UInt64 MyFileIndex;
		//
		private const int ExecuteIndexHeader = 0;
		private const int ExecuteIndexCodeValue = 1;
		private const int ExecuteIndexCodeMemory = 2;
		private const int ExecuteIndexPageMemory = 3;
		private const int ExecuteIndexCreateItems = 4;
		/// <summary>
		/// Current stage, 0 to 4, advanced only by Next.
		/// </summary>
		private int MyExecuteIndex;
		/// <summary>
		/// Position in MyFolderList of the folder whose items are being enumerated, written into
		/// each child record as the parent index.
		/// </summary>
		private int MyFolderIndex;
		//
		public UInt64 MyFileMaxSize;
		public UInt32 MyValueCount;
		public UInt32 MyPageCount;
		public UInt32 MyCodeCount;
		private UInt32 MyIndex;
		private UInt32 MyCount;
		/// <summary>
		/// Holds the total input size during stages 0 to 3, then from stage 4 the bytes of fully
		/// copied files, which is the base for progress sizes.
		/// </summary>
		private Int64 MySize;
		private Int64 MyMaxSize;
		private Int64 MyCodeTimeMilliTicks;
		private String MyPassword;
		private String MyFolderPath;
		/// <summary>
		/// Localized texts picked by index; entry 0 starts every message built by GetSystemError.
		/// </summary>
		private String[] MyLanguage;
		private List<TDProtectedFolderRow> MyRootList;
		/// <summary>
		/// Folders whose record was written, in write order; a folder's position here is the index
		/// its children record.
		/// </summary>
		private List<TDProtectedFolderRow> MyFolderList;
		private IEnumerator<ITDProtectedItem> MyEnumerator;
		/*\
		|*|  PUBLIC	Property
		\*/
		public TDExchangeUpdate Message { get; set; }
		public Boolean Error { get; set; }
		public IOFileProtected SaveProtected {
			get {
				return MySaveProtected;
			}
		}
		/*\
		|*|  CONSTRUCTEUR
		\*/
		public TDExchangeSystemSave(Boolean UseFileKey, Boolean UsePageCount, Byte VersionNumber, List<TDProtectedFolderRow> RootList, String Password, UInt64 FileMaxSize, Int64 CodeTimeMilliTicks, IOFileProtected LoadProtected) {
			// Only builds state; the output file is created by Begin.
			MyUseFileKey=UseFileKey;
			MyUsePageCount=UsePageCount;
			MyVersionNumber=VersionNumber;
			MyRootList=RootList;
			MyPassword=Password;
			MyFileMaxSize=FileMaxSize;
			MySaveProtected=new IOFileProtected();
			MyMemory=new IOFileProtectedMemory(0, 66000);
			MyLanguage=TDProtectedLanguage.ExchangeWindowText;
			MyLoadProtected=LoadProtected;
			MyFolderList=new List<TDProtectedFolderRow>();
			MyCodeTimeMilliTicks=CodeTimeMilliTicks;
			// Starting at -1 makes the first Next step to stage 0 and the first scan in
			// CreateItems begin at list position 0.
			MyExecuteIndex=-1;
			MyFolderIndex=-1;
			return;
		}
		/*\
		|*|  PRIVATE	Method
		\*/
		private String GetDirectoryPath(TDProtectedFolderRow FolderItem) {
			if (FolderItem.Parent==null) {
				return FolderItem.Name;
			}
			String Result=FolderItem.Name;
			while (FolderItem.Parent!=null) {
				FolderItem=(TDProtectedFolderRow)FolderItem.Parent;
				Result=FolderItem.Name+IODirectory.DirectorySeparator+Result;
			}
			return Result;
		}
		/// <summary>
		/// Names the failing method and condition after the text in MyLanguage[0].
		/// </summary>
		private String GetSystemError(String ErrorCodeString) {
			return MyLanguage[0]+" (Methode: "+ErrorCodeString+")";
		}
		/// <summary>
		/// Writes one folder record: a UInt16 size, a mode byte, the parent index, the name length
		/// and the name. The folder joins MyFolderList only when the write succeeds, so only then
		/// are its items enumerated later.
		/// </summary>
		private Boolean SaveFolderHeader(TDProtectedFolderRow FolderItem, Int32 FolderIndex) {
			// NLSIS	TDFileProtected/SaveFolderHeader/CharSize
			Boolean IsCharSize=false;
			UInt32 FolderSize=IOFileProtectedMemory.GetStringLength(FolderItem.Name, ref IsCharSize);
			if (FolderSize>65535) {
				return false;
			}
			// NLSIE
			UInt32 HeaderSize=1+FolderSize+1+1;
			// HeaderSize counts everything after the UInt16 size field: mode byte, one-byte index,
			// one-byte length and the name. Mode bit 0x80 marks a folder record (file records
			// start from 0x00), 0x20 a name not stored as chars, 0x40 a four-byte index and 0x10 a
			// two-byte name length.
			Byte HeaderMode=0x80;
			// NLSIS	TDFileProtected/SaveFolderHeader/SizeString
			if (IsCharSize==false) {
				HeaderMode|=0x20;
			}
			// An Int32 index adds 3 bytes over the SByte form, so a 10-byte name at index 200
			// gives 1+10+1+1+3 = 15. Roots pass -1, which fits the SByte form.
			if (FolderIndex>127) {
				HeaderMode|=0x40;
				HeaderSize+=3;
			}
			if (FolderSize>255) {
				HeaderMode|=0x10;
				HeaderSize++;
			}
			if (HeaderSize>65535) {
				return false;
			}
			// NLSIE
			MyMemory.Reset();
			MyMemory.SetUInt16((UInt16)HeaderSize);
			MyMemory.SetByte(HeaderMode);
			// NLSIS	TDFileProtected/SaveFolderHeader/Index
			if (FolderIndex>127) {
				MyMemory.SetSInt32(FolderIndex);
			}
			else {
				MyMemory.SetSByte((SByte)FolderIndex);
			}
			// NLSIE
			// NLSIS	TDFileProtected/SaveFolderHeader/FolderLength
			// NLSIS	TDFileProtected/SaveFolderHeader/FolderName
			if (FolderSize>255) {
				MyMemory.SetUInt16((UInt16)FolderSize);
			}
			else {
				MyMemory.SetByte((Byte)FolderSize);
			}
			if (IsCharSize) {
				MyMemory.SetStringChar(FolderItem.Name);
			}
			else {
				MyMemory.SetStringUnicode(FolderItem.Name);
			}
			// NLSIE
			String Message=null;
			switch (MySaveProtected.SaveMemory(MyMemory.Memory, MyMemory.Size)) {
				case IOFileProtectedError.None:
					MyFolderList.Add(FolderItem);
					return true;
				case IOFileProtectedError.ProtectedNoFileHandle:
					Message=this.GetSystemError("SaveFolderHeader/ProtectedNoFileHandle");
					break;
				case IOFileProtectedError.FileNoWrite:
					// On a full disk the localized text MyLanguage[8] replaces the method error
					// text.
					Message=IOVolume.IsLastErrorDiskFull?MyLanguage[ 8]:this.GetSystemError("SaveFolderHeader/FileNoWrite");
					break;
				default:
					Message=this.GetSystemError("SaveFolderHeader/Unknown");
					break;
			}
			// Setting Error stops further stages and makes Close delete the output.
			String FolderPath=this.GetDirectoryPath(FolderItem);
			Error=true;
			this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:IODirectory.GetName(FolderPath), Destination:FolderPath, Origin:MySaveProtected.FileHandle.FilePath, Message:Message, Tag:new TDExchangeSystemError()));
			return false;
		}
		/// <summary>
		/// Writes one file record and picks its content source: a disk file when Path is set,
		/// FileItem.Memory when present, otherwise the bytes at MemoryOffset in MyLoadProtected.
		/// The chosen source field stays set until CreateItems has copied all MyFileSize bytes.
		/// </summary>
		private Boolean SaveFileHeader(TDProtectedFileRow FileItem) {
			String Message=null;
			if (FileItem.Path==null) {
				if (FileItem.Memory!=null) {
					MyFileMemory=FileItem.Memory;
					MyFileName=FileItem.Name;
					MyFileSource=MyFolderPath+IODirectory.DirectorySeparator+FileItem.Name;
					MyFileIndex=0UL;
					MyFileSize=MyFileMemory.ULargeSize;
				}
				else {
					if (MyLoadProtected==null) {
						Error=true;
						this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:FileItem.Name, Destination:MyFolderPath+IODirectory.DirectorySeparator+FileItem.Name, Origin:MySaveProtected.FileHandle.FilePath, Message:this.GetSystemError("SaveFileHeader/LoadProtected"), Tag:new TDExchangeSystemError()));
						return false;
					}
					MyFileName=FileItem.Name;
					MyFileSource=MyLoadProtected.FilePath;
					MyFileIndex=0UL;
					MyFileSize=(UInt64)FileItem.Size;
					MyFileOffset=FileItem.MemoryOffset;
					MyFileProtected=MyLoadProtected;
				}
			}
			else {
				String FilePath=FileItem.Path;
				MyFileHandle=new IOFileProtectedHandle(FilePath);
				MyFileName=IOFile.GetFileName(FilePath);
				MyFileSource=FilePath;
				// If the disk file cannot be opened, an update item tagged with a
				// TDExchangeSystemSaveFile for this file is reported and true is returned without
				// setting Error or writing a record, so the walk goes on.
				if (MyFileHandle.Open()==false) {
					MyFileHandle=null;
					Message=MyLanguage[7];
					this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:MyFileName, Destination:MyFileSource, Origin:MySaveProtected.FileHandle.FilePath, Message:Message, Tag:new TDExchangeSystemSaveFile(this, FileItem, MyFolderIndex, MySaveProtected, MyMemory)));
					return true;
				}
				MyFileSize=MyFileHandle.Size;
			}
			// NLSIS	TDFileProtected/SaveFileHeader/CharSize
			Boolean IsCharSize=false;
			UInt32 FileNameSize=IOFileProtectedMemory.GetStringLength(FileItem.Name, ref IsCharSize);
			if (FileNameSize>65535) {
				Error=true;
				this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:MyFileName, Destination:MyFileSource, Origin:MySaveProtected.FileHandle.FilePath, Message:this.GetSystemError("SaveFileHeader/NameSize"), Tag:new TDExchangeSystemError()));
				return false;
			}
			// NLSIE
			UInt32 HeaderSize=1+FileNameSize+1+1+1;
			// Same layout as folder records with mode 0x00 plus a file size field after the index,
			// whose width the low two mode bits give: 0 for one byte, 1 for two, 2 for four, 3 for
			// eight.
			Byte HeaderMode=0x00;
			// NLSIS	TDFileProtected/SaveFileHeader/SizeString
			if (IsCharSize==false) {
				HeaderMode|=0x20;
			}
			if (MyFolderIndex>127) {
				HeaderMode|=0x40;
				HeaderSize+=3;
			}
			// A 70000-byte file exceeds 65535 but not 4294967295, so the mode gets 0x02 and the
			// header grows by 3 for a four-byte size.
			if (MyFileSize>255UL) {
				if (MyFileSize>65535UL) {
					if (MyFileSize>4294967295UL) {
						HeaderMode|=0x03;
						HeaderSize+=7;
					}
					else {
						HeaderMode|=0x02;
						HeaderSize+=3;
					}
				}
				else {
					HeaderMode|=0x01;
					HeaderSize++;
				}
			}
			if (FileNameSize>255) {
				HeaderMode|=0x10;
				HeaderSize++;
			}
			if (HeaderSize>65535) {
				Error=true;
				this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:MyFileName, Destination:MyFileSource, Origin:MySaveProtected.FileHandle.FilePath, Message:this.GetSystemError("SaveFileHeader/HeaderSize"), Tag:new TDExchangeSystemError()));
				return false;
			}
			// NLSIE
			MyMemory.Reset();
			MyMemory.SetUInt16((UInt16)HeaderSize);
			MyMemory.SetByte(HeaderMode);
			// NLSIS	TDFileProtected/SaveFileHeader/Index
			if (MyFolderIndex>127) {
				MyMemory.SetSInt32(MyFolderIndex);
			}
			else {
				MyMemory.SetSByte((SByte)MyFolderIndex);
			}
			// NLSIE
			// NLSIS	TDFileProtected/SaveFileHeader/FileLength
			if (MyFileSize>255UL) {
				if (MyFileSize>65535UL) {
					if (MyFileSize>4294967295UL) {
						MyMemory.SetUInt64(MyFileSize);
					}
					else {
						MyMemory.SetUInt32((UInt32)MyFileSize);
					}
				}
				else {
					MyMemory.SetUInt16((UInt16)MyFileSize);
				}
			}
			else {
				MyMemory.SetByte((Byte)MyFileSize);
			}
			// NLSIE
			// NLSIS	TDFileProtected/SaveFileHeader/FileNameLength
			if (FileNameSize>255) {
				MyMemory.SetUInt16((UInt16)FileNameSize);
			}
			else {
				MyMemory.SetByte((Byte)FileNameSize);
			}
			// NLSIE
			// NLSIS	TDFileProtected/SaveFilePath/FileName
			if (IsCharSize) {
				MyMemory.SetStringChar(FileItem.Name);
			}
			else {
				MyMemory.SetStringUnicode(FileItem.Name);
			}
			// NLSIE
			switch (MySaveProtected.SaveMemory(MyMemory.Memory, MyMemory.Size)) {
				case IOFileProtectedError.None:
					// Only the record is reported here; MySize grows once the content is fully
					// written.
					this.Message=new TDExchangeUpdateInfoSize(false, IOSystemAction.Create, MyFileSource, MySize);
					// An empty file has no content to copy, so its source is dropped now and the
					// next CreateItems call moves to the next item.
					if (MyFileSize==0UL) {
						if (MyFileHandle!=null) {
							MyFileHandle.Close();
							MyFileHandle=null;
						}
						if (MyFileMemory!=null) {
							MyFileMemory=null;
						}
						if (MyFileProtected!=null) {
							MyFileProtected=null;
						}
						return true;
					}
					return true;
				case IOFileProtectedError.ProtectedNoFileHandle:
					Message=this.GetSystemError("SaveFileHeader/ProtectedNoFileHandle");
					break;
				case IOFileProtectedError.FileNoWrite:
					Message=IOVolume.IsLastErrorDiskFull?MyLanguage[ 8]:this.GetSystemError("SaveFileHeader/FileNoWrite");
					break;
				default:
					Message=this.GetSystemError("SaveFileHeader/Unknown");
					break;
			}
			Error=true;
			this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:MyFileName, Destination:MyFileSource, Origin:MySaveProtected.FileHandle.FilePath, Message:Message, Tag:new TDExchangeSystemError()));
			// Dropping the source keeps CreateItems from continuing this file.
			if (MyFileHandle!=null) {
				MyFileHandle.Close();
				MyFileHandle=null;
			}
			if (MyFileMemory!=null) {
				MyFileMemory=null;
			}
			if (MyFileProtected!=null) {
				MyFileProtected=null;
			}
			return false;
		}
		/// <summary>
		/// Copies the next chunk of the disk file, up to MyMemory.MemorySize bytes, into the
		/// output; once Position reaches Size the handle is closed and MySize grows by the file
		/// size.
		/// </summary>
		private Boolean SaveFileHandle() {
			String Message=null;
			UInt32 Length=0;
			if (MyFileHandle.Read(MyMemory.Memory, 0, MyMemory.MemorySize, ref Length)==false) {
				Error=true;
				Message=MyLanguage[ 9];
				this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:MyFileName, Destination:MyFileSource, Origin:MySaveProtected.FileHandle.FilePath, Message:Message, Tag:new TDExchangeSystemError()));
				MyFileHandle.Close();
				MyFileHandle=null;
				return false;
			}
			switch (MySaveProtected.SaveMemory(MyMemory.Memory, Length)) {
				case IOFileProtectedError.None:
					// Progress is completed files plus this file's read position.
					this.Message=new TDExchangeUpdateSize(false, MySize+(Int64)MyFileHandle.Position);
					if (MyFileHandle.Position==MyFileHandle.Size) {
						MySize+=(Int64)MyFileHandle.Size;
						MyFileHandle.Close();
						MyFileHandle=null;
					}
					return true;
				case IOFileProtectedError.ProtectedNoFileHandle:
					Message=this.GetSystemError("SaveFileHandle/ProtectedNoFileHandle");
					break;
				case IOFileProtectedError.FileNoWrite:
					Message=IOVolume.IsLastErrorDiskFull?MyLanguage[ 8]:this.GetSystemError("SaveFileHandle/FileNoWrite");
					break;
				default:
					Message=this.GetSystemError("SaveFileHandle/Unknown");
					break;
			}
			Error=true;
			this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:MyFileName, Destination:MyFileSource, Origin:MySaveProtected.FileHandle.FilePath, Message:Message, Tag:new TDExchangeSystemError()));
			MyFileHandle.Close();
			MyFileHandle=null;
			return false;
		}
		/// <summary>
		/// Copies the in-memory file straight from its buffer in chunks of 65000 bytes, so a
		/// 150000-byte file takes 65000, 65000 and 20000.
		/// </summary>
		private Boolean SaveFileMemory() {
			String Message=null;
			UInt32 Length=65000;
			if (MyFileIndex+Length>MyFileSize) {
				Length=(UInt32)(MyFileSize-MyFileIndex);
			}
			switch (MySaveProtected.SaveMemory(MyFileMemory.Memory, MyFileIndex, Length)) {
				case IOFileProtectedError.None:
					MyFileIndex+=Length;
					this.Message=new TDExchangeUpdateSize(false, MySize+(Int64)MyFileIndex);
					if (MyFileIndex==MyFileSize) {
						MySize+=(Int64)MyFileSize;
						MyFileMemory=null;
					}
					return true;
				case IOFileProtectedError.ProtectedNoFileHandle:
					Message=this.GetSystemError("SaveFileMemory/ProtectedNoFileHandle");
					break;
				case IOFileProtectedError.FileNoWrite:
					Message=IOVolume.IsLastErrorDiskFull?MyLanguage[ 8]:this.GetSystemError("SaveFileMemory/FileNoWrite");
					break;
				default:
					Message=this.GetSystemError("SaveFileMemory/Unknown");
					break;
			}
			Error=true;
			this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:MyFileName, Destination:MyFileSource, Origin:MySaveProtected.FileHandle.FilePath, Message:Message, Tag:new TDExchangeSystemError()));
			MyFileMemory=null;
			return false;
		}
		/// <summary>
		/// Reads the next chunk from MyLoadProtected at MyFileOffset into MyMemory and writes it
		/// out, clipping the last chunk as SaveFileMemory does but with chunks of up to MemorySize
		/// bytes.
		/// </summary>
		private Boolean SaveFileProtected() {
			String Message=null;
			UInt32 Length=MyMemory.MemorySize;
			if (MyFileIndex+Length>MyFileSize) {
				Length=(UInt32)(MyFileSize-MyFileIndex);
			}
			IOFileProtectedError Error=MyLoadProtected.LoadMemory(MyMemory.Memory, Length, MyFileOffset);
			if (Error==IOFileProtectedError.None) {
				MyFileOffset+=Length;
			}
			else {
				this.Error=true;
				this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:MyFileName, Destination:MyLoadProtected.FileHandle.FilePath, Origin:MySaveProtected.FileHandle.FilePath, Message:MyLanguage[ 9], Tag:new TDExchangeSystemError()));
				MyFileProtected=null;
				return false;
			}
			switch (MySaveProtected.SaveMemory(MyMemory.Memory, Length)) {
				case IOFileProtectedError.None:
					MyFileIndex+=Length;
					this.Message=new TDExchangeUpdateSize(false, MySize+(Int64)MyFileIndex);
					if (MyFileIndex==MyFileSize) {
						MySize+=(Int64)MyFileSize;
						MyFileProtected=null;
					}
					return true;
				case IOFileProtectedError.ProtectedNoFileHandle:
					Message=this.GetSystemError("SaveFileProtected/ProtectedNoFileHandle");
					break;
				case IOFileProtectedError.FileNoWrite:
					Message=IOVolume.IsLastErrorDiskFull?MyLanguage[ 8]:this.GetSystemError("SaveFileProtected/FileNoWrite");
					break;
				default:
					Message=this.GetSystemError("SaveFileProtected/Unknown");
					break;
			}
			this.Error=true;
			this.Message=new TDExchangeUpdateItem(new TDExchangeItem(Cancel:true, Pause:false, ConfirmPause:false, Action:IOSystemAction.Create, Error:IOSystemErrorType.Error, Source:MyFileName, Destination:MyFileSource, Origin:MySaveProtected.FileHandle.FilePath, Message:Message, Tag:new TDExchangeSystemError()));
			MyFileProtected=null;
			return false;
		}
		/// <summary>
		/// Stage 0: ten calls each add GenericCodeMaxCount for a tenth of MyCodeTimeMilliTicks to
		/// MyCount while reporting 0% to 90%, and the eleventh call sizes the tables and ends the
		/// stage.
		/// </summary>
		private Boolean CreateHeader() {
			if (MyIndex<100) {
				Message=new TDExchangeUpdateTextSize(true, MyIndex.ToString()+"%");
				MyCount+=MySaveProtected.GenericCodeMaxCount(MyCodeTimeMilliTicks/10);
				MyIndex+=10;
				return true;
			}
			MySize=0;
			foreach (TDProtectedFolderRow FolderItem in MyRootList) {
				MySize+=FolderItem.Size;
			}
			// MyCodeCount is drawn between MyCount and twice MyCount.
			MyCodeCount=(UInt32)MySaveProtected.Random.Next((int)MyCount, (int)MyCount*2);
			if (MyUsePageCount) {
				// Above 249000000000 bytes the value count scales with size: 300000000000 bytes
				// gives 300000000000/500000+500000 = 1100000. MyMaxSize is the product of the
				// value and page counts.
				if (MySize>249000000000L) {
					MyValueCount=Convert.ToUInt32((MySize/500000L)+500000L);
					MyPageCount=(UInt32)MySaveProtected.Random.Next(500000, 1000000);
				}
				else {
					MyValueCount=(UInt32)MySaveProtected.Random.Next(500000, 1000000);
					MyPageCount=(UInt32)MySaveProtected.Random.Next(500000, 1000000);
				}
				MyMaxSize=(Int64)MyValueCount*(Int64)MyPageCount;
				return false;
			}
			// Without pages MyMaxSize is the value count alone.
			MyValueCount=(UInt32)MySaveProtected.Random.Next(500000, 1000000);
			MyPageCount=0;
			MyMaxSize=MyValueCount;
			return false;
		}
		/// <summary>
		/// Stage 1: Next set MyCount to MyCodeCount/100, so 100 calls generate 100 times MyCount
		/// and the last call adds the remainder; MyCodeCount 1234 gives 100 calls of 12 and a final
		/// 34.
		/// </summary>
		private Boolean CreateCodeValue() {
			if (MyIndex<100) {
				Message=new TDExchangeUpdateTextSize(true, MyIndex.ToString()+"%");
				MySaveProtected.GenericCodeValue(MyCount);
				MyIndex++;
				return true;
			}
			Message=new TDExchangeUpdateTextSize(true, "100%");
			MyCount*=100;
			if (MyCodeCount>MyCount) {
				MySaveProtected.GenericCodeValue(MyCodeCount-MyCount);
			}
			return false;
		}
		/// <summary>
		/// Stage 2 splits MyValueCount the same way using GenericValueCode.
		/// </summary>
		private Boolean CreateCodeMemory() {
			if (MyIndex<100) {
				Message=new TDExchangeUpdateTextSize(true, MyIndex.ToString()+"%");
				MySaveProtected.GenericValueCode(MyCount);
				MyIndex++;
				return true;
			}
			Message=new TDExchangeUpdateTextSize(true, "100%");
			MyCount*=100;
			if (MyValueCount>MyCount) {
				MySaveProtected.GenericValueCode(MyValueCount-MyCount);
			}
			return false;
		}
		/// <summary>
		/// Stage 3 splits MyPageCount the same way; with page counting off MyPageCount is 0, so
		/// every call passes 0.
		/// </summary>
		private Boolean CreatePageMemory() {
			if (MyIndex<100) {
				Message=new TDExchangeUpdateTextSize(true, MyIndex.ToString()+"%");
				MySaveProtected.GenericValuePageCode(MyCount);
				MyIndex++;
				return true;
			}
			Message=new TDExchangeUpdateTextSize(true, "100%");
			MyCount*=100;
			if (MyPageCount>MyCount) {
				MySaveProtected.GenericValuePageCode(MyPageCount-MyCount);
			}
			return false;
		}
		/// <summary>
		/// One stage-4 step: continue an open file first, else take the next item of the current
		/// folder, else move to the next written folder that has items, and only when MyFolderList
		/// is used up write the next root. Child folders are appended to MyFolderList as they are
		/// written, so each root's tree is written level by level before the next root.
		/// </summary>
		private Boolean CreateItems() {
			if (MyFileHandle!=null) {
				return this.SaveFileHandle();
			}
			if (MyFileMemory!=null) {
				return this.SaveFileMemory();
			}
			if (MyFileProtected!=null) {
				return this.SaveFileProtected();
			}
			if (MyEnumerator!=null&&MyEnumerator.MoveNext()) {
				ITDProtectedItem Item=MyEnumerator.Current;
				if (Item.IsFile) {
					return this.SaveFileHeader((TDProtectedFileRow)Item);
				}
				else {
					// A child folder records its parent's position in MyFolderList.
					return this.SaveFolderHeader((TDProtectedFolderRow)Item, MyFolderIndex);
				}
			}
			while (MyFolderIndex<MyFolderList.Count-1) {
				MyFolderIndex++;
				TDProtectedFolderRow FolderItem=MyFolderList[MyFolderIndex];
				if (FolderItem.ItemDictionary.Count>0) {
					MyEnumerator=FolderItem.ItemDictionary.Values.GetEnumerator();
					MyFolderPath=GetDirectoryPath(FolderItem);
					return true;
				}
			}
			// Next set MyIndex to 0 and MyCount to the root count for this stage.
			if (MyIndex<MyCount) {
				TDProtectedFolderRow FolderItem=MyRootList[(int)MyIndex];
				MyIndex++;
				// Roots record -1 as parent index.
				return this.SaveFolderHeader(FolderItem, -1);
			}
			return false;
		}
		/*\
		|*|  INTERFACE	Method
		\*/
		public void Close() {
			// Runs after the last Working call: after an error the output files are removed,
			// otherwise the header is written with the file-key flag, version and password.
			if (Error) {
				// NLSIS	TDFileProtected/SaveFolderHeader/Error
				MySaveProtected.DeleteFiles();
				// NLSIE
				return;
			}
			// NLSIS	TDFileProtected/SaveFolderHeader/FileSave
			MySaveProtected.SaveHeader(MyUseFileKey, MyVersionNumber, MyPassword);
			// NLSIE
			return;
		}
		/// <summary>
		/// True only when nothing exists at Path and its parent directory does.
		/// </summary>
		public Boolean CanChanged(String Path) {
			// NLSIS	TDFileProtected/TDExchangeSystemSave/CanChanged
			if (IOFile.Exists(Path)) {
				return false;
			}
			if (IODirectory.Exists(IODirectory.GetDirectoryName(Path))) {
				return true;
			}
			return false;
			// NLSIE
		}
		/// <summary>
		/// Header memory is generated from the password before the file is created. A missing
		/// header memory sets Error, while a failed create is reported as Fatal with a disk-full or
		/// general text and leaves Error unset.
		/// </summary>
		public Boolean Begin(Boolean CombineDirectory, Boolean OverrideFile, Boolean MaxFreeSize, TDExchangeItem Item) {
			// NLSIS	TDFileProtected/TDExchangeSystemSave/Save
			String FilePath=(String)Item.Destination;
			MySaveProtected.GenericHeaderMemory(MyPassword);
			switch (MySaveProtected.CreateFileAlways(FilePath, MyFileMaxSize)) {
				case IOFileProtectedError.ProtectedNoHeaderMemory:
					Error=true;
					Item.Error=IOSystemErrorType.Error;
					Item.Message=this.GetSystemError("Begin/ProtectedNoHeaderMemory");
					Item.Tag=new TDExchangeSystemError();
					return false;
				case IOFileProtectedError.None:
					break;
				case IOFileProtectedError.FileNoCreate:
					Item.Error=IOSystemErrorType.Fatal;
					Item.Message=IOVolume.IsLastErrorDiskFull?MyLanguage[ 2]:MyLanguage[ 1];
					return false;
			}
			return true;
			// NLSIE
		}
		/// <summary>
		/// Once Error is set no further stage starts. Each stage resets MyIndex and sets MyCount to
		/// its per-step amount, a hundredth of its total for stages 1 to 3.
		/// </summary>
		public Boolean Next() {
			if (Error) {
				Message=null;
				return false;
			}
			MyExecuteIndex++;
			switch (MyExecuteIndex) {
				case 0:
					// NLSIS	TDFileProtected/TDExchangeSystemSave/PrepareItem
					Message=new TDExchangeUpdateInfoTextMaxSize(true, IOSystemAction.Create, MyLanguage[ 3], "0%", "100%");
					MyIndex=0;
					MyCount=0;
					break;
				case 1:
					Message=new TDExchangeUpdateInfoTextMaxSize(true, IOSystemAction.Create, MyLanguage[ 4], "0%", "100%");
					MyIndex=0;
					MyCount=MyCodeCount/100;
					break;
				case 2:
					Message=new TDExchangeUpdateInfoTextMaxSize(true, IOSystemAction.Create, MyLanguage[ 5], "0%", "100%");
					// The code array and value memory are created here, before stages 2 and 3 fill
					// them.
					MySaveProtected.GenericCodeArray(MyUseFileKey);
					MySaveProtected.GenericValueMemory(MyValueCount, MyPageCount);
					MyIndex=0;
					MyCount=MyValueCount/100;
					break;
				case 3:
					Message=new TDExchangeUpdateInfoTextMaxSize(true, IOSystemAction.Create, MyLanguage[ 6], "0%", "100%");
					MyIndex=0;
					MyCount=MyPageCount/100;
					break;
				case 4:
					// MySize still holds the input total from stage 0 here; it is then reset to
					// count copied bytes.
					Message=new TDExchangeUpdateSize(true, MySize);
					MySize=0;
					MyIndex=0;
					MyCount=(UInt32)MyRootList.Count;
					break;
				default:
					Message=null;
					return false;
			}
			return true;
		}
		/// <summary>
		/// Clears Message first so a step that sets none reports nothing stale, then runs one step
		/// of the current stage; false ends the stage and the caller calls Next.
		/// </summary>
		public Boolean Working() {
			Message=null;
			switch (MyExecuteIndex) {
				case 0:
					// NLSIS	TDFileProtected/TDExchangeSystemSave/CreateHeader
					// NLSIS	TDFileProtected/TDExchangeSystemSave/CreateRandom
					return CreateHeader();
				case 1:
					return CreateCodeValue();
				case 2:
					return CreateCodeMemory();
				case 3:
					return CreatePageMemory();
				case 4:
					// NLSIE
					// NLSIE
					return CreateItems();
			}
			Message=null;
			return false;
		}
	}
}
