/*
 * Holds one tax code read from control data; the id sets the code text, and that text prefixes
 * every field name looked up.
 */
namespace SOLVOVIO.Model
{
	public class SdoTaxCode
	{
		private short _id;
		private string _description;
		private string _code;
		private bool _inUse;
		private double _rate;
		private Sdo _sdo;

		public SdoTaxCode(Sdo sdo)
		{
			_sdo = sdo;
		}
	
		public void ReadFromSdo(SdoEng.ControlData controlData, short id)
		{
			_id = id;
			// For id 1, Code is "T1", so the fields read are T1_INUSE, T1_DESCRIPTION and T1_RATE.
			_code = "T" + id;
			_inUse = (sbyte)controlData.Fields[Code + "_INUSE"].Value != 0;
			// Description and Rate are only read for codes in use; otherwise they keep their
			// earlier values.
			if (InUse==true)
			{
				_description = (string)controlData.Fields[Code + "_DESCRIPTION"].Value;
				_rate = (double)controlData.Fields[Code + "_RATE"].Value;
			}
		}

		public string DisplayName
		{
			get
			{
				return Code + " " + Rate;
			}
		}
		public string Code
		{
			get
			{
				return _code;
			}
		}
		public short ID
		{
			get
			{
				return _id;
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
		}

		public bool InUse
		{
			get
			{
				return _inUse;
			}
		}

		public double Rate
		{
			get
			{
				return _rate;
			}
		}
	}
}
