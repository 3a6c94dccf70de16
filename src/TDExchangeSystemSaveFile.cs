/*
 * Writes one window file into the protected archive shared through TDExchangeSystemSave. Begin
 * writes the file's record header, then Next and Working copy the file's bytes from disk, one
 * buffer per Working call, until the end. The IOFileProtected and IOFileProtectedMemory are passed
 * in, so the header and every content block reuse the same buffer. A failure sets MySystem.Error,
 * which makes Begin and Next return false.
 */
using System;
using IOSystem;
using TDDrawUser;

namespace TDFileProtected {
	public class TDExchangeSystemSaveFile: ITDExchangeSystem {
		private TDExchangeSystemSave MySystem;
		private TDProtectedFileRow MyFileItem;
		private IOFileProtected MyProtected;
		private IOFileProtectedMemory MyMemory;
		private IOFileProtectedHandle MyHandle;
		/// <summary>
		/// Index of the parent folder in record order, which the loader resolves through its folder
		/// list.
		/// </summary>
		private int MyFolderIndex;

		private string[] MyLanguage;

		public TDExchangeUpdate Message { get; set; }
	#region Init / Exit
		public TDExchangeSystemSaveFile(TDExchangeSystemSave System, TDProtectedFileRow FileItem, int FolderIndex, IOFileProtected Protected, IOFileProtectedMemory Memory) {
			MySystem = System;
			MyFileItem = FileItem;
			MyFolderIndex = FolderIndex;
			MyProtected = Protected;
			MyMemory = Memory;

			MyLanguage = TDProtectedLanguage.ExchangeWindowText;
		}
	#endregion
	#region Private Functions
		private string GetSystemError(string ErrorCodeString) {
			return MyLanguage[0] + " (Methode: " + ErrorCodeString + ")";
		}
		/// <summary>
		/// Builds the header that TDExchangeSystemLoad.CreateFile parses: UInt16 length, flags,
		/// parent link, file length, name length, name. Returns true only when the header is
		/// written and content bytes remain.
		/// </summary>
		private bool SaveFileHeader(TDProtectedFileRow FileItem, TDExchangeItem Item) {
			IOFileProtectedHandle fileHandle = new IOFileProtectedHandle(FileItem.Path);
			if (!fileHandle.Open()) {
				Item.Error = IOSystemErrorType.AccessDenied;
				Item.Message = MyLanguage[7];
				return false;
			}

			ulong fileSize = fileHandle.Size;
			bool isChar = false;
			uint nameSize = (uint)IOFileProtectedMemory.GetStringLength(FileItem.Name, ref isChar);
			if (nameSize > UInt16.MaxValue)
				return false;
			
			byte headerFlags = (byte)0;
			// Counts the bytes after the two-byte length prefix: the base of nameSize + 4 is one
			// byte each for flags, folder link, file length and name length, and the branches
			// below add widening bytes. Example: a 5-byte name, folder 3 and 1000 bytes give flags
			// 1 and headerSize 10.
			uint headerSize = 1u // Header-Flags
			                + nameSize // Name-Bytes
			                + 1u + 1u // Header-Length & Name-Length
			                + 1u; // Root-Flag

			if (!isChar)	// Flag exists if isn't Char
				headerFlags |= 32;
			
			if (MyFolderIndex > SByte.MaxValue) {
				headerFlags |= 64;
				headerSize += (4u - 1u);		// Folder SInt32-Size
			}

			// The low two flag bits select the narrowest length field that fits: 0 up to 255, 1 up
			// to 65535, 2 up to UInt32.MaxValue, otherwise 3.
			if (fileSize > (ulong)Byte.MaxValue) {
				if (fileSize > (ulong)UInt16.MaxValue) {
					if (fileSize > (ulong)UInt32.MaxValue) {
						headerFlags |= (byte)3;
						headerSize += 7u;		// File-Length UInt64-Size
					}
					else {	
						headerFlags |= (byte)2;
						headerSize += 3u;		// File-Length UInt32-Size
					}
				} else {
					headerFlags |= (byte)1;
					headerSize += 1u;			// File-Length UInt16-Size
				}
			}

			if (nameSize > (uint)Byte.MaxValue) {
				headerFlags |= 16;
				headerSize += 1u;				// Name-Length UInt16-Size
			}

			if (headerSize > UInt16.MaxValue)
				return false;

			
			// Fields are written in the order and widths the flag checks chose; the loader rejects
			// a record whose length does not match.
			MyMemory.Reset();

			MyMemory.SetUInt16((UInt16)headerSize);
			MyMemory.SetByte(headerFlags);
			if (MyFolderIndex > SByte.MaxValue)
				MyMemory.SetSInt32(MyFolderIndex);
			else
				MyMemory.SetSByte((SByte)MyFolderIndex);
			if (fileSize > (ulong)Byte.MaxValue) {
				if (fileSize > (ulong)UInt16.MaxValue) {
					if (fileSize > (ulong)UInt32.MaxValue)
						MyMemory.SetUInt64(fileSize);
					else
						MyMemory.SetUInt32((UInt32)fileSize);
				} else {
					MyMemory.SetUInt16((UInt16)fileSize);
				}
			} else {
				MyMemory.SetByte((Byte)fileSize);
			}
			if (nameSize > (uint)Byte.MaxValue)
				MyMemory.SetUInt16((UInt16)nameSize);
			else
				MyMemory.SetByte((Byte)nameSize);
			if (isChar)
				MyMemory.SetStringChar(FileItem.Name);
			else
				MyMemory.SetStringUnicode(FileItem.Name);

			switch (MyProtected.SaveMemory(MyMemory.Memory, MyMemory.Size)) {
				case IOFileProtectedError.None:
					Message = new TDExchangeUpdateInfoMaxSize(true, IOSystemAction.Create, FileItem.Path, (long)fileHandle.Size);
					// An empty file needs no content step, so its handle is closed here.
					if (fileHandle.Size == 0) {
						fileHandle.Close();
						return false;
					}
					// Keeping the handle open is what lets Next and Working continue with the
					// content.
					MyHandle = fileHandle;
					return true;
				case IOFileProtectedError.ProtectedNoFileHandle:
					Item.Message = GetSystemError("File/SaveFileHeader/ProtectedNoFileHandle");
					break;
				case IOFileProtectedError.ErrorWriteFile:
					Item.Message = IOVolume.IsLastErrorDiskFull ? MyLanguage[8] : GetSystemError("File/SaveFileHeader/FileNoWrite");
					break;
				default:
					Item.Message = GetSystemError("File/SaveFileHeader/Unknown");
					break;
			}

			Item.Error = IOSystemErrorType.Error;
			Item.Tag = new TDExchangeSystemError();

			// Later Begin and Next calls on handlers sharing MySystem now return false.
			MySystem.Error = true;

			fileHandle.Close();
			return false;
		}
		/// <summary>
		/// Reads up to MemorySize bytes and writes exactly readSize into the archive; the file is
		/// done when Position equals Size. Any failure reports an error item and closes the handle,
		/// which ends the Working loop.
		/// </summary>
		private bool SaveFileHandle() {
			string errorText = null;
			UInt32 readSize = 0;
			if (!MyHandle.Read(MyMemory.Memory, 0, MyMemory.MemorySize, ref readSize)) {
				MySystem.Error = true;
				errorText = MyLanguage[9];
				Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, false, IOSystemAction.Create, IOSystemErrorType.Error, IOFile.GetFileName(MyFileItem.Path), MyFileItem.Path, MyProtected.FileHandle.FilePath, errorText, new TDExchangeSystemError()));
				MyHandle.Close();
				MyHandle = null;
				return false;
			}

