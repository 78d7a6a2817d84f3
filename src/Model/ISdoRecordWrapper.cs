/*
 * Record wrapper contract exposing Fields plus Edit, Update, Find and AddNew, each returning bool.
 */
using SdoEng;
using System.Security;

namespace SOLVOVIO.Model
{
	public interface ISdoRecordWrapper
	{
		bool Edit();

		Fields Fields { get; }

		bool Update();

        bool Find(bool partial);

		bool AddNew();
	}
}
