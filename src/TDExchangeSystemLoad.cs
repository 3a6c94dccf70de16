/*
 * Opens a protected archive and rebuilds its folders and files in the window as a stepwise state
 * machine driven by MyExecuteIndex. Begin opens the archive at phase 0. Each Next call moves to
 * the next phase and prepares its counters, and Working is called while it returns true, doing one
 * slice of that phase per call. The phases check code values, load value memory, load page memory,
 * open the archive files and read item records. While a file's contents are loading, MyFileMemory
 * takes precedence in Working, and any failure sets MyError, which stops the next Next call.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IOSystem;
using TDDrawUser;

namespace TDFileProtected {
	public class TDExchangeSystemLoad: ITDExchangeSystem {
		public bool Error {
			get { return MyError; }
		}
		public bool LoadMemory {
			get { return MyLoadMemory; }
		}

		public bool WrongPass { get; set; }
		public bool WrongVersion { get; set; }

		public IOFileProtected Protected {
			get { return MyProtected; }
		}
		public TDExchangeUpdate Message { get; set; }
		
		/// <summary>
		/// Phase numbers in the order Next steps through them; Next increments MyExecuteIndex
		/// before switching, so phase 0 is only seen by Begin.
		/// </summary>
		const int ExecuteIndexLoadHeader = 0;
		const int ExecuteIndexCodeValue = 1;
		const int ExecuteIndexCodeMemory = 2;
		const int ExecuteIndexPageMemory = 3;
		const int ExecuteIndexOpenFiles = 4;
		const int ExecuteIndexCreateItems = 5;

		private bool MyError;
		private bool MyLoadMemory;
		private TDProtectedWindow MyWindow;
		private IOFileProtected MyProtected;
		private IOFileProtectedMemory MyMemory;
		private IOFileMemory MyFileMemory;
		private int MyExecuteIndex;
		private int MyFileCounter;
		private uint MyIndex;
		private uint MyCount;
		private uint MyMaxCount;
		private ulong MyMemoryIndex;
		/// <summary>
		/// Read position in the archive's item data; OpenFiles sets it to HeaderCount, and it then
		/// advances past every record header and file content.
		/// </summary>
		private ulong MyMemoryOffset;
		private string MyPass;

		private string[] MyLanguage;
		private List<TDProtectedFolderRow> MyFolderList;

	#region Init / Exit
		public TDExchangeSystemLoad(bool LoadMemory, TDProtectedWindow Window, string Pass) {
			MyLoadMemory = LoadMemory;
			MyWindow = Window;
			MyProtected = new IOFileProtected();
			// Reusable buffer for one record header; CreateItems rejects any header longer than
			// its MemorySize.
			MyMemory = new IOFileProtectedMemory(0, 66000);
			MyPass = Pass;

			MyLanguage = TDProtectedLanguage.ExchangeWindowText;
			MyFolderList = new List<TDProtectedFolderRow>();
		}
	#endregion
	#region Private Functions
		/// <summary>
		/// Always returns false, so callers can return its result directly and end the current
		/// phase; the set MyError then makes Next stop.
		/// </summary>
		private bool MakeProtectedError(string Text) {
			MyError = true;

			IOFileProtectedHandle fileHandle = MyProtected.FileHandle;
			Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, false, IOSystemAction.Create, IOSystemErrorType.Error, IOFile.GetFileName(fileHandle.FilePath), fileHandle.FilePath, MyLanguage[21], Text, new TDExchangeSystemError()));

			return false;
		}
		/// <summary>
		/// Spreads the code-value search over MyMaxCount steps of MyCount values each, and a step
		/// reporting Exit ends the phase successfully. Example: CodeMaxCount 1050 with MyMaxCount
		/// 100 gives MyCount 10, so 100 steps cover 1000 values and the final call tries the
		/// remaining 50.
		/// </summary>
		private bool GetCodeValue() {
			if (MyIndex < MyMaxCount) {
				if (MyMaxCount == 100) {
					Message = new TDExchangeUpdateTextSize(true, MyIndex.ToString() + "%");
				} else {
					// For step counts other than 100 the percentage is computed, e.g. MyIndex 37
					// of 250 gives 14.8%.
					double nowValue = (double)MyIndex * (double)100 / (double)MyMaxCount;
					Message = new TDExchangeUpdateTextSize(true, nowValue.ToString("0.0") + "%");
				}
				if (MyProtected.GetCodeValue(MyCount) == IOFileProtectedError.Exit) {
					Message = new TDExchangeUpdateTextSize(true, "100%");
					return false;
				}
				++MyIndex;
				return true;
			}

			MyCount *= MyMaxCount;
			if (MyProtected.CodeMaxCount > MyCount && MyProtected.GetCodeValue(MyProtected.CodeMaxCount - MyCount) == IOFileProtectedError.Exit) {
				Message = new TDExchangeUpdateTextSize(true, "100%");
				return false;
			}

			// Running through every value without an Exit is an error; it counts as a wrong
			// password only when the archive header has one and a password was supplied.
			if (MyProtected.HasHeaderPass && MyPass != null) {
				WrongPass = true;
				return MakeProtectedError(MyLanguage[18]);
			}

			return MakeProtectedError(MyLanguage[19]);
		}
		/// <summary>
		/// MyCount is derived on the first call, because ValueMemorySize is only known after
		/// GetValueMemory; that call still does a loading step. Example: ValueMemorySize 1234 gives
		/// 12 per step, 1200 over 100 steps, then 34 in the last call.
		/// </summary>
		private bool GetCodeMemory() {
			if (MyIndex == 0) {
				if (MyProtected.GetValueMemory() == IOFileProtectedError.ErrorValuesNoCompareWithFile) {
					WrongVersion = true;
					return MakeProtectedError(MyLanguage[26]);
				}
				MyCount = MyProtected.ValueMemorySize / 100;
			}
			if (MyIndex < 100) {
				Message = new TDExchangeUpdateTextSize(true, MyIndex.ToString() + "%");
				MyProtected.GetValueCode(MyCount);
				++MyIndex;
				return true;
			}

			Message = new TDExchangeUpdateTextSize(true, "100%");
			MyCount *= 100;
			if (MyProtected.ValueMemorySize > MyCount)
				MyProtected.GetValueCode(MyProtected.ValueMemorySize - MyCount);

			return false;
		}
		/// <summary>
		/// Same split as GetCodeMemory, but over ValuePageMemorySize, with MyCount set up by Next.
		/// </summary>
		private bool GetPageMemory() {
			if (MyIndex < 100) {
				Message = new TDExchangeUpdateTextSize(true, MyIndex.ToString() + "%");
				MyProtected.GetValuePageCode(MyCount);
				++MyIndex;
				return true;
			}
			
			Message = new TDExchangeUpdateTextSize(true, "100%");
			MyCount *= 100;
			if (MyProtected.ValuePageMemorySize > MyCount)
				MyProtected.GetValuePageCode(MyProtected.ValuePageMemorySize - MyCount);
			
			return false;
		}
		private bool OpenFiles() {
			if (MyProtected.OpenFiles() != IOFileProtectedError.None) {
				return MakeProtectedError(MyLanguage[20]);
			}

			// Item records start right after the archive header.
			MyMemoryOffset = MyProtected.HeaderCount;
			return false;
		}
		/// <summary>
		/// Reads one record per call: a two-byte length, then that many header bytes whose first
		/// byte holds the flags, with bit 128 marking a directory. Reaching MemorySize exactly ends
		/// the phase.
		/// </summary>
		private bool CreateItems() {
			if (MyProtected.MemorySize == MyMemoryOffset)
				return false;

			// Laden der Header-Memory-Length
			MyMemory.Reset(0, 2);
			if (MyProtected.LoadMemory(MyMemory.Memory, 2, MyMemoryOffset) != IOFileProtectedError.None)
				return MakeProtectedError(MyLanguage[22]);
			MyMemoryOffset += 2;
			
			uint headerMemorySize = MyMemory.GetUInt16();
			// Even the smallest record (flags, folder link and name length with an empty name)
			// needs three bytes, and it must fit the buffer.
			if (headerMemorySize < 3 || headerMemorySize > MyMemory.MemorySize)
				return MakeProtectedError(MyLanguage[22]);
			
			// Laden der Header-Memory
			MyMemory.Reset(0, headerMemorySize);
			if (MyProtected.LoadMemory(MyMemory.Memory, headerMemorySize, MyMemoryOffset) != IOFileProtectedError.None)
				return MakeProtectedError(MyLanguage[22]);
			MyMemoryOffset += headerMemorySize;
			Byte headerFlags = MyMemory.GetByte();

			if ((headerFlags & 128) == 128 )
				return CreateDirectory(headerFlags);
			return CreateFile(headerFlags);
		}
		/// <summary>
		/// Flag 64 widens the parent link to Int32, 16 widens the name length to UInt16 and 32
		/// selects a Unicode name. A link of -1 makes a root folder; any other link must index a
		/// folder already loaded, as MyFolderList holds directories in record order.
		/// </summary>
		private bool CreateDirectory(byte Flags) {
			int folderLink = 0;
			uint nameSize = 0;
			string name = null;
			uint checkSize = 1;
			
			if ((Flags & 64) == 64) {
				folderLink = MyMemory.GetSInt32();
				checkSize += sizeof(Int32);
			} else {
				folderLink = MyMemory.GetSByte();
				checkSize += sizeof(SByte);
			}
			if ((Flags & 16) == 16) {
				nameSize = MyMemory.GetUInt16();
				checkSize += (2 + nameSize);
			} else {
				nameSize = MyMemory.GetByte();
				checkSize += (1 + nameSize);
			}
			// The declared length must equal the sum of the fields the flags imply, e.g. flags 0
			// with a 4-byte name: 1 + 1 + 1 + 4 = 7.
			if (MyMemory.Size != checkSize)
				return MakeProtectedError(MyLanguage[23]);

			if ((Flags & 32) == 32)
				name = MyMemory.GetStringUnicode(nameSize);
			else
				name = MyMemory.GetStringChar(nameSize);

			TDProtectedFolderRow newDirectory = null;

			if (MyMemory.Error == IOFileProtectedError.None) {
				if (folderLink == -1)
					newDirectory = MyWindow.MakeRootDirectory(name);
				else if (folderLink >= 0 && folderLink < MyFolderList.Count)
					newDirectory = MyWindow.MakeDirectory(name, MyFolderList[folderLink]);
			}
			
			if (newDirectory == null)
				return MakeProtectedError(MyLanguage[23]);

			MyFolderList.Add(newDirectory);

			return true;
		}
		/// <summary>
		/// Uses the same link and name flags as directories, and the low two bits choose a Byte,
		/// UInt16, UInt32 or UInt64 length. MyMemoryOffset now points past the header, which is
		/// where the content starts, so MakeFile receives that offset.
		/// </summary>
		private bool CreateFile(byte Flags) {
			int folderLink = 0;
			UInt64 fileSize = 0;
			UInt32 nameSize = 0;
			string name = null;
			uint checkSize = 1;
			
			if ((Flags & 64) == 64) {
				folderLink = MyMemory.GetSInt32();
				checkSize += sizeof(Int32);
			} else {
				folderLink = MyMemory.GetSByte();
				checkSize += sizeof(SByte);
			}
			switch (Flags & 3) {
				case 0:
					fileSize = MyMemory.GetByte();
					checkSize += sizeof(Byte);
					break;
				case 1:
					fileSize = MyMemory.GetUInt16();
					checkSize += sizeof(UInt16);
					break;
				case 2:
					fileSize = MyMemory.GetUInt32();
					checkSize += sizeof(UInt32);
					break;
				case 3:
					fileSize = MyMemory.GetUInt64();
					checkSize += sizeof(UInt64);
					break;
			}
			if ((Flags & 16) == 16) {
				nameSize = MyMemory.GetUInt16();
				checkSize += (2 + nameSize);
			} else {
				nameSize = MyMemory.GetByte();
				checkSize += (1 + nameSize);
			}
			if (MyMemory.Size != checkSize)
				return MakeProtectedError(MyLanguage[24]);

			if ((Flags & 32) == 32)
				name = MyMemory.GetStringUnicode(nameSize);
			else
				name = MyMemory.GetStringChar(nameSize);

			TDProtectedFileRow newFile = null;
			
			// Files have no root link, so -1 or an out-of-range index is rejected.
			if (MyMemory.Error == IOFileProtectedError.None && folderLink >= 0 && folderLink < MyFolderList.Count)
				newFile = MyWindow.MakeFile(name, MyMemoryOffset, fileSize, MyFolderList[folderLink]);
				
			if (newFile == null)
				return MakeProtectedError(MyLanguage[24]);

			// When contents are loaded into memory, the following Working calls fill MyFileMemory.
			// The offset then advances in CreateFileMemory rather than skipping fileSize here. An
			// empty file gets an empty block, so a later save finds its content in memory too.
			if (MyLoadMemory && fileSize == 0) newFile.Memory = new IOFileMemory(0UL);
			if (MyLoadMemory && fileSize > 0) {
				MyFileMemory = new IOFileMemory((ulong)fileSize);
				MyMemoryIndex = 0u;
				newFile.Memory = MyFileMemory;
				Message = new TDExchangeUpdateInfoMaxSize(IOSystemAction.Create, name, (long)fileSize);
				return true;
			}

			// Without in-memory loading the content is skipped, so the offset lands on the next
			// record.
			MyMemoryOffset += fileSize;

			++MyFileCounter;
			// Progress text goes out only once every 101 files; the counter resets when it reaches
			// 101.
			if (MyFileCounter > 100) {
				MyFileCounter = 0;
				Message = new TDExchangeUpdateInfo(IOSystemAction.Create, name);
			}
			return true;
		}
		/// <summary>
		/// Copies at most 65000 bytes per call. Example: a 150000-byte file takes 65000, 65000 and
		/// 20000, then clearing MyFileMemory hands Working back to CreateItems.
		/// </summary>
		private bool CreateFileMemory() {

			uint workingSize = 65000;
			if (MyMemoryIndex + workingSize > MyFileMemory.ULargeSize)
				workingSize = (uint)(MyFileMemory.ULargeSize - MyMemoryIndex);

			if (MyProtected.LoadMemory(MyFileMemory.GetMemory(MyMemoryIndex), workingSize, MyMemoryOffset) != IOFileProtectedError.None)
				return MakeProtectedError(MyLanguage[25]);
			
			MyMemoryIndex += workingSize;
			MyMemoryOffset += workingSize;
			Message = new TDExchangeUpdateSize(false, (long)MyMemoryIndex);

			if (MyMemoryIndex == MyFileMemory.ULargeSize)
				MyFileMemory = null;

			return true;
		}
	#endregion
	#region ITDExchangeSystem Members
		public bool CanChanged(string Path) {
			if (IOFile.Exists(Path))
				return true;

			return false;
		}
		public bool Begin(bool CombineDirectory, bool OverrideFile, bool MaxFreeSize, TDExchangeItem Item) {
			if (!IOFile.Exists(Item.Source)) {
				Item.Error = IOSystemErrorType.NoAccessable;
				Item.Message = MyLanguage[10];
				return false;
			}

			// The archive is opened only while the run is still at phase 0, replacing the instance
			// made by the constructor.
			if (MyExecuteIndex == 0) {
				MyProtected = new IOFileProtected();
				// Version mismatch, access denial and unknown errors set MyError and attach a
				// TDExchangeSystemError; NoData and NoFile only mark the item.
				switch (MyProtected.OpenFile(Item.Source, MyPass)) {
					case IOFileProtectedError.None:
						break;
					case IOFileProtectedError.ErrorValuesNoCompareWithFile:
						MyError = true;
						Item.Error = IOSystemErrorType.Error;
						Item.Message = MyLanguage[26];
						Item.Tag = new TDExchangeSystemError();
						WrongVersion = true;
						return false;
					case IOFileProtectedError.NoData:
						Item.Error = IOSystemErrorType.Error;
						Item.Message = MyLanguage[11];
						return false;
					case IOFileProtectedError.NoFile:
						Item.Error = IOSystemErrorType.Error;
						Item.Message = MyLanguage[12];
						return false;
					case IOFileProtectedError.NoAccess:
						MyError = true;
						Item.Error = IOSystemErrorType.Error;
						Item.Message = MyLanguage[13];
						Item.Tag = new TDExchangeSystemError();
						WrongPass = true;
						return false;
					default:
						MyError = true;
						Item.Error = IOSystemErrorType.Error;
						Item.Message = MyLanguage[14];
						Item.Tag = new TDExchangeSystemError();
						return false;
				}
			}
			return true;
		}
		public bool Next() {
			if (MyError) {
				Message = null;
				return false;
			}
			++MyExecuteIndex;
			switch (MyExecuteIndex) {
				case ExecuteIndexCodeValue:
					// At the code limit the step count is derived from the archive but never drops
					// below 100; otherwise it is fixed at 100.
					if (MyProtected.CodeMaxCount == IOFileProtected.CodeMaxCountLimit) {
						MyMaxCount = (uint)(MyProtected.CodeMaxCount / MyProtected.GenericCodeMaxCount(200));
						if (MyMaxCount < 100u)
							MyMaxCount = 100u;
					}else
						MyMaxCount = 100u;
					Message = new TDExchangeUpdateInfoTextMaxSize(true, IOSystemAction.Create, MyLanguage[15], "0%", "100%");
					MyIndex = 0;
					MyCount = (uint)(MyProtected.CodeMaxCount / MyMaxCount);
					return true;
				case ExecuteIndexCodeMemory:
					Message = new TDExchangeUpdateInfoTextMaxSize(true, IOSystemAction.Create, MyLanguage[16], "0%", "100%");
					MyIndex = 0;
					return true;
				case ExecuteIndexPageMemory:
					Message = new TDExchangeUpdateInfoTextMaxSize(true, IOSystemAction.Create, MyLanguage[17], "0%", "100%");
					MyIndex = 0;
					MyCount = MyProtected.ValuePageMemorySize / 100;
					return true;
				case ExecuteIndexOpenFiles:
					Message = new TDExchangeUpdateInfo(true, IOSystemAction.Create, MyProtected.FilePath);
					return true;
				case ExecuteIndexCreateItems:
					return true;
				default:
					Message = null;
					return false;
			}
		}
		public bool Working() {
			Message = null;
			if (MyFileMemory != null)
				return CreateFileMemory();

			switch (MyExecuteIndex) {
				case ExecuteIndexCodeValue:
					return GetCodeValue();
				case ExecuteIndexCodeMemory:
					return GetCodeMemory();
				case ExecuteIndexPageMemory:
					return GetPageMemory();
				case ExecuteIndexOpenFiles:
					return OpenFiles();
				case ExecuteIndexCreateItems:
					return CreateItems();
				default:
					Message = null;
					return false;
			}
		}
	#endregion
	}
}
