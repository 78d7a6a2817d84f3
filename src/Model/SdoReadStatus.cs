/*
 * Marks a record as ReadFromSage (value 0) or New (value 1).
 */
namespace SOLVOVIO.Model
{
	public enum SdoReadStatus
	{
		ReadFromSage,	
		New
	}
}
