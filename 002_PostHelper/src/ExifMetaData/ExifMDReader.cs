/*
 * Parses a JPEG file once, in the constructor, to collect its EXIF tags, then decodes them on
 * demand through read-only properties. The constructor walks the JPEG segments to the APP1 block
 * and reads the TIFF header to learn the byte order. It then loads IFD entries into the ifdItems
 * table keyed by tag id, following the IFD chain until the Exif sub-IFD is found, and for
 * recognised makers also loads the maker-note IFD into makerNotes. Each property looks up one or
 * more tags, often trying standard and maker-note tags in a set order, and converts the raw bytes
 * with the endian-aware Get* helpers. Getters that meet inconsistent values set the shared
 * exifCorrupted flag, which GetSummary and GetMainSummary report only after they have read every
 * property.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Drawing;
namespace ExifMetaData
{
	/// <summary>
	/// Class to read EXIF (EXchangeable Image File format) data stored with JPG images.
	/// Detailed EXIF specifications are at http://www.exif.org/Exif2-2.PDF
	/// </summary>
	public class ExifMDReader
	{
		/// <summary>
		/// One decoded IFD entry. Data holds the value bytes in file order: the four inline bytes
		/// when the value fits in the entry, otherwise the fetched bytes. IsBigEndian tells the
		/// Get* helpers how to read them. For the maker-note tag, Data instead holds an absolute
		/// file offset in the platform's own byte order.
		/// </summary>
		private class IfdItem
		{
			public ushort Id;
			public ExifType Type;
			public bool IsBigEndian;
			public byte[] Data;
		}
		/// <summary>
		/// TIFF field types. GetIfdItems derives a byte length from the count and one of these
		/// types. Any other type gets length zero, so its value is kept as the four inline bytes.
		/// </summary>
		private enum ExifType:ushort
		{
			Byte=0x0001,
			ASCII=0x0002,
			Short=0x0003,
			Long=0x0004,
			Rational=0x0005,
			Undefined=0x0007,
			SLong=0x0009,
			SRational=0x000A
		}
		/// <summary>
		/// Tag ids looked up in ifdItems. IFD0 and the Exif sub-IFD share one table, so an id found
		/// in both keeps the entry that was read last.
		/// </summary>
		private enum ExifId:ushort
		{
			Description=0x010E,
			EquipmentMake=0x010F,
			CameraModel=0x0110,
			Orientation=0x0112,
			CreationSoftware=0x0131,
			DatePictureModified=0x0132,
			ExposureTime=0x829A,
			FNumber=0x829D,
			ExifOffset=0x8769,
			ExposureProgram=0x8822,
			ISOSpeed=0x8827,
			DatePictureTaken=0x9003,
			ShutterSpeedValue=0x9201,
			ApertureValue=0x9202,
			BrightnessValue=0x9203,
			ExposureCompensation=0x9204,
			SubjectDistance=0x9206,
			MeteringMode=0x9207,
			LightSource=0x9208,
			FlashMode=0x9209,
			FocalLength=0x920A,
			MakerNote=0x927C,
			CopyRight=0x9298,
			Title=0x9C9B,
			Comments=0x9C9C,
			Author=0x9C9D,
			Keywords=0x9C9E,
			Subject=0x9C9F,
			ColorSpace=0xA001,
			ImageWidth=0xA002,
			ImageHeight=0xA003,
			WhiteBalance=0xA403,
			ExposureMode=0xA402,
			DigitalZoomRatio=0xA404,
			FocalLengthIn35mm=0xA405,
			Contrast=0xA408,
			Saturation=0xA409,
			Sharpness=0xA40A
		}
		/// <summary>
		/// Tag ids looked up in makerNotes when Manufacturer is Canon. The CameraSettings entries
		/// are arrays of 16-bit values, read through the offset enums below.
		/// </summary>
		private enum MakerNoteIdCanon:ushort
		{
			CameraSettings1=0x0001,
			CameraSettings2=0x0004,
			ImageType=0x0006,
			FirmwareVersion=0x0007,
			ImageNumber=0x0008,
			OwnerName=0x0009,
			SerialNumber=0x000C,
			CustomFunctions=0x000F
		}
		/// <summary>
		/// These are byte offsets, not element indices, into the CameraSettings1 array. Each 16-bit
		/// value sits at an even offset, so FocusMode=14 reads the value at zero-based index 7.
		/// </summary>
		private enum CanonCameraSettings1Offsets:int
		{
			Length=0,
			MacroMode=2,
			SelfTimer=4,
			Quality=6,
			FlashMode=8,
			DriveMode=10,
			FocusMode=14,
			ImageSize=20,
			EasyShootingMode=22,
			DigitalZoom=24,
			Contrast=26,
			Saturation=28,
			Sharpness=30,
			ISOSpeed=32,
			MeteringMode=34,
			FocusType=36,
			AutoFocusPoint=38,
			ExposureMode=40,
			FocalLengthMax=46,
			FocalLengthMin=48,
			FocalUnitsPerMm=50,
			FlashActivity=56,
			FlashDetails=58,
			FocusMode2=64
		}
		/// <summary>
		/// Byte offsets into the CameraSettings2 array of 16-bit values, used the same way as the
		/// offsets above.
		/// </summary>
		private enum CanonCameraSettings2Offsets:int
		{
			Length=0,
			WhiteBalance=14,
			SequenceNumber=18,
			AFPointUsed=28,
			FlashBias=30,
			SubjectDistance=38
		}
		/// <summary>
		/// Records which maker-note layout GetMakerNotes found. It is set only in the Nikon branch,
		/// and the getters only tell Nikon1 apart from the rest, so Nikon2 and Nikon3 share one tag
		/// set.
		/// </summary>
		private enum MakerNoteType
		{
			Unknown=0,
			Nikon1=1,
			Nikon2=2,
			Nikon3=3,
		}
		/// <summary>
		/// Tag ids used only when makerNoteType is Nikon1. Some ids overlap MakerNoteIdNikon with
		/// other meanings, so the layout must be checked before any lookup.
		/// </summary>
		private enum MakerNoteIdNikon1:ushort
		{
			Quality=0x0003,
			ColorMode=0x0004,
			ImageAdjustment=0x0005,	//sharpness+colormode+tonecompensation
			ISOSpeed=0x0006,
			WhiteBalance=0x0007,	//preset
			DigitalZoomRatio=0x000A,
			Converter=0x000B,	//aux lens
		}
		/// <summary>
		/// Tag ids used for every Nikon layout other than Nikon1.
		/// </summary>
		private enum MakerNoteIdNikon:ushort
		{
			MakerNoteVersion=0x0001,
			ISOSpeed=0x0002,
			ColorMode=0x0003,
			Quality=0x0004,
			WhiteBalance=0x0005,
			Sharpening=0x0006,
			FocusMode=0x0007,
			FlashSetting=0x0008,
			AutoFlashMode=0x0009,
			WhiteBalanceBias=0x000B,
			FlashCompensation=0x0012,
			ISOSpeedRequested=0x0013,
			CornerCoordinates=0x0016,
			FlashBracketCompensation=0x0018,
			AEBracketCompensation=0x0019,
			ToneCompensation=0x0081,
			AuxiliaryLens=0x0082,
			LensType=0x0083,
			LensAttached=0x0084,
			ManualFocusDistance=0x0085,
			DigitalZoomRatio=0x0086,
			FlashUsed=0x0087,
			AutoFocusArea=0x0088,
			BracketingAndShootingMode=0x0089,
			ColorSpace=0x008D,
			ShutterReleases=0x00A7
		}
		/// <summary>
		/// Tag ids looked up in makerNotes when Manufacturer is Olympus.
		/// </summary>
		private enum MakerNoteIdOlympus:ushort
		{
			MakerNoteVersion=0x0000,
			CameraSettings1=0x0001,
			CameraSettings2=0x0003,
			ColorMode=0x0101,
			Quality1=0x0102,
			Quality2=0x0103,
			SpecialMode=0x0200,
			JpegQuality=0x0201,
			Macro=0x0202,
			DigitalZoomRatio=0x0204,
			FirmwareVersion=0x0207,
			CameraID=0x0209,
			FlashMode=0x1004,
			Bracket=0x1006,
			FocusMode=0x100B,
			FocusDistance=0x100C,
			Zoom=0x100D,
			MacroFocus=0x100E,
			Sharpness=0x100F,
			WhiteBalance=0x1015,
			SerialNumber=0x101A,
			FlashBias=0x1023,
			Contrast=0x1029,
			SharpnessFactor=0x102A
		}
		/// <summary>
		/// The Manufacturer property only ever assigns Canon, Nikon or Olympus; the other values
		/// are never set in this class.
		/// </summary>
		private enum EquipmentManufacturer
		{
			Unknown=0,
			Canon=1,
			Fujifilm=2,
			KonicaMinolta=3,
			Nikon=4,
			Olympus=5,
			Pentax=6,
			Sony=7
		}

		/// <summary>
		/// Stays Unknown unless GetMakerNotes runs its Nikon branch.
		/// </summary>
		private MakerNoteType makerNoteType;
		/// <summary>
		/// Cache behind the Manufacturer property; Unknown means either not yet resolved or not
		/// recognised.
		/// </summary>
		private EquipmentManufacturer manufacturer;
		/// <summary>
		/// Maps a tag id, stored as a boxed ushort, to its IfdItem. Lookups must cast to ushort,
		/// because a boxed int key never matches a boxed ushort key.
		/// </summary>
		private Hashtable ifdItems=new Hashtable();
		/// <summary>
		/// Maker-note entries, keyed the same way as ifdItems. The table stays empty when the maker
		/// is not recognised or the maker-note tag is absent.
		/// </summary>
		private Hashtable makerNotes=new Hashtable();
		/// <summary>
		/// Set by GetIfdItems when an entry points outside the file, and by getters that meet
		/// inconsistent values. It is never cleared.
		/// </summary>
		private bool exifCorrupted;

		/// <summary>
		/// Throws IOException when the file does not start like a JPEG, when a marker is malformed,
		/// when the TIFF header is unrecognised, or when a read comes up short. It returns quietly,
		/// with empty tables, when image data begins before any APP1 block or when APP1 lacks the
		/// Exif identifier.
		/// </summary>
		public ExifMDReader(string filePath)
		{
			using(FileStream fs=new FileStream(filePath,FileMode.Open,FileAccess.Read,FileShare.Read))
			{
				// JPEG segment lengths are always big-endian, whatever the EXIF byte order, so
				// this starts true and only changes once the TIFF header is read.
				bool isBigEndian=true;
				byte[] transitBuffer=new byte[8];
				ReadBytes(fs,transitBuffer,2);
				// 0xFF 0xD8 is the JPEG start-of-image marker.
				if(transitBuffer[0]!=0xFF || transitBuffer[1]!=0xD8) throw new IOException("Unknown file format.");
				ReadBytes(fs,transitBuffer,2);
				if(transitBuffer[0]!=0xFF) throw new IOException("Unknown file format.");
				// Each pass skips one whole segment. Its two-byte length counts itself, so seeking
				// length-2 from just after the length lands on the next marker.
				while(transitBuffer[1]!=0xe1)	//search for 0xe1 marker
				{
					ReadBytes(fs,transitBuffer,2);
					ushort blockSize=GetUInt16(transitBuffer,0,isBigEndian);
					fs.Seek(blockSize-2,SeekOrigin.Current);
					ReadBytes(fs,transitBuffer,2);
					if(transitBuffer[0]!=0xFF) throw new IOException("Unknown file format.");
					// Returning here leaves ifdItems empty, so every property reports its empty
					// value: null, NaN, 0 or MinValue.
					if(transitBuffer[1]==0xda) return;	//0xda is start of picture data marker
				}
				ReadBytes(fs,transitBuffer,2);
				ushort len=GetUInt16(transitBuffer,0,isBigEndian);	//0xe1 length
				// Six bytes are read, the identifier plus its padding byte, but only the first
				// five are compared.
				ReadBytes(fs,transitBuffer,6);
				if(Encoding.ASCII.GetString(transitBuffer,0,5)!="Exif\0") return;
				// All IFD offsets inside the block are relative to this position, the start of the
				// TIFF header.
				uint tiffOffset=(uint)fs.Position;

				ReadBytes(fs,transitBuffer,4);
				// "II" marks little-endian and "MM" big-endian TIFF data. Everything read from
				// here on uses this order.
				if(transitBuffer[0]==0x49 && transitBuffer[1]==0x49) isBigEndian=false;
				else if(transitBuffer[0]==0x4D && transitBuffer[1]==0x4D) isBigEndian=true;
				else throw new IOException("Unknown file format.");
				if(GetUInt16(transitBuffer,2,isBigEndian)!=0x2A)	//sanity check
					throw new IOException("Unknown file format.");
				ReadBytes(fs,transitBuffer,4);
				// This is the offset of IFD0 from the start of the TIFF header. Eight header bytes
				// are already consumed, so subtracting 8 turns it into a seek from the current
				// position; the common value 8 means no seek at all.
				uint offset=GetUInt32(transitBuffer,0,isBigEndian);
				offset-=8;
				if(offset>0) fs.Seek(offset,SeekOrigin.Current);
				//now we are at IFD0 (1st IFD)
				while(true)
				{
					// Loads one IFD into ifdItems and leaves the stream just after its next-IFD
					// pointer.
					uint nextIfdOffset=GetIfdItems(fs,tiffOffset,ifdItems,isBigEndian);
					// The Exif pointer tag holds the sub-IFD offset inline, relative to
					// tiffOffset.
					IfdItem item=(IfdItem)ifdItems[(ushort)ExifId.ExifOffset];
					if(item!=null)
					{
						uint num=GetUInt32(item,0);
						fs.Seek(num+tiffOffset,SeekOrigin.Begin);
						GetIfdItems(fs,tiffOffset,ifdItems,isBigEndian);
						// This must run after both IFDs are loaded, because it needs the
						// maker-note entry and, through Manufacturer, the make tag from ifdItems.
						GetMakerNotes(fs,tiffOffset,makerNotes,ifdItems,isBigEndian);
						break;
					}
					// A zero next-IFD offset ends the chain. Without an Exif pointer, only the IFD
					// tags already read are available.
					if(nextIfdOffset==0) return;
					//go to next IFD
					fs.Seek(tiffOffset+nextIfdOffset,SeekOrigin.Begin);
				}
			}
		}

		#region ExifMetaData
		/// <summary>
		/// Resolves the maker by prefix match on the upper-cased make string, so "nikon" in any
		/// case maps to Nikon. Recognised makers are cached. A missing or unrecognised make stays
		/// Unknown and is re-checked on every access.
		/// </summary>
		private EquipmentManufacturer Manufacturer
		{
			get
			{
				if(manufacturer==EquipmentManufacturer.Unknown)
				{
					IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.EquipmentMake];
					if(iitem!=null)
					{
						string make=GetString(iitem,false);
						if(make!=null)
						{
							make=make.ToUpper();
							if(make.StartsWith("CANON")) manufacturer=EquipmentManufacturer.Canon;
							else if(make.StartsWith("NIKON")) manufacturer=EquipmentManufacturer.Nikon;
							else if(make.StartsWith("OLYMPUS")) manufacturer=EquipmentManufacturer.Olympus;
						}
					}
				}
				return manufacturer;
			}
		}
		public string EquipmentMake	//Manufacturer
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.EquipmentMake];
				if(iitem!=null) return GetString(iitem,false);
				return null;
			}
		}
		public string CameraModel
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.CameraModel];
				if(iitem!=null) return GetString(iitem,false);
				return null;
			}
		}
		/// <summary>
		/// Only the Canon and Olympus maker notes are searched; every other maker gives null.
		/// </summary>
		public string FirmwareVersion
		{
			get
			{
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						IfdItem iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.FirmwareVersion];
						if(iitem!=null) return GetString(iitem,false);
						break;
					case EquipmentManufacturer.Olympus:
						iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdOlympus.FirmwareVersion];
						if(iitem!=null) return GetString(iitem,false);
						break;
				}
				return null;
			}
		}
		public string OwnerName
		{
			get
			{
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						IfdItem iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.OwnerName];
						if(iitem!=null) return GetString(iitem,false);
						break;
				}
				return null;
			}
		}
		public string CreationSoftware
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.CreationSoftware];
				if(iitem!=null) return GetString(iitem,false);
				return null;
			}
		}
		/// <summary>
		/// Author, Title, Keywords, Subject and Comments are read with the wide-character flag, so
		/// they are decoded as UTF-16 little-endian rather than ASCII.
		/// </summary>
		public string Author
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Author];
				if(iitem!=null) return GetString(iitem,true);
				return null;
			}
		}
		public string Title
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Title];
				if(iitem!=null) return GetString(iitem,true);
				return null;
			}
		}
		public string Keywords
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Keywords];
				if(iitem!=null) return GetString(iitem,true);
				return null;
			}
		}
		public string Subject
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Subject];
				if(iitem!=null) return GetString(iitem,true);
				return null;
			}
		}
		public string Description
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Description];
				if(iitem!=null) return GetString(iitem,false);
				return null;
			}
		}
		public string Comments
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Comments];
				if(iitem!=null) return GetString(iitem,true);
				return null;
			}
		}
		/// <summary>
		/// Expects the text layout YYYY:MM:DD HH:MM:SS and takes each field from fixed positions 0,
		/// 5, 8, 11, 14 and 17. A null or short string, non-digits or an out-of-range field all
		/// land in the catch. That path flags the data as corrupted and returns DateTime.MinValue,
		/// which SummaryAppend then drops.
		/// </summary>
		public DateTime DatePictureTaken
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.DatePictureTaken];
				if(iitem!=null)
				{
					string s=GetString(iitem,false);
					try
					{
						return new DateTime(Convert.ToInt32(s.Substring(0,4)),
							Convert.ToInt32(s.Substring(5,2)),
							Convert.ToInt32(s.Substring(8,2)),
							Convert.ToInt32(s.Substring(11,2)),
							Convert.ToInt32(s.Substring(14,2)),
							Convert.ToInt32(s.Substring(17,2)));
					}
					catch
					{
						exifCorrupted=true;
						return DateTime.MinValue;
					}
				}
				return DateTime.MinValue;
			}
		}
		/// <summary>
		/// Uses the same fixed-position parsing and the same failure handling as DatePictureTaken.
		/// </summary>
		public DateTime DatePictureModified
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.DatePictureModified];
				if(iitem!=null)
				{
					string s=GetString(iitem,false);
					try
					{
						return new DateTime(Convert.ToInt32(s.Substring(0,4)),
							Convert.ToInt32(s.Substring(5,2)),
							Convert.ToInt32(s.Substring(8,2)),
							Convert.ToInt32(s.Substring(11,2)),
							Convert.ToInt32(s.Substring(14,2)),
							Convert.ToInt32(s.Substring(17,2)));
					}
					catch
					{
						exifCorrupted=true;
						return DateTime.MinValue;
					}
				}
				return DateTime.MinValue;
			}
		}
		/// <summary>
		/// Reads a Short or a Long value. Any other type gives 0, and GetSummary then leaves the
		/// dimensions out.
		/// </summary>
		public uint Width
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.ImageWidth];
				if(iitem!=null)
				{
					if(iitem.Type==ExifType.Short) return GetUInt16(iitem,0);
					else if(iitem.Type==ExifType.Long) return GetUInt32(iitem,0);
				}
				return 0;
			}
		}
		public uint Height
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.ImageHeight];
				if(iitem!=null)
				{
					if(iitem.Type==ExifType.Short) return GetUInt16(iitem,0);
					else if(iitem.Type==ExifType.Long) return GetUInt32(iitem,0);
				}
				return 0;
			}
		}
		/// <summary>
		/// Example: an APEX Av of 5 gives 2^2.5, shown as 5.66 after rounding to two places.
		/// </summary>
		public double Aperture
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.ApertureValue];
				if(iitem!=null)	//APEX value Av, f-number = 2^(Av/2): this should be same as FNumber.
					return Math.Round(Math.Pow(2,GetRational(iitem,0)/2),2);
				return double.NaN;
			}
		}
		/// <summary>
		/// The signed rational is returned unrounded; NaN means the tag is absent.
		/// </summary>
		public double Brightness
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.BrightnessValue];
				if(iitem!=null)
					return GetSRational(iitem,0);
				return double.NaN;
			}
		}
		/// <summary>
		/// Only the value 1 is named; any other stored value is reported as Uncalibrated.
		/// </summary>
		public string ColorSpace
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.ColorSpace];
				if(iitem!=null)
				{
					if(GetInt16(iitem,0)==1) return "sRGB";
					return "Uncalibrated";
				}
				return null;
			}
		}
		/// <summary>
		/// Values outside 0 to 2 give null, exactly as if the tag were absent.
		/// </summary>
		public string Contrast
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Contrast];
				if(iitem!=null)
				{
					switch(GetInt16(iitem,0))
					{
						case 0:
							return "Normal";
						case 1:
							return "Soft";
						case 2:
							return "Hard";
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Maps stored values 1 to 8 onto the matching System.Drawing RotateFlipType. An absent or
		/// out-of-range value gives RotateNoneFlipNone, which SummaryAppend treats as nothing to
		/// report.
		/// </summary>
		public RotateFlipType Orientation
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Orientation];
				if(iitem!=null)
				{
					switch(GetInt16(iitem,0))
					{
						case 1:
							return RotateFlipType.RotateNoneFlipNone;
						case 2:
							return RotateFlipType.RotateNoneFlipX;
						case 3:
							return RotateFlipType.Rotate180FlipNone;
						case 4:
							return RotateFlipType.Rotate180FlipX;
						case 5:
							return RotateFlipType.Rotate90FlipX;
						case 6:
							return RotateFlipType.Rotate90FlipNone;
						case 7:
							return RotateFlipType.Rotate270FlipX;
						case 8:
							return RotateFlipType.Rotate270FlipNone;
					}
				}
				return RotateFlipType.RotateNoneFlipNone;
			}
		}
		/// <summary>
		/// For Canon, the second focus-mode field wins when it holds 0 or 1; otherwise the first
		/// field is decoded. The Nikon layouts other than Nikon1 store text, and any text besides
		/// the two known codes is returned unchanged.
		/// </summary>
		public string FocusMode
		{
			get
			{
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						IfdItem iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings1];
						if(iitem!=null)
						{
							ushort val=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.FocusMode2);
							switch(val)
							{
								case 0: return "Single";
								case 1: return "Continuous";
							}
							val=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.FocusMode);
							switch(val)
							{
								case 0: return "One-Shot";
								case 1: return "AI Servo";
								case 2: return "AI Focus";
								case 3: return "Manual";
								case 4: return "Single";
								case 5: return "Continuous";
								case 6: return "Manual";
							}
						}
						break;
					case EquipmentManufacturer.Nikon:
						if(makerNoteType!=MakerNoteType.Nikon1)
						{
							iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.FocusMode];
							if(iitem!=null)
							{
								string val=GetString(iitem,false);
								switch(val)
								{
									case "AF-S": return "Single (AF-S)";
									case "AF-C": return "Continuous (AF-C)";
								}
								return val;
							}
						}
						break;
				}
				return null;
			}
		}
		/// <summary>
		/// For Canon, drive mode 0 covers both single shots and the self-timer. The two are told
		/// apart by the SelfTimer field, in tenths of a second: 100 gives "Timer (10s)" by integer
		/// division. For Nikon, only the low two bits of the first value are decoded.
		/// </summary>
		public string DriveMode
		{
			get
			{
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						IfdItem iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings1];
						if(iitem!=null)
						{
							ushort val=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.DriveMode);
							switch(val)
							{
								case 0:	//single/timer mode
									val=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.SelfTimer);
									if(val==0 || val>600) return "Single shooting";	//600*100ms=1min
									else return "Timer ("+val/10+"s)";
								case 1:
									return "Continuous shooting";
							}
						}
						break;
					case EquipmentManufacturer.Nikon:
						if(makerNoteType!=MakerNoteType.Nikon1)
						{
							iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.BracketingAndShootingMode];
							if(iitem!=null)
							{
								ushort val=GetUInt16(iitem,0);
								switch(val&3)
								{
									case 0:
										return "Single shooting";
									case 1:
										return "Continuous shooting";
									case 2:
										return "Timer";
									case 3:
										return "Remote timer";
								}
							}
						}
						break;
				}
				return null;
			}
		}
		/// <summary>
		/// Returns the signed rational in EV, rounded to two places, so -1/3 becomes -0.33.
		/// </summary>
		public double ExposureCompensation
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.ExposureCompensation];
				if(iitem!=null)
					return Math.Round(GetSRational(iitem,0),2);
				return double.NaN;
			}
		}
		/// <summary>
		/// Values outside 0 to 2 give null.
		/// </summary>
		public string ExposureMode
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.ExposureMode];
				if(iitem!=null)
				{
					switch(GetInt16(iitem,0))
					{
						case 0:
							return "Auto";
						case 1:
							return "Manual";
						case 2:
							return "Bracket";
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Tries the Canon maker note first. It falls back to the standard ExposureProgram tag when
		/// the maker is not Canon, when the note is absent, or when the Canon fields hold an
		/// unlisted value. The two tables are numbered differently: in the fallback table, 1 is
		/// manual and 4 is shutter priority.
		/// </summary>
		public string ExposureProgram
		{
			get
			{
				if(Manufacturer==EquipmentManufacturer.Canon)
				{
					IfdItem iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings1];
					if(iitem!=null)
					{
						ushort val=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.ExposureMode);
						switch(val)
						{
							case 1: return "Program AE (P)";
							case 2: return "Shutter Priority AE (Tv)";
							case 3: return "Aperture Priority AE (Av)";
							case 4: return "Manual (M)";
							case 5: return "Auto Depth-of-field AE (A-DEP)";
							case 0:	//try EasyShootingMode
								val=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.EasyShootingMode);
								switch(val)
								{
									case 0: return "Auto";
									case 1: return "Manual";
									case 2: return "Landscape";
									case 3: return "Fast Shutter";
									case 4: return "Slow Shutter";
									case 5: return "Night";
									case 6: return "B&W";
									case 7: return "Sepia";
									case 8: return "Portrait";
									case 9: return "Sports";
									case 10: return "Macro";
									case 11: return "Pan Focus";
								}
								break;
						}
					}
				}
				IfdItem part=(IfdItem)ifdItems[(ushort)ExifId.ExposureProgram];
				if(part!=null)
				{
					switch(GetInt16(part,0))
					{
						case 1:
							return "Manual (M)";
						case 2:
							return "Auto";
						case 3:
							return "Aperture Priority AE (Av)";
						case 4:
							return "Shutter Priority AE (Tv)";
						case 5:
							return "Creative";
						case 6:
							return "Sports";
						case 7:
							return "Portrait";
						case 8:
							return "Landscape";
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Keeps the rational as a fraction and strips factors of ten while the numerator is at
		/// least 1. For example, 10/1250 becomes 1/125 and is shown as "1/125". 1/10 becomes 0.1/1
		/// and, since the denominator is then 1, is shown as "0.1". 3/1000 stops at 0.3/100 and
		/// shows the rounded reciprocal, "1/333".
		/// </summary>
		public string ExposureTime
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.ExposureTime];
				if(iitem!=null)
				{
					double num,den;
					num=GetUInt32(iitem,0);
					den=GetUInt32(iitem,4);
					while(num>=1 && den%10==0)
					{
						num/=10;
						den/=10;
					}
					if(den==1) return num.ToString();
					else return "1/"+Math.Round(den/num,0).ToString();
				}
				return null;
			}
		}
		/// <summary>
		/// Decodes the bit flags of the first value into comma-joined words and trims the final ",
		/// ". Bits 0x18 together mean Auto and 0x08 alone means Forced. Bit 0x10 alone returns
		/// "Off" at once. Example: 0x19 gives "Auto, Fired", and 0 gives "Not fired".
		/// </summary>
		public string FlashMode
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.FlashMode];
				if(iitem!=null)
				{
					string flash=null;
					ushort val=GetUInt16(iitem,0);
					if((val&0x20)==0x20) flash+="No flash, ";
					if((val&0x18)==0x18) flash+="Auto, ";
					else if((val&0x08)==0x08) flash+="Forced, ";
					else if((val&0x10)==0x10) return "Off";
					if((val&0x01)==0x01) flash+="Fired, ";
					else flash+="Not fired, ";
					if((val&0x40)==0x40) flash+="Red-eye reduction, ";
					return flash.Substring(0,flash.Length-2);
				}
				return null;
			}
		}
		/// <summary>
		/// For Canon, the text is built from the FlashDetails bits and FlashMode; bits 0x4000 and
		/// 0x2000 together flag corruption and give null. For Nikon, the FlashUsed code is combined
		/// with the AutoFlashMode text. When the code is unlisted, the model text is returned
		/// alone.
		/// </summary>
		public string FlashType
		{
			get
			{
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						IfdItem iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings1];
						if(iitem!=null)
						{
							string flash=null;
							ushort flashMode=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.FlashMode);
							ushort flashDetails=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.FlashDetails);
							if((flashDetails&0x4000)==0x4000) flash+="External E-TTL, ";
							else if(flashMode==16) flash+="External, ";	//older EOS bodies
							if((flashDetails&0x2000)==0x2000)
							{
								if(flash==null) flash+="Built-In, ";
								else
								{
									this.exifCorrupted=true;
									return null;	//0x2000 and 0x4000 should be mutually exclusive
								}
							}
							if((flashDetails&0x10)==0x10) flash+="FP sync on, ";
							if((flashDetails&0x800)==0x800) flash+="FP sync used, ";
							if(flash!=null) return flash.Substring(0,flash.Length-2);
						}
						break;
					case EquipmentManufacturer.Nikon:
						if(makerNoteType!=MakerNoteType.Nikon1)
						{
							string flashType=null;
							string flashCommander=null;
							//FlashSource: good approach whenever available
							IfdItem part=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.FlashUsed];
							if(part!=null)
							{
								//0x0004 flash unit lost
								//0x0007 :PreFlash (SB800 ; maybe part of CLS or i-TTL only)
								//0x0009 // May just have a confirmation light and no other information
								switch(GetByte(part,0))
								{
									case 0x04:
										flashType="Unknown";
										break;
									case 0x07:
										flashType="External";
										flashCommander="Optional";
										break;
									case 0x09:
										flashType="Built-In";
										flashCommander="Built-in";
										break;
								}
							}
							//for other flashes, see if an optional flash unit is mounted, and what it is
							part=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.AutoFlashMode];
							if(part!=null)
							{
								string flashModel=GetString(part,false);
								if(flashModel!=null)
								{
									if(flashType!=null)
									{
										// When the model text starts with the commander word, in
										// any case, that word and one more character are cut off.
										// For example, "Built-in TTL" with commander "Built-in"
										// leaves "TTL", giving "Built-In (TTL)". Text no longer
										// than the word plus one character is dropped.
										if(flashCommander!=null && string.Compare(flashModel,0,flashCommander,0,flashCommander.Length,true)==0)
										{	//check for commander capability
											if(flashModel.Length>flashCommander.Length+1)
												flashModel=flashModel.Substring(flashCommander.Length+1);
											else flashModel=null;
										}
										if(flashModel!=null) flashType=flashType+" ("+flashModel+")";	//if more info exists then append
									}
									else flashType=flashModel;
								}
							}
							return flashType;
						}
						break;
				}
				return null;
			}
		}
		/// <summary>
		/// Each maker note stores the flash bias as a code looked up in a fixed table. Unlisted
		/// codes, and makers without a table, give NaN.
		/// </summary>
		public double FlashExposureCompensation
		{
			get
			{
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						IfdItem item=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings2];
						if(item!=null)
						{
							switch(GetUInt16(item,(int)CanonCameraSettings2Offsets.FlashBias))
							{
								case 0xFFC0: return -2.00;
								case 0xFFCC: return -1.67;
								case 0xFFD0: return -1.50;
								case 0xFFD4: return -1.33;
								case 0xFFE0: return -1.00;
								case 0xFFEC: return -0.67;
								case 0xFFF0: return -0.50;
								case 0xFFF4: return -0.33;
								case 0x0000: return 0.00;
								case 0x000C: return 0.33;
								case 0x0010: return 0.50;
								case 0x0014: return 0.67;
								case 0x0020: return 1.00;
								case 0x002C: return 1.33;
								case 0x0030: return 1.50;
								case 0x0034: return 1.67;
								case 0x0040: return 2.00;
							}
						}
						break;
					case EquipmentManufacturer.Nikon:
						if(makerNoteType!=MakerNoteType.Nikon1)
						{
							item=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.FlashCompensation];
							if(item!=null)
							{
								switch(GetByte(item,0))	//hex values from the manual (page 228)
								{
									case 0x06: return 1;
									case 0x04: return 0.7;
									case 0x03: return 0.5;
									case 0x02: return 0.3;
									case 0x00: return 0;
									case 0xFE: return -0.3;
									case 0xFD: return -0.5;
									case 0xFC: return -0.7;
									case 0xFA: return -1;
									case 0xF8: return -1.3;
									case 0xF7: return -1.5;
									case 0xF6: return -1.7;
									case 0xF4: return -2;
									case 0xF2: return -2.3;
									case 0xF1: return -2.5;
									case 0xF0: return -2.7;
									case 0xEE: return -3;
								}
							}
						}
						break;
				}
				return double.NaN;
			}
		}
		/// <summary>
		/// Formatted with one decimal place, so a rational of 28/10 gives "f/2.8".
		/// </summary>
		public string FNumber
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.FNumber];
				if(iitem!=null) return "f/"+GetRational(iitem,0).ToString("F1");
				return null;
			}
		}
		/// <summary>
		/// The rational is rounded to one decimal place; NaN means the tag is absent.
		/// </summary>
		public double FocalLength
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.FocalLength];
				if(iitem!=null) return Math.Round(GetRational(iitem,0),1);
				return double.NaN;
			}
		}
		/// <summary>
		/// Zero means absent, and SummaryAppend omits it.
		/// </summary>
		public ushort FocalLengthIn35mm
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.FocalLengthIn35mm];
				if(iitem!=null) return GetUInt16(iitem,0);
				return 0;
			}
		}
		/// <summary>
		/// The standard tag wins whenever it is present; the maker notes are tried only when it is
		/// absent. Any result at or below 1.0, including the zero default, means no digital zoom
		/// and gives NaN.
		/// </summary>
		public double DigitalZoomRatio
		{
			get
			{
				double dzr=0.0;
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.DigitalZoomRatio];
				if(iitem!=null) dzr=GetRational(iitem,0);
				else
				{
					EquipmentManufacturer make=Manufacturer;
					switch(make)
					{
						case EquipmentManufacturer.Canon:
							iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings1];
							if(iitem!=null)
							{
								// Canon codes up to 4 are doubled: 1 becomes 2.0 and 2 becomes
								// 4.0, while 0 stays 0 and ends as NaN. Codes above 4 are set to
								// zero.
								dzr=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.DigitalZoom);
								if(dzr>4)	//0,2,4 need conversion, dzr less than 2 means digital zoom not used
									dzr=0;
								else
									dzr=dzr*2;
							}
							break;
						case EquipmentManufacturer.Nikon:
							iitem=null;
							// Nikon1 and the later layouts keep this value under different tag
							// ids.
							if(makerNoteType==MakerNoteType.Nikon1)
								iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon1.DigitalZoomRatio];
							else 
								iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.DigitalZoomRatio];
							if(iitem!=null) dzr=GetRational(iitem,0);
							break;
						case EquipmentManufacturer.Olympus:
							iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdOlympus.DigitalZoomRatio];
							if(iitem!=null) dzr=GetRational(iitem,0);
							break;
					}
				}
				if(dzr>1.0) return Math.Round(dzr,2);
				return double.NaN;
			}
		}
		/// <summary>
		/// The standard tag comes first. Canon maps its codes 16 to 19 onto ISO 50 to 400. Both
		/// Nikon layouts keep the value in the second 16-bit word of the entry, at byte offset 2:
		/// Nikon1 maps it through a code table, while the others return it directly.
		/// </summary>
		public ushort ISOSpeed
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.ISOSpeed];
				if(iitem!=null) return GetUInt16(iitem,0);
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings1];
						if(iitem!=null)
						{
							switch(GetUInt16(iitem,(int)CanonCameraSettings1Offsets.ISOSpeed))
							{
								case 16: return 50;
								case 17: return 100;
								case 18: return 200;
								case 19: return 400;
							}
						}
						break;
					case EquipmentManufacturer.Nikon:
						IfdItem part;
						if(makerNoteType==MakerNoteType.Nikon1)
						{
							part=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon1.ISOSpeed];
							if(part!=null)
							{
								switch(GetUInt16(part,2))
								{
									case 0x0000: return 80;
									case 0x0002: return 160;
									case 0x0004: return 320;
									case 0x0005: return 100;
								}
							}
						}
						else
						{
							part=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.ISOSpeed];
							if(part!=null) return GetUInt16(part,2);
						}
						break;
				}
				return 0;
			}
		}
		/// <summary>
		/// A listed Canon metering code wins. Otherwise the standard tag is decoded, and this
		/// includes Canon when its code is unlisted.
		/// </summary>
		public string MeteringMode
		{
			get
			{
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						IfdItem iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings1];
						if(iitem!=null)
						{
							switch(GetUInt16(iitem,(int)CanonCameraSettings1Offsets.MeteringMode))
							{
								case 0x0003: return "Evaluative";
								case 0x0004: return "Partial";
								case 0x0005: return "Centre-Weighted";
							}
						}
						break;
				}
				IfdItem part=(IfdItem)ifdItems[(ushort)ExifId.MeteringMode];
				if(part!=null)
				{
					switch(GetUInt16(part,0))
					{
						case 0:
							return "Unknown";
						case 1:
							return "Average";
						case 2:
							return "CenterWeightedAverage";
						case 3:
							return "Spot";
						case 4:
							return "MultiSpot";
						case 5:
							return "Pattern";
						case 6:
							return "Partial";
						case 255:
							return "Other";
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Values outside 0 to 2 give null.
		/// </summary>
		public string Saturation
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Saturation];
				if(iitem!=null)
				{
					switch(GetUInt16(iitem,0))
					{
						case 0:
							return "Normal";
						case 1:
							return "Low";
						case 2:
							return "High";
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Values outside 0 to 2 give null.
		/// </summary>
		public string Sharpness
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.Sharpness];
				if(iitem!=null)
				{
					switch(GetUInt16(iitem,0))
					{
						case 0:
							return "Normal";
						case 1:
							return "Soft";
						case 2:
							return "Hard";
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Converts the APEX value Tv to seconds as 1/2^Tv. For example, Tv 7 gives 0.0078125,
		/// rounded to 0.00781, and Tv -1 gives 2 seconds, rounded to two places.
		/// </summary>
		public double ShutterSpeed
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.ShutterSpeedValue];
				if(iitem!=null)
				{
					double val=GetSRational(iitem,0);
					double time=1.0/Math.Pow(2,val);
					if(time<1.0) return Math.Round(time,5);
					return Math.Round(time,2);
				}
				return double.NaN;
			}
		}
		/// <summary>
		/// For Canon, image size and JPEG quality are joined, so size 0 and quality 3 give "Large
		/// (Fine)"; when only one part is known, it is returned alone. Nikon1 uses a code table,
		/// while later Nikon layouts store text, returned in name case.
		/// </summary>
		public string Quality
		{
			get
			{
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						IfdItem iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings1];
						if(iitem!=null)
						{
							string q1=null,q2=null;
							switch(GetUInt16(iitem,(int)CanonCameraSettings1Offsets.Quality))
							{
								case 2: q1="Normal"; break;
								case 3: q1="Fine"; break;
								case 5: q1="Superfine"; break;
							}
							switch(GetUInt16(iitem,(int)CanonCameraSettings1Offsets.ImageSize))
							{
								case 0: q2="Large"; break;
								case 1: q2="Medium"; break;
								case 2: q2="Small"; break;
							}
							if(q2!=null)
							{
								if(q1!=null) return q2+" ("+q1+")";
								return q2;
							}
							return q1;
						}
						break;
					case EquipmentManufacturer.Nikon:
						IfdItem part;
						if(makerNoteType==MakerNoteType.Nikon1)
						{
							part=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon1.Quality];
							if(part!=null)
							{
								switch(GetUInt16(part,0))
								{
									case 0x0001: return "VGA (640x480) Basic";
									case 0x0002: return "VGA (640x480) Normal";
									case 0x0003: return "VGA (640x480) Fine";
									case 0x0004: return "SXGA (1280x960) Basic";
									case 0x0005: return "SXGA (1280x960) Normal";
									case 0x0006: return "SXGA (1280x960) Fine";
									case 0x0007: return "XGA (1024x768) Basic";
									case 0x0008: return "XGA (1024x768) Basic";
									case 0x0009: return "XGA (1024x768) Basic";
									case 0x000A: return "UXGA (1600x1200) Basic";
									case 0x000B: return "UXGA (1600x1200) Normal";
									case 0x000C: return "UXGA (1600x1200) Fine ";
								}
							}
						}
						else
						{
							part=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.Quality];
							if(part!=null)
							{
								return ToNameCase(GetString(part,false));
							}
						}
						break;
				}
				return null;
			}
		}
		/// <summary>
		/// The standard tag comes first, as a rational in metres. Canon stores hundredths, so 250
		/// gives 2.5, and all bits set means infinity; zero falls through to NaN. The Nikon manual
		/// focus distance is returned only when it is positive.
		/// </summary>
		public double SubjectDistance
		{
			get
			{
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.SubjectDistance];
				if(iitem!=null) return GetRational(iitem,0);
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings2];
						if(iitem!=null)
						{
							ushort dis=GetUInt16(iitem,(int)CanonCameraSettings2Offsets.SubjectDistance);
							if(dis==0xFFFF) return double.PositiveInfinity;	//focus is at infinity
							else if(dis>0) return dis/100d;
						}
						break;
					case EquipmentManufacturer.Nikon:
						iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.ManualFocusDistance];
						if(iitem!=null)
						{
							double dist=GetRational(iitem,0);
							if(dist>0) return dist;
						}
						break;
				}
				return double.NaN;
			}
		}
		/// <summary>
		/// Uses a three-step fallback: the standard LightSource tag, then the maker note, then the
		/// standard WhiteBalance tag. Each step runs only while no text has been found, and an
		/// unlisted value counts as not found.
		/// </summary>
		public string WhiteBalance
		{
			get
			{
				string whiteBalance=null;
				IfdItem iitem=(IfdItem)ifdItems[(ushort)ExifId.LightSource];
				if(iitem!=null)
				{
					switch(GetUInt16(iitem,0))
					{
						case 0x0001: whiteBalance="Daylight"; break;
						case 0x0002: whiteBalance="Fluorescent"; break;
						case 0x0003: whiteBalance="Tungsten"; break;
						case 0x0011: whiteBalance="Standard light A"; break;
						case 0x0012: whiteBalance="Standard light B"; break;
						case 0x0013: whiteBalance="Standard light C"; break;
						case 0x0014: whiteBalance="D55"; break;
						case 0x0015: whiteBalance="D65"; break;
						case 0x0016: whiteBalance="D75"; break;
						case 0x00FF: whiteBalance="Other"; break;
					}
				}
				if(whiteBalance==null)
				{
					switch(Manufacturer)
					{
						case EquipmentManufacturer.Canon:
							iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings2];
							if(iitem!=null)
							{
								switch(GetUInt16(iitem,(int)CanonCameraSettings2Offsets.WhiteBalance))
								{
									case 0: whiteBalance="Auto"; break;
									case 1: whiteBalance="Manual (Sunny)"; break;
									case 2: whiteBalance="Manual (Cloudy)"; break;
									case 3: whiteBalance="Manual (Tungsten)"; break;
									case 4: whiteBalance="Manual (Flourescent)"; break;
									case 5: whiteBalance="Manual (Flash)"; break;
									case 6: whiteBalance="Manual (Custom)"; break;
								}
							}
							break;
						case EquipmentManufacturer.Nikon:
							IfdItem part;
							if(makerNoteType==MakerNoteType.Nikon1)
							{
								part=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon1.WhiteBalance];
								if(part!=null)
								{
									switch(GetUInt16(part,0))
									{
										case 0x0000: whiteBalance="Auto"; break;
										case 0x0001: whiteBalance="Manual (Preset)"; break;
										case 0x0002: whiteBalance="Manual (Daylight)"; break;
										case 0x0003: whiteBalance="Manual (Incandescense)"; break;
										case 0x0004: whiteBalance="Manual (Flourescence)"; break;
										case 0x0005: whiteBalance="Manual (Cloudy)"; break;
										case 0x0006: whiteBalance="Manual (SpeedLight)"; break;
									}
								}
							}
							else
							{
								part=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.WhiteBalance];
								if(part!=null)
								{
									whiteBalance=ToNameCase(GetString(part,false));
								}
							}
							break;
					}
					if(whiteBalance==null)
					{
						iitem=(IfdItem)ifdItems[(ushort)ExifId.WhiteBalance];
						if(iitem!=null)
						{
							switch(GetUInt16(iitem,0))
							{
								case 0: whiteBalance="Auto"; break;
								case 1: whiteBalance="Manual"; break;
							}
						}
					}
				}
				return whiteBalance;
			}
		}
		/// <summary>
		/// For Canon, the focal-length fields are divided by the units-per-mm field, so min 18, max
		/// 55 and units 1 give "18-55mm". A zero unit, or a minimum above the maximum, flags
		/// corruption and gives null.
		/// </summary>
		public string LensAttached
		{
			get
			{
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
						IfdItem iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdCanon.CameraSettings1];
						if(iitem!=null)
						{
							ushort val=GetUInt16(iitem,(int)CanonCameraSettings1Offsets.FocalUnitsPerMm);
							if(val>0)
							{
								double tale=Math.Round(((double)GetUInt16(iitem,(int)CanonCameraSettings1Offsets.FocalLengthMin))/((double)val),1);
								double nose=Math.Round(((double)GetUInt16(iitem,(int)CanonCameraSettings1Offsets.FocalLengthMax))/((double)val),1);
								if(tale==nose) return tale+"mm";
								else if(tale<nose) return tale+"-"+nose+"mm";
								else exifCorrupted=true;
							}
							else exifCorrupted=true;
						}
						break;
					case EquipmentManufacturer.Nikon:
						IfdItem part;
						if(makerNoteType==MakerNoteType.Nikon1)
						{
							part=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon1.Converter];
							if(part!=null && GetUInt16(part,0)==1)	//when FishEye is attached
								return "Fish-eye Converter";
						}
						else
						{
							// The entry holds four rationals at byte offsets 0, 8, 16 and 24:
							// minimum and maximum focal length, then minimum and maximum f-number.
							// For example, 18, 70, 3.5 and 4.5 give "18-70mm f/3.5-4.5".
							iitem=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.LensAttached];
							if(iitem!=null)
							{
								double flmn=GetRational(iitem,0);
								double flmx=GetRational(iitem,8);
								double aflmn=GetRational(iitem,16);
								double aflmx=GetRational(iitem,24);
								string lens=null;
								if(flmn==flmx) lens=flmn+"mm";
								else if(flmn<flmx) lens=flmn+"-"+flmx+"mm";
								else exifCorrupted=true;
								if(aflmn==aflmx) lens=lens+" f/"+aflmn;
								else if(aflmn<aflmx) lens=lens+" f/"+aflmn+"-"+aflmx;
								else exifCorrupted=true;
								// The lens-type suffix is added only when some lens text exists. A
								// teleconverter name other than OFF is then appended in brackets,
								// or stands alone when there is no lens text.
								IfdItem item;
								if(lens!=null)
								{
									item=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.LensType];
									if(item!=null)
									{
										switch(GetByte(item,0))
										{
											case 0x03:	//these are use CPU - not enough info to identify exactly
											case 0x04:
											case 0x05:
												break;
											case 0x00:
												lens+="D AF";
												break;
											case 0x01:
												lens+=" Manual";
												break;
											case 0x02:
												lens+="D AF";
												break;
											case 0x06:
												lens+="G AF";
												break;
											case 0x0A:
												lens+="D AF-S VR";
												break;
											case 0x0E:
												lens+="G AF-S VR";
												break;
										}
									}
								}
								item=(IfdItem)makerNotes[(ushort)MakerNoteIdNikon.AuxiliaryLens];
								if(item!=null)
								{
									string teleconverter=ToNameCase(GetString(item,false));
									if(string.Compare(teleconverter,"OFF",true)!=0)
									{
										if(lens==null) lens=teleconverter;
										else lens=lens+" (+"+teleconverter+")";
									}
								}
								return lens;
							}
						}
						break;
				}
				return null;
			}
		}
		#endregion

		#region Non-Public Methods
		/// <summary>
		/// Reads one IFD at the current stream position: a 16-bit entry count, that many 12-byte
		/// entries (tag, type, count, value-or-offset), then the 32-bit offset of the next IFD,
		/// which it returns. Values that fit in four bytes are copied from the entry itself. Larger
		/// values are fetched from tiffOffset plus the stored offset, and the stream is put back so
		/// the caller can keep reading. Entries with the same id overwrite earlier ones in items.
		/// </summary>
		private uint GetIfdItems(FileStream fs, uint tiffOffset, Hashtable items, bool isBigEndian)
		{
			byte[] b=new byte[12];	//the length of each IFD entry
			ReadBytes(fs,b,2);
			ushort num=GetUInt16(b,0,isBigEndian);
			for(int i=0;i<num;i++)
			{
				IfdItem item=new IfdItem();
				ReadBytes(fs,b,12);
				item.Id=GetUInt16(b,0,isBigEndian);
				item.Type=(ExifType)GetUInt16(b,2,isBigEndian);
				uint count=GetUInt32(b,4,isBigEndian);
				// Byte length from the count and the type, so 3 Rationals give 24 bytes. Doing the
				// arithmetic in long keeps a count near uint.MaxValue from overflowing.
				long len=0;	//length in BYTES of data portion
				switch(item.Type)
				{
					case ExifType.Byte:
						len=count;
						break;
					case ExifType.ASCII:
						len=count;
						break;
					case ExifType.Short:
						len=(long)count*2;
						break;
					case ExifType.Long:
						len=(long)count*4;
						break;
					case ExifType.SLong:
						len=(long)count*4;
						break;
					case ExifType.Rational:
						len=(long)count*8;
						break;
					case ExifType.SRational:
						len=(long)count*8;
						break;
					case ExifType.Undefined:
						len=count;
						break;
				}
				// All four inline bytes are kept, so a 2-byte Short is read from index 0 of them.
				if(len<=4)	//data is within 4 bytes
				{
					item.Data=new byte[4];
					Array.Copy(b,8,item.Data,0,4);
					item.IsBigEndian=isBigEndian;
				}
				else
				{
					//the maker note keeps only its absolute offset, its data is read later
					if(item.Id==(ushort)ExifId.MakerNote)
					{
						uint offset=GetUInt32(b,8,isBigEndian);
						offset+=tiffOffset;
						item.Data=BitConverter.GetBytes(offset);
						// Stored in the platform's order, so GetUInt32 on Data returns the offset
						// unchanged whatever the file's byte order.
						item.IsBigEndian=!BitConverter.IsLittleEndian;
					}
					else
					{
						long offset=(long)GetUInt32(b,8,isBigEndian)+tiffOffset;
						// Entries too large for an array, or running past the end of the file, are
						// skipped and get no table entry.
						if(len>int.MaxValue || offset+len>fs.Length)
						{
							exifCorrupted=true;	//data portion lies outside the file
							continue;
						}
						// The position is saved and restored so that the loop continues with the
						// next 12-byte entry.
						long oldOffset=fs.Position;
						fs.Seek(offset,SeekOrigin.Begin);
						item.Data=new byte[len];
						fs.Read(item.Data,0,(int)len);
						item.IsBigEndian=isBigEndian;
						fs.Seek(oldOffset,SeekOrigin.Begin);
					}
				}
				items[item.Id]=item;
			}
			//find offset to the next IFD
			ReadBytes(fs,b,4);
			return GetUInt32(b,0,isBigEndian);
		}
		/// <summary>
		/// Linear search by id over an array; returns null when no entry matches.
		/// </summary>
		private IfdItem FindIfdItem(IfdItem[] items, int id)
		{
			foreach(IfdItem item in items) if(item.Id==id) return item;
			return null;
		}

		/// <summary>
		/// Turns any short read into an IOException, which is how a truncated file ends
		/// construction.
		/// </summary>
		private void ReadBytes(FileStream fs, byte[] array, int count)
		{
			if(fs.Read(array,0,count)!=count) throw new IOException("Unexpected end of file.");
		}
		/// <summary>
		/// Formats bytes as upper-case hex pairs joined by dashes, so the bytes 0x01 and 0xAB give
		/// "01-AB".
		/// </summary>
		private string BytesToString(byte[] data, int index, int length)
		{
			StringBuilder sb=new StringBuilder();
			for(int i=index;i<index+length;i++)
				sb.Append(string.Format(((i>index)?"-":"")+"{0:X2}",data[i]));
			return sb.ToString();
		}

		/// <summary>
		/// Uses the absolute offset stored in the maker-note entry, and the maker reported by
		/// Manufacturer, to choose a layout; it then reads one IFD from there into makerNotes. For
		/// unrecognised makers, nothing is read.
		/// </summary>
		private void GetMakerNotes(FileStream fs, uint tiffOffset, Hashtable makerNotes, Hashtable ifdItems, bool isBigEndian)
		{
			// This is the same key as ExifId.MakerNote. The ushort cast is required to match the
			// boxed keys.
			IfdItem makerNote=(IfdItem)ifdItems[(ushort)0x927C];
			if(makerNote!=null)
			{
				uint offset=GetUInt32(makerNote.Data,0,makerNote.IsBigEndian);
				fs.Seek(offset,SeekOrigin.Begin);
				// Manufacturer reads EquipmentMake from ifdItems, which IFD0 has already filled by
				// the time this runs.
				switch(Manufacturer)
				{
					case EquipmentManufacturer.Canon:
							//This offset is the beginning of the tiff chunk for Canon manufacturers...
							//it holds a set of structs with Canon-specific tags
						GetIfdItems(fs,tiffOffset,makerNotes,isBigEndian);
						break;
					case EquipmentManufacturer.Nikon:
						//This offset is the beginning of the tiff chunk, but this tagged data could also
						//exists as a chunk of bytes... turns out the file format changed between Nikons
						//Ver 1 starts with ascii "Nikon\0\1" at start of offset
						//Ver 3 starts with ascii "Nikon\0\2" followed by its own TIFF header
						uint nikonTiffOffset=0;
						byte[] nikonHeader=new byte[8];
						ReadBytes(fs,nikonHeader,nikonHeader.Length);
						string str=Encoding.ASCII.GetString(nikonHeader,0,nikonHeader.Length);
						// The first eight bytes of the note decide the layout; a header matching
						// neither prefix is treated as Nikon2.
						if(str.StartsWith("Nikon\0\x02"))
						{
							makerNoteType=MakerNoteType.Nikon3;
							// The eight header bytes plus these two skipped bytes reach the
							// embedded TIFF header. Its start becomes the base for all of this
							// note's offsets.
							fs.Seek(2,SeekOrigin.Current);
							nikonTiffOffset=(uint)fs.Position;	//TIFF chunk starts after Nikon TIFF chunk header
							// Only the byte-order mark of these eight bytes is used, and the IFD
							// is then read immediately after them.
							ReadBytes(fs,nikonHeader,8);	//specify the byte order of the 2nd TIFF chunk...
							isBigEndian=(nikonHeader[0]==0x4D && nikonHeader[1]==0x4D);
						}
						else if(str.StartsWith("Nikon\0\x01"))
						{
							makerNoteType=MakerNoteType.Nikon1;
							// In this layout the IFD begins right after the 8-byte header, and its
							// offsets are relative to the main TIFF header.
							nikonTiffOffset=tiffOffset;
						}
						else
						{
							makerNoteType=MakerNoteType.Nikon2;
							//TIFF chunk starts on offset (header doesn't contain Nikon-specific data in these)
							fs.Seek(offset,SeekOrigin.Begin);
							nikonTiffOffset=tiffOffset;
						}
						// isBigEndian here is the parameter, so a byte order changed for Nikon3
						// affects only the maker note.
						GetIfdItems(fs,nikonTiffOffset,makerNotes,isBigEndian);
						break;
					case EquipmentManufacturer.Olympus:
						uint olymTiffOffset=0;
						byte[] header=new byte[8];
						ReadBytes(fs,header,header.Length);
						str=Encoding.ASCII.GetString(header,0,header.Length);
						// After the eight header bytes, the IFD is read in place, with offsets
						// relative to the main TIFF header. Any other header leaves makerNotes
						// empty.
						if(str.StartsWith("OLYMP\0"))	//TIFF chunk starts after ascii "OLYMP\0" at start of offset
						{
							olymTiffOffset=tiffOffset;
							GetIfdItems(fs,olymTiffOffset,makerNotes,isBigEndian);
						}
						break;
				}
			}
		}
		/// <summary>
		/// Reads one raw byte; byte order does not apply.
		/// </summary>
		private byte GetByte(IfdItem item, int index)
		{
			return item.Data[index];
		}
		/// <summary>
		/// Builds a signed 16-bit value, swapping the two bytes when the data's order differs from
		/// the platform's. For example, the big-endian bytes FF FE give -2.
		/// </summary>
		private short GetInt16(IfdItem item, int index)
		{
			if(BitConverter.IsLittleEndian)
			{
				if(item.IsBigEndian) return (short)((item.Data[index]<<8) | item.Data[index+1]);
				return BitConverter.ToInt16(item.Data,index);
			}
			else
			{
				if(item.IsBigEndian) return BitConverter.ToInt16(item.Data,index);
				return (short)((item.Data[index+1]<<8) | item.Data[index]);
			}
		}
		private ushort GetUInt16(IfdItem item, int index)
		{
			return GetUInt16(item.Data,index,item.IsBigEndian);
		}

		/// <summary>
		/// Reads a 16-bit value in the given order on either platform. For example, the bytes 12 34
		/// give 0x1234 when big-endian and 0x3412 when little-endian.
		/// </summary>
		internal static ushort GetUInt16(byte[] array, int index, bool isBigEndian)
		{
       		if (BitConverter.IsLittleEndian)
			{
				//we are little endian, so if it's big endian we'll have to reverse
				if (isBigEndian) return (ushort)((array[index]<<8) | array[index+1]);
				return BitConverter.ToUInt16 (array, index);
			}
			else
			{
				//we are big endian, so if it's little endian we'll have to reverse
				if (isBigEndian) return BitConverter.ToUInt16 (array, index);
				return (ushort)((array[index+1]<<8) | array[index]);
			}
		}

		private int GetInt32(IfdItem item, int index)
		{
			return GetInt32(item.Data,index,item.IsBigEndian);
		}
		/// <summary>
		/// Same swapping rule as GetUInt16, over four bytes. A top byte of 0x80 or more gives a
		/// negative result.
		/// </summary>
		internal static int GetInt32(byte[] array, int index, bool isBigEndian)
		{
			if(BitConverter.IsLittleEndian)
			{
				if(isBigEndian) return (array[index]<<24) | (array[index+1]<<16) | (array[index+2]<<8) | array[index+3];
				return BitConverter.ToInt32 (array, index);
			}
			else
			{
				if(isBigEndian) return BitConverter.ToInt32 (array, index);
				return (array[index+3]<<24) | (array[index+2]<<16) | (array[index+1]<<8) | array[index];
			}
		}
		private uint GetUInt32(IfdItem item, int index)
		{
			return GetUInt32(item.Data,index,item.IsBigEndian);
		}

		/// <summary>
		/// The shifts are done on int and then cast, so a top byte of 0x80 or more still yields the
		/// correct unsigned value.
		/// </summary>
		internal static uint GetUInt32(byte[] array, int index, bool isBigEndian)
		{
			if(BitConverter.IsLittleEndian)
			{
				if(isBigEndian) return (uint)((array[index]<<24) |  (array[index+1]<<16) | (array[index+2]<<8) | array[index+3]);
				return BitConverter.ToUInt32(array,index);
			}
			else
			{
				if(isBigEndian) return BitConverter.ToUInt32(array, index);
				return (uint)((array[index+3]<<24) | (array[index+2]<<16) | (array[index+1]<<8) | array[index]);
			}
		}
		/// <summary>
		/// Divides the unsigned numerator at index by the denominator at index+4 in double
		/// arithmetic. A zero denominator therefore gives infinity or NaN instead of an exception.
		/// </summary>
		private double GetRational(IfdItem item, int index)
		{
			uint val=GetUInt32(item,index);
			uint denum=GetUInt32(item,index+4);
			return (double)val/(double)denum;
		}
		/// <summary>
		/// Signed counterpart of GetRational, with the same division and the same zero-denominator
		/// behaviour.
		/// </summary>
		private double GetSRational(IfdItem item, int index)
		{
			int val=GetInt32(item,index);
			int denum=GetInt32(item,index+4);
			return (double)val/(double)denum;
		}
		/// <summary>
		/// Decodes the whole Data array, cuts it at the first NUL and trims trailing spaces. An
		/// empty result becomes null, so callers treat a blank tag as absent. Inline values keep
		/// all four bytes, so the NUL cut is what shortens short strings.
		/// </summary>
		private string GetString(IfdItem item, bool isWideCharFormat) 
		{
			string str=null;
			if(isWideCharFormat) str=Encoding.Unicode.GetString(item.Data);
			else str=Encoding.ASCII.GetString(item.Data);
			int index=str.IndexOf('\0');
			if(index>=0) str=str.Substring(0,index);
			str=str.TrimEnd(' ');	//remove trailing whitespace
			if(str.Length>0) return str;
			return null;
		}
		/// <summary>
		/// Turns "FINE" into "Fine"; null or empty input gives null, and a single character is
		/// upper-cased.
		/// </summary>
		private string ToNameCase(string str)
		{
			if(str==null) return null;
			if(str=="") return null;
			if(str.Length>1) return str.Substring(0,1).ToUpper()+str.Substring(1).ToLower();
			return str.ToUpper();
		}

		/// <summary>
		/// The shorter overloads pass a null format and a null suffix down to the full version.
		/// </summary>
		private bool SummaryAppend(ArrayList al, string caption, object value)
		{
			return SummaryAppend(al,caption,value,null);
		}
		private bool SummaryAppend(ArrayList al, string caption, object value, string suffix)
		{
			return SummaryAppend(al,caption,value,null,suffix);
		}
		/// <summary>
		/// Adds a caption/value pair only when the value carries information. Null,
		/// DateTime.MinValue, NaN, RotateNoneFlipNone and numeric zero are skipped and make it
		/// return false, while any non-null string is kept. Dates get a fixed sortable layout, and
		/// an infinite double keeps its value but drops the unit suffix. With a format,
		/// "+0.##;-0.##;0" shows 0.333 as "+0.33" and 0 as "0".
		/// </summary>
		private bool SummaryAppend(ArrayList al, string caption, object value, string format, string suffix)
		{
			if(value==null) return false;
			if(value.GetType()==typeof(DateTime))
			{
				if((DateTime)value==DateTime.MinValue) return false;
				value=((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");	//iso 8601
			}
			else if(value.GetType()==typeof(double))
			{
				if(double.IsNaN((double)value)) return false;
				if(double.IsInfinity((double)value)) suffix=null;
			}
			else if(value.GetType()==typeof(RotateFlipType))
			{
				if((RotateFlipType)value==RotateFlipType.RotateNoneFlipNone) return false;
			}
			else if(value.GetType()!=typeof(string) && Convert.ToInt32(value)==0)
				return false;
			if(format==null)
				al.Add(new DictionaryEntry(caption,value+suffix));
			else
				al.Add(new DictionaryEntry(caption,string.Format("{0:"+format+"}",value)+suffix));
			return true;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Reads every property in a fixed display order and keeps those that have a value. The
		/// warning check comes last because several getters set exifCorrupted while they are being
		/// read.
		/// </summary>
		public DictionaryEntry[] GetSummary()
		{
			ArrayList al=new ArrayList();
			SummaryAppend(al,"Equipment Make",EquipmentMake);
			SummaryAppend(al,"Camera Model",CameraModel);
			SummaryAppend(al,"Firmware Version",FirmwareVersion);
			SummaryAppend(al,"Owner Name",OwnerName);
			SummaryAppend(al,"Author",Author);
			SummaryAppend(al,"Title",Title);
			SummaryAppend(al,"Keywords",Keywords);
			SummaryAppend(al,"Subject",Subject);
			SummaryAppend(al,"Description",Description);
			SummaryAppend(al,"Comments",Comments);
			SummaryAppend(al,"Date Picture Taken",DatePictureTaken);
			SummaryAppend(al,"Date Picture Modified",DatePictureModified);
			SummaryAppend(al,"Creation Software",CreationSoftware);
			SummaryAppend(al,"Color Representation",ColorSpace);
			SummaryAppend(al,"JPEG Quality",Quality);
			// Dimensions appear only when both width and height are nonzero, as a single "WxH"
			// text.
			uint width=Width;
			if(width>0)
			{
				uint height=Height;
				if(height>0) SummaryAppend(al,"Exif Dimensions",width+"x"+height);
			}
			SummaryAppend(al,"Lens Attached",LensAttached);
			SummaryAppend(al,"Focal Length",FocalLength,"mm");
			SummaryAppend(al,"Focal Length (equ. 35mm)",FocalLengthIn35mm,"mm");
			SummaryAppend(al,"Digital Zoom Ratio",DigitalZoomRatio);
			SummaryAppend(al,"Subject Distance",SubjectDistance,"m");
			SummaryAppend(al,"Exposure Program",ExposureProgram);
			SummaryAppend(al,"Exposure Mode",ExposureMode);
			SummaryAppend(al,"F-Number",FNumber);
			SummaryAppend(al,"Aperture",Aperture);
			SummaryAppend(al,"Exposure Time",ExposureTime," s");
			SummaryAppend(al,"Shutter Speed",ShutterSpeed,"s");
			SummaryAppend(al,"Metering Mode",MeteringMode);
			SummaryAppend(al,"Focus Mode",FocusMode);
			SummaryAppend(al,"Drive Mode",DriveMode);
			SummaryAppend(al,"Exposure Compensation",ExposureCompensation,"+0.##;-0.##;0"," EV");
			SummaryAppend(al,"ISO Speed",ISOSpeed);
			SummaryAppend(al,"White Balance",WhiteBalance);
			SummaryAppend(al,"Flash",FlashMode);
			SummaryAppend(al,"FlashType",FlashType);
			SummaryAppend(al,"Flash Exposure Compensation",FlashExposureCompensation,"+0.##;-0.##;0"," EV");
			SummaryAppend(al,"Brightness",Brightness);
			SummaryAppend(al,"Contrast",Contrast);
			SummaryAppend(al,"Saturation",Saturation);
			SummaryAppend(al,"Sharpness",Sharpness);
			SummaryAppend(al,"Orientation",Orientation);
			if(exifCorrupted) SummaryAppend(al,"Warning","EXIF data corrupted");
			return (DictionaryEntry[])al.ToArray(typeof(DictionaryEntry));
		}
		/// <summary>
		/// Gives a shorter view. It skips the modified date when it equals the date taken, shows
		/// Aperture only if no F-Number was added, and shows Shutter Speed only if no Exposure Time
		/// was added. It also leaves out zero compensations and Auto white balance.
		/// </summary>
		public DictionaryEntry[] GetMainSummary()
		{
			ArrayList al=new ArrayList();
			SummaryAppend(al,"Equipment Make",EquipmentMake);
			SummaryAppend(al,"Camera Model",CameraModel);
			SummaryAppend(al,"Firmware Version",FirmwareVersion);
			SummaryAppend(al,"Owner Name",OwnerName);
			SummaryAppend(al,"Author",Author);
			SummaryAppend(al,"Title",Title);
			SummaryAppend(al,"Keywords",Keywords);
			SummaryAppend(al,"Subject",Subject);
			SummaryAppend(al,"Description",Description);
			SummaryAppend(al,"Comments",Comments);
			DateTime DTO;	//date taken original
			SummaryAppend(al,"Date Picture Taken",(DTO=DatePictureTaken));
			DateTime DTM;	//date taken modified
			if((DTM=DatePictureModified)!=DTO) SummaryAppend(al,"Date Picture Modified",DTM);
			SummaryAppend(al,"Creation Software",CreationSoftware);
			SummaryAppend(al,"Lens Attached",LensAttached);
			SummaryAppend(al,"Focal Length",FocalLength,"mm");
			SummaryAppend(al,"Focal Length (equ. 35mm)",FocalLengthIn35mm,"mm");
			SummaryAppend(al,"Digital Zoom Ratio",DigitalZoomRatio);
			SummaryAppend(al,"Subject Distance",SubjectDistance,"m");
			SummaryAppend(al,"Exposure Program",ExposureProgram);
			if(!SummaryAppend(al,"F-Number",FNumber))
				SummaryAppend(al,"Aperture",Aperture);
			if(!SummaryAppend(al,"Exposure Time",ExposureTime," s"))
				SummaryAppend(al,"Shutter Speed",ShutterSpeed,"s");
			SummaryAppend(al,"Metering Mode",MeteringMode);
			SummaryAppend(al,"Focus Mode",FocusMode);
			SummaryAppend(al,"Drive Mode",DriveMode);
			double val;
			// A missing value is NaN, which is not equal to 0, so it passes this test and is then
			// dropped by SummaryAppend.
			if((val=ExposureCompensation)!=0) SummaryAppend(al,"Exposure Compensation",val,"+0.##;-0.##;0"," EV");
			SummaryAppend(al,"ISO Speed",ISOSpeed);
			string wb;
			// A null white balance passes this test, and SummaryAppend then drops it.
			if((wb=WhiteBalance)!="Auto") SummaryAppend(al,"White Balance",wb);
			SummaryAppend(al,"Flash",FlashMode);
			SummaryAppend(al,"FlashType",FlashType);
			if((val=FlashExposureCompensation)!=0) SummaryAppend(al,"Flash Exposure Compensation",val,"+0.##;-0.##;0"," EV");
			SummaryAppend(al,"Orientation",Orientation);
			if(exifCorrupted) SummaryAppend(al,"Warning","EXIF data corrupted");
			return (DictionaryEntry[])al.ToArray(typeof(DictionaryEntry));
		}
		#endregion
	}
}
