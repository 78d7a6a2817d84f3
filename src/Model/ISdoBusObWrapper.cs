/*
 * Wrapper contract: Load from an SdoBusObBase record and Update, each returning a bool.
 */
using SdoEng;

namespace SOLVOVIO.Model
{
	public interface ISdoBusObWrapper
	{
		bool Update();
		bool Load(SdoBusObBase dataRecord);
	}
}
