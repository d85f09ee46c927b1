/*
 * Holds an attachment type name and maps known type codes to readable labels; matching ignores
 * case, so "JPG" gives "photo".
 */
namespace Aldator.Connect.JobLibrary;

public class TemplateAttachment
{
	public string Name
	{
		get; 
		private set;
	}

	public TemplateAttachment(string name)
	{
		Name = name;
	}

	public string GetDisplayName()
	{
		switch (Name.ToLower())
		{
			case "jpg":
				return "photo";
			case "skt":
				return "sketch";
			case "jpgx":
				return "photo drawing";
			case "generic":
				return "file";
			case "mp3":
				return "audio";
			case "mp4":
				return "video";
			default:
				// Unrecognised names are returned with their original casing.
				return Name;
		}
	}
}