			switch (MyProtected.SaveMemory(MyMemory.Memory, readSize)) {
				case IOFileProtectedError.None:
					Message = new TDExchangeUpdateSize(false, (long)MyHandle.Position);
					if (MyHandle.Position == MyHandle.Size) {
						MyHandle.Close();
						MyHandle = null;
						return false;
					}
					return true;
				case IOFileProtectedError.ProtectedNoFileHandle:
					errorText = GetSystemError("File/SaveFileHandle/ProtectedNoFileHandle");
					break;
				case IOFileProtectedError.ErrorWriteFile:
					errorText = IOVolume.IsLastErrorDiskFull ? MyLanguage[8] : GetSystemError("File/SaveFileHandle/FileNoWrite");
					break;
				default:
					errorText = GetSystemError("File/SaveFileHandle/Unknown");
					break;
			}

			MySystem.Error = true;
			Message = new TDExchangeUpdateItem(new TDExchangeItem(true, false, false, IOSystemAction.Create, IOSystemErrorType.Error, IOFile.GetFileName(MyHandle.FilePath), MyHandle.FilePath, MyProtected.FileHandle.FilePath, errorText, new TDExchangeSystemError()));
			MyHandle.Close();
			MyHandle = null;
			return false;
		}
	#endregion
	#region ITDExchangeSystem Members
		public bool CanChanged(string Path) {
			return false;
		}
		public bool Begin(bool CombineDirectory, bool OverrideFile, bool MaxFreeSize, TDExchangeItem Item) {
			if (MySystem.Error)
				return false;
			
			return SaveFileHeader(MyFileItem, Item);
		}
		public bool Next() {
			if (MySystem.Error)
				return false;
			if (MyHandle != null)
				return true;

			return false;
		}
		public bool Working() {
			if (MyHandle != null)
				return SaveFileHandle();
			return false;
		}
	#endregion
	}
}
