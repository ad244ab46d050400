using System;
using System.Data;

namespace AlleLio.Tix
{
	/// <summary>
	/// Typed dataset of an account's bookings in the schema of version 1.1.0.0, where times are
	/// DateTime columns named Time.
	/// </summary>
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class TixBookingsDataSet_V_1_1_0_0 : DataSet
	{
		public TixBookingsDataSet_V_1_1_0_0()
		{
			this.DataSetName = "TixBookingsDataSet_V_1_1_0_0";
			this.Tables.Add(TixBookingsDataSet.CreatePaymentsTable("Time", typeof(DateTime)));
			this.Tables.Add(TixBookingsDataSet.CreateTixProtocolTable("Time", typeof(DateTime)));
		}
	}
}
