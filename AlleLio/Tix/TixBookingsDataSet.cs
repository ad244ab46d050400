using System;
using System.Data;

namespace AlleLio.Tix
{
	/// <summary>
	/// Typed dataset of an account's bookings in the older schema, where times are stored as
	/// TimeTicks. TixDataAdapter fills it and maps its tables by the names "Payments" and
	/// "TixProtocol".
	/// </summary>
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class TixBookingsDataSet : DataSet
	{
		public TixBookingsDataSet()
		{
			this.DataSetName = "TixBookingsDataSet";
			this.Tables.Add(CreatePaymentsTable("TimeTicks", typeof(long)));
			this.Tables.Add(CreateTixProtocolTable("TimeTicks", typeof(long)));
		}

		/// <summary>
		/// Payments: the Tix bought and the answer of the payment provider.
		/// </summary>
		internal static DataTable CreatePaymentsTable(string timeColumn, Type timeType)
		{
			DataTable table = new DataTable("Payments");
			table.Columns.Add("Amount", typeof(double));
			table.Columns.Add("Tix", typeof(double));
			table.Columns.Add("referencenum", typeof(string));
			table.Columns.Add("transactionnr", typeof(string));
			table.Columns.Add("aid", typeof(string));
			table.Columns.Add("transref", typeof(string));
			table.Columns.Add("avs_result", typeof(string));
			table.Columns.Add("rc", typeof(string));
			table.Columns.Add("rc_str", typeof(string));
			table.Columns.Add(timeColumn, timeType);
			return table;
		}

		/// <summary>
		/// TixProtocol: the Tix withdrawn per call, with the caller's IP address.
		/// </summary>
		internal static DataTable CreateTixProtocolTable(string timeColumn, Type timeType)
		{
			DataTable table = new DataTable("TixProtocol");
			table.Columns.Add(timeColumn, timeType);
			table.Columns.Add("Tix", typeof(double));
			table.Columns.Add("AccountID", typeof(string));
			table.Columns.Add("IP", typeof(string));
			return table;
		}
	}
}
