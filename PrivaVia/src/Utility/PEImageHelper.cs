using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace PrivaVia.Utility
{
	/// <summary>
	/// This class provides means to patch .NET DLL's as EXE's to allow them to run directly (like console utilities).
	/// Also helps with patching DLLs to set it as either AnyCPU, x64 or x86 only.
	/// </summary>
	/// <example>
	/// string dllPath = @"Utils\MyCode.dll";
	/// 
	/// // patch assembly to run independently
	/// PEImageHelper.PatchDllToExe( dllPath );
	///
	/// // once patched, you can start it as a new process
	/// System.Diagnostics.Process p = new System.Diagnostics.Process();
	/// p.StartInfo.FileName = dllPath;
	/// p.StartInfo.Arguments = "/t:Fixation /p:\"C:/Experiments/2006-08-09.10-03-12.txt\" /a \"06892\" /p2 \"11025\"";
	/// p.Start();
	///
	/// // wait a second to see if the process crashed immediatly with a System.BadImageFormatException
	/// Thread.Sleep( 1000 );
	/// bool goodPatch = !p.HasExited;
	/// </example>
	public class PEImageHelper
	{
		#region [ COFF Characteristics ]
		/// <summary>
		/// A 16-bit flag that hold additional info about file.
		/// </summary>
		/// <remarks>
		/// more info here: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/debug/base/pe_file_header.asp
		/// </remarks>
		[Flags]
		public enum COFFCharacteristics : ushort
		{
			IMAGE_FILE_RELOCS_STRIPPED			= 0x0001,	// Relocation info stripped from file.
			IMAGE_FILE_EXECUTABLE_IMAGE			= 0x0002,	// File is executable  (i.e. no unresolved externel references).
			IMAGE_FILE_LINE_NUMS_STRIPPED		= 0x0004,	// Line nunbers stripped from file.
			IMAGE_FILE_LOCAL_SYMS_STRIPPED		= 0x0008,	// Local symbols stripped from file.
			IMAGE_FILE_AGGRESSIVE_WS_TRIM		= 0x0010,	// Agressively trim working set
			IMAGE_FILE_LARGE_ADDRESS_AWARE		= 0x0020,	// App can handle >2gb addresses
			IMAGE_FILE_BYTES_REVERSED_LO		= 0x0080,	// Bytes of machine word are reversed.
			IMAGE_FILE_32BIT_MACHINE			= 0x0100,	// 32 bit word machine.
			IMAGE_FILE_DEBUG_STRIPPED			= 0x0200,	// Debugging info stripped from file in .DBG file
			IMAGE_FILE_REMOVABLE_RUN_FROM_SWAP	= 0x0400,	// If Image is on removable media, copy and run from the swap file.
			IMAGE_FILE_NET_RUN_FROM_SWAP		= 0x0800,	// If Image is on Net, copy and run from the swap file.
			IMAGE_FILE_SYSTEM					= 0x1000,	// System File.
			IMAGE_FILE_DLL						= 0x2000,	// File is a DLL. <- this must me unset
			IMAGE_FILE_UP_SYSTEM_ONLY			= 0x4000,	// File should only be run on a UP machine
			IMAGE_FILE_BYTES_REVERSED_HI			= 0x8000	// Bytes of machine word are reversed.
		}
		#endregion
		#region [ DLL Characteristics ]
		/// <summary>
		/// A 16-bit flag that hold additional info about DLL.
		/// </summary>
		/// <remarks>
		/// more info here: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/debug/base/windows_nt_optional_header_values.asp
		/// </remarks>
		[Flags]
		public enum DLLCharacteristics : ushort
		{
			IMAGE_DLL_CHARACTERISTICS_DYNAMIC_BASE		= 0x0040,	// DLL can be relocated at load time.
			IMAGE_DLL_CHARACTERISTICS_FORCE_INTEGRITY	= 0x0080,	// Code Integrity checks are forced.
			IMAGE_DLL_CHARACTERISTICS_NX_COMPAT			= 0x0100,	// Image is NX compatible.
			IMAGE_DLLCHARACTERISTICS_NO_ISOLATION		= 0x0200,	// Image understands isolation and doesn't want it
			IMAGE_DLLCHARACTERISTICS_NO_SEH				= 0x0400,	// Image does not use SEH.  No SE handler may reside in this image.
			IMAGE_DLLCHARACTERISTICS_NO_BIND			= 0x0800,	// Do not bind this image.
			IMAGE_DLLCHARACTERISTICS_WDM_DRIVER			= 0x2000,	// Driver uses WDM model.
			IMAGE_DLLCHARACTERISTICS_TERMINAL_SERVER_AWARE = 0x8000	// Terminal Server aware.
		}
		#endregion
		#region [ MachineType ]
		/// <summary>
		/// A enum with possible machine types, taken from winnt.h header file.
		/// </summary>
		public enum MachineType : ushort
		{
			// from winnt.h
			IMAGE_FILE_MACHINE_UNKNOWN		= 0,
			IMAGE_FILE_MACHINE_AM33			= 0x1d3,
			IMAGE_FILE_MACHINE_AMD64		= 0x8664,
			IMAGE_FILE_MACHINE_ARM			= 0x1c0,
			IMAGE_FILE_MACHINE_ARMV7		= 0x1c4,
			IMAGE_FILE_MACHINE_EBC			= 0xebc,
			IMAGE_FILE_MACHINE_I386			= 0x14c,
			IMAGE_FILE_MACHINE_IA64			= 0x200,
			IMAGE_FILE_MACHINE_M32R			= 0x9041,
			IMAGE_FILE_MACHINE_MIPS16		= 0x266,
			IMAGE_FILE_MACHINE_MIPSFPU		= 0x366,
			IMAGE_FILE_MACHINE_MIPSFPU16	= 0x466,
			IMAGE_FILE_MACHINE_POWERPC		= 0x1f0,
			IMAGE_FILE_MACHINE_POWERPCFP	= 0x1f1,
			IMAGE_FILE_MACHINE_R4000		= 0x166,
			IMAGE_FILE_MACHINE_SH3			= 0x1a2,
			IMAGE_FILE_MACHINE_SH3DSP		= 0x1a3,
			IMAGE_FILE_MACHINE_SH4			= 0x1a6,
			IMAGE_FILE_MACHINE_SH5			= 0x1a8,
			IMAGE_FILE_MACHINE_THUMB		= 0x1c2,
			IMAGE_FILE_MACHINE_WCEMIPSV2	= 0x169
		}
		#endregion
		#region [ WindowsSubsystem ]
		/// <summary>
		/// A enum with possible windows subsystems, taken from winnt.h header file.
		/// </summary>
		public enum WindowsSubsystem : ushort
		{
			IMAGE_SUBSYSTEM_UNKNOWN = 0,            // Unknown subsystem.
			IMAGE_SUBSYSTEM_NATIVE  = 1,            // Image doesn't require a subsystem.
			IMAGE_SUBSYSTEM_WINDOWS_GUI = 2,        // Image runs in the Windows GUI subsystem.
			IMAGE_SUBSYSTEM_WINDOWS_CUI = 3,        // Image runs in the Windows character subsystem.
			IMAGE_SUBSYSTEM_POSIX_CUI = 7,          // image runs in the Posix character subsystem.
			IMAGE_SUBSYSTEM_WINDOWS_CE_GUI = 9,     // image runs in the Windows CE subsystem.
			IMAGE_SUBSYSTEM_EFI_APPLICATION = 10,
			IMAGE_SUBSYSTEM_EFI_BOOT_SERVICE_DRIVER = 11,
			IMAGE_SUBSYSTEM_EFI_RUNTIME_DRIVER = 12,
			IMAGE_SUBSYSTEM_EFI_ROM = 13,
			IMAGE_SUBSYSTEM_XBOX = 14
		}
		#endregion
		#region [ PEHeaderBase struct ]
		/// <summary>
		/// A simple structure defining first 24 bytes of PE header.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct PEHeaderBase
		{
			/// <summary>
			/// Pack=1 keeps the marshalled size equal to the on-disk layout, starting at the PE
			/// signature: 4+2+2+4+4+4+2+2 = 24 bytes. The enum fields are ushort-based, so each
			/// fills exactly its 2-byte field.
			/// </summary>
			public Int32				Signature;
			public MachineType			Machine;
			public UInt16				NumberOfSections;		// total number of sections present in the PE
			public UInt32				TimeDateStamp;
			public UInt32				PointerToSymbolTable;
			public UInt32				NumberOfSymbols;
			public UInt16				SizeOfOptionalHeader;
            public COFFCharacteristics	Characteristics;		// COFFCharacteristics
		}
		#endregion
		#region [ OptionalHeaderStandard struct ]
		/// <summary>
		/// A simple structure defining first 28 bytes of Variable header - standard fields.
		/// </summary>
		/// <remarks>
		/// more info here: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/debug/base/optional_header_standard_fields_image_only.asp
		/// </remarks>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct OptionalHeaderStandard
		{
			/// <summary>
			/// Laid out as 2+1+1+5*4 = 24 bytes. PE32 files follow it with a 4-byte BaseOfData that
			/// PE32+ files lack, so that field is read separately.
			/// </summary>
			public UInt16				Magic;
			public Byte					MajorLinkerVersion;
			public Byte					MinorLinkerVersion;
			public UInt32				SizeOfCode;
			public UInt32				SizeOfInitializedData;
			public UInt32				SizeOfUninitializedData;
			public UInt32				AddressOfEntryPoint;
			public UInt32				BaseOfCode;
		}
		#endregion
		#region [ PE32OptionalHeaderWindowsSpecific struct ]
		/// <summary>
		/// A simple structure defining last 68 bytes of Variable header - Windows spesific fields.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct PE32OptionalHeaderWindowsSpecific
		{
			/// <summary>
			/// Adds up to 4*3 + 2*6 + 4*4 + 2*2 + 4*6 = 68 bytes in the PE32 layout. PE32+ widens
			/// ImageBase and the stack and heap sizes to 64 bits, so this struct only fits PE32.
			/// </summary>
			public UInt32				ImageBase;
			public UInt32				SectionAlignment;
			public UInt32				FileAlignment;
			public UInt16				MajorOperatingSystemVersion;
			public UInt16				MinorOperatingSystemVersion;
			public UInt16				MajorImageVersion;
			public UInt16				MinorImageVersion;
			public UInt16				MajorSubsystemVersion;
			public UInt16				MinorSubsystemVersion;
			public UInt32				Win32VersionValue;
			public UInt32				SizeOfImage;
			public UInt32				SizeOfHeaders;
			public UInt32				CheckSum;
			public WindowsSubsystem		Subsystem;
			public DLLCharacteristics	DllCharacteristics;
			public UInt32				SizeOfStackReserve;
			public UInt32				SizeOfStackCommit;
			public UInt32				SizeOfHeapReserve;
			public UInt32				SizeOfHeapCommit;
			public UInt32				LoaderFlags;
			public UInt32				NumberOfRvaAndSizes;
		}
		#endregion
		#region [ PEHeader class ]
		/// <summary>
		/// deserialized header of PE file.
		/// </summary>
		public class PEHeader
		{
			public PEHeaderBase Header
			{
				get;
				private set;
			}
			public OptionalHeaderStandard? OptionalHeaderStandard
			{
				get;
				private set;
			}
			public PE32OptionalHeaderWindowsSpecific? PE32OptionalHeaderWindowsSpecific
			{
				get;
				private set;
			}
			public bool IsPE32Plus
			{
				// False when the file has no optional header.
				get { return OptionalHeaderStandard.HasValue && OptionalHeaderStandard.Value.Magic == PE32PlusExecutableMagic; }
			}

			// ctor
			public PEHeader( BinaryReader br )
			{
				ReadFromReader( br );
			}

			// another ctor that creates the binary reader on its own
			public PEHeader( string peImagePath )
			{
				// read the data
				BinaryReader br = PEImageHelper.SeekToPEHeader( peImagePath );

				// initialize some values
				ReadFromReader( br );

				// get rid of the reader
				br.Close();
			}

			// actual worker of constructor
			private void ReadFromReader( BinaryReader br )
			{
				// read the 24 byte header
				Header = PEImageHelper.ReadStruct<PEHeaderBase>( br );

				// read extended fields if needed
				if ( Header.SizeOfOptionalHeader > 0 )
				{
					// The reader sits right after the 24-byte base header, at the start of the
					// optional header.
					OptionalHeaderStandard = PEImageHelper.ReadStruct<OptionalHeaderStandard>( br );
					// Only PE32 gets its Windows-specific fields parsed. For PE32+ and any other
					// magic, PE32OptionalHeaderWindowsSpecific stays null.
					if ( OptionalHeaderStandard.Value.Magic == PE32ExecutableMagic )
					{
						br.ReadUInt32();	// skip BaseOfData (PE32 only)
						PE32OptionalHeaderWindowsSpecific = PEImageHelper.ReadStruct<PE32OptionalHeaderWindowsSpecific>( br );
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// e_lfanew is the 4-byte file offset of the PE signature, stored at 0x3c in the DOS
		/// header.
		/// </summary>
		private const int e_lfanew_offset = 0x3c;	// this is fixed size in all PE headers

		public const UInt16 PE32ExecutableMagic			= 0x10b;
		public const UInt16 PE32ROMImageMagic			= 0x107;
        public const UInt16 PE32PlusExecutableMagic		= 0x20b;

		/// <summary>
		/// patch DLL file, so it will become executable file. only managed assemblies are supported.
		/// </summary>
		/// <param name="filePath">path to assembly in filesystem</param>
		/// <returns>true if assembly was patched and now it can run directly as executable file. false if it was already exe or was just not a valid DLL.</returns>
		public static bool PatchDllToExe( string filePath )
        {
			// Opened read-write because the characteristics word is patched in place.
			using ( FileStream fs = File.Open( filePath, FileMode.Open, FileAccess.ReadWrite ) )
			{
				// set UP the binary reader
				BinaryReader br = new BinaryReader( fs );

				// Read the offset to PE stuff.
				fs.Seek( e_lfanew_offset, SeekOrigin.Begin );
				// After the 4-byte signature, skipping 0x12 = 18 bytes (Machine 2,
				// NumberOfSections 2, TimeDateStamp 4, PointerToSymbolTable 4, NumberOfSymbols 4,
				// SizeOfOptionalHeader 2) lands on Characteristics.
				uint lfanew_offset = br.ReadUInt32();
				// Go to the PE Stuff
				fs.Seek( (long)lfanew_offset, SeekOrigin.Begin );
				// Read off the signature, should be 0x4550
				UInt32 signature = br.ReadUInt32();
				// check if this is valid PE file
				if ( signature != 0x4550 ) throw new InvalidDataException( "Not a PE!" );

				// Skip the COFF Filler, Machine type, number of Sections, and 12 bytes of junk.
				fs.Seek( 0x12, SeekOrigin.Current );
				// Now we are at the Characteristics word.  Let's verify that it has the 0x2000 bit set (indiciating a DLL)
				COFFCharacteristics characteristics = (COFFCharacteristics)br.ReadUInt16();

				// read the info and chech if this is actually a dll file and not already exe
				if ( !characteristics.HasFlag( COFFCharacteristics.IMAGE_FILE_DLL ) ) return false;

				// strip of the 0x2000 bit (IMAGE_FILE_DLL) to make it an EXE
				COFFCharacteristics newCharacteristics = characteristics & ~COFFCharacteristics.IMAGE_FILE_DLL;

				// write the new characteristics to file
				fs.Seek( -2, SeekOrigin.Current );
				// Seek(-2) stepped back over the word just read, so it is overwritten in place.
				// BitConverter writes in host byte order, which matches the little-endian PE field
				// on little-endian hosts.
				fs.Write( BitConverter.GetBytes( (ushort)newCharacteristics ), 0, 2 );

				// done!
				return true;
			}
        }

		/// <summary>
		/// checks if .NET assembly should be AnyCPU and if not it sets it as such
		/// </summary>
		/// <param name="filePath">path to the file we want to check</param>
		/// <returns>true if patching was performed and now it is AnyCPU. false if no patching was needed and it is already AnyCPU</returns>
		public static bool PatchProcessAnyCpuValue( string filePath, bool isAnyCpu )
        {
			// Only bit 0x2 of the CLI header flags is rewritten. Returns false without writing
			// when the bit already matches the request. Throws InvalidDataException when the file
			// is not PE, has no CLI header, or lacks ILONLY.
			using ( FileStream fs = File.Open( filePath, FileMode.Open, FileAccess.ReadWrite ) )
			{
				// set UP the binary reader
				BinaryReader br = new BinaryReader( fs );

				// Read the offset to PE stuff.
				fs.Seek( e_lfanew_offset, SeekOrigin.Begin );

				// read the PE offset and go there
				UInt32 PELocation = br.ReadUInt32();
				fs.Seek( (long)PELocation, SeekOrigin.Begin );

				// Read off the signature, should be 0x4550 'PE\0\0'
				UInt32 signature = br.ReadUInt32();
				// check if this is valid PE file
				if ( signature != 0x4550 ) throw new InvalidDataException( "Not a PE!" );

				// read other basic Assembly info
				fs.Seek( 2, SeekOrigin.Current );	// skip machine type
				// Reads run back to back from the signature: 4, then 2 skipped, 2 here, 12
				// skipped, 2, and 2 skipped. That leaves the stream at PELocation + 24, on the
				// optional header magic.
				UInt16 NumberOfSections				= br.ReadUInt16();
				fs.Seek( 4+4+4, SeekOrigin.Current );	// skip time stamp and symbol table values

				// read the section size
				UInt16 SizeOfOptionalHeader			= br.ReadUInt16();

				fs.Seek( 2, SeekOrigin.Current );	// skip char values

				// read optional header magic
				UInt16 magic = br.ReadUInt16();

				// go to CLI headers (at 232, or 248 for PE32+)
				fs.Position = PELocation + ( magic == PE32PlusExecutableMagic ? 248 : 232 );

				// load CLI header location
				UInt32 virtualCliHeaderAddress = br.ReadUInt32();
				// The CLI header is data directory index 14, with 8 bytes per entry. For PE32 it
				// sits at 24 + 96 + 14*8 = 232, for PE32+ at 24 + 112 + 14*8 = 248. Its RVA is
				// zero when the image has no CLI header.
				if ( virtualCliHeaderAddress == 0 ) throw new InvalidDataException( "CLI header missing!" );

				// detect CLI header location
				uint sectionHeadersLocation = PELocation + 24 + (uint)SizeOfOptionalHeader;
				// Zero serves as "not found": offset 0 holds the DOS header, so no CLI header can
				// map there.
				uint cliHeaderLocation = 0;
				// Section headers follow the optional header and are 40 bytes each: VirtualSize at
				// +8, VirtualAddress at +12, SizeOfRawData at +16, PointerToRawData at +20.
				for ( int i = 0; i < NumberOfSections; i++ )
				{
					// every section has 40 bytes structure
					fs.Position = sectionHeadersLocation + ( i * 40 ) + 8;

					// get the info about file section mapping
					UInt32 virtualSize = br.ReadUInt32();
					UInt32 virtualOffset = br.ReadUInt32();
					fs.Seek( 4, SeekOrigin.Current );	// skip rawSize
					UInt32 rawDataOffset = br.ReadUInt32();

					// if cli header points inside this portion - we found IT and we map it
					if ( virtualCliHeaderAddress >= virtualOffset && virtualCliHeaderAddress < ( virtualOffset + virtualSize ) )
					{
						// Maps the RVA to a file offset, e.g. RVA 0x2008 in a section at 0x2000
						// stored from file offset 0x200 gives 0x208.
						cliHeaderLocation = virtualCliHeaderAddress - virtualOffset + rawDataOffset;
						break;
					}
				}
				if ( cliHeaderLocation == 0 ) throw new InvalidDataException( "CLI header not found!" );

                // move to data flags location
                fs.Position = cliHeaderLocation + 16;
				// Flags sits at +16 in the CLI header, after cb (4), runtime version (2+2) and the
				// metadata directory (8). Bit 0x1 is ILONLY, bit 0x2 is 32BITREQUIRED.
				UInt32 DataFlags = br.ReadUInt32();

				// all .net exe's must have ILONLY mask (actually all .net assemblies must have it!)
				if ( ( DataFlags & 0x00000001 ) == 0 ) throw new InvalidDataException( "File is not ILONLY" );

				// patch the flags
				if ( isAnyCpu )
				{
					// AnyCPU means 32BITREQUIRED is clear; nothing is written when it already is.
					if ( ( DataFlags & 0x00000002 ) == 0 ) return false;
					DataFlags &= ~0x00000002u;
				}
				else
				{
					if ( ( DataFlags & 0x00000002 ) == 0x00000002 ) return false;
					DataFlags |= 0x00000002;
				}

				// write the info back to the file
				fs.Seek( -4, SeekOrigin.Current );
				// Seek(-4) stepped back over the flags just read, so they are overwritten in
				// place.
				fs.Write( BitConverter.GetBytes( DataFlags ), 0, 4 );

				// patch done!
				return true;
			}
		}

		/// <summary>
		/// finds PE header and opens stream at start of this header
		/// </summary>
		public static BinaryReader SeekToPEHeader( string dllPath )
        {
			// The caller owns the returned reader; closing it also closes this stream.
			FileStream fs = new FileStream( dllPath, FileMode.Open, FileAccess.Read );
			BinaryReader br = new BinaryReader( fs );

			// Read the offset to PE stuff.
			fs.Seek( e_lfanew_offset, SeekOrigin.Begin );
			Int32 lfanew_offset = br.ReadInt32();
			// Go to the PE Stuff
			fs.Seek( lfanew_offset, SeekOrigin.Begin );
			// Read off the signature, should be 0x4550
			UInt32 signature = br.ReadUInt32();
			// check if this is valid PE file
			if ( signature != 0x4550 ) throw new BadImageFormatException( "Can't find PE header", dllPath );

			// done
			fs.Seek( lfanew_offset, SeekOrigin.Begin );
			// Left on the signature, not after it, so ReadStruct<PEHeaderBase> reads the Signature
			// field first.
			return br;
        }

		/// <summary>
		/// detects architecture of dll by checking its numeric code and returning matching enum constant
		/// </summary>
		public static MachineType GetDllMachineType( string dllPath )
        {
			var br = SeekToPEHeader( dllPath );
			PEHeaderBase header = ReadStruct<PEHeaderBase>( br );
			br.Close();
			return header.Machine;
		}

		/// <summary>
		/// reads a struct from given binary reader
		/// </summary>
		private static T ReadStruct<T>( BinaryReader br ) where T : struct
        {
			// With Pack=1 the marshalled size equals the on-disk size. A short read throws rather
			// than marshal a partly filled buffer.
			byte[] bytes = new byte[ Marshal.SizeOf( typeof( T ) ) ];
			if ( br.Read( bytes, 0, bytes.Length ) != bytes.Length ) throw new BadImageFormatException( "Unexpected end of file." );

			// pin the structure in memory so we can call custom marshaller
			GCHandle pinnedBytes = GCHandle.Alloc( bytes, GCHandleType.Pinned );
			// Pinning keeps the array still while PtrToStructure copies from its address; the
			// finally unpins even if marshalling throws.
			try
			{
				// deserialize this structure
				return (T)Marshal.PtrToStructure( pinnedBytes.AddrOfPinnedObject(), typeof( T ) );
			}
			finally
			{
				// unpin memory
				pinnedBytes.Free();
			}
        }
	}
}
