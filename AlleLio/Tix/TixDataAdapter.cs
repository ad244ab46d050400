/*
 * Loads an account's Payments and TixProtocol rows through four OLE DB adapters that all run on
 * one connection, each bound to a single positional AccountID parameter. InitializeComponent
 * builds the adapters, the commands and two typed datasets, and InitializeManually then sets the
 * connection string. GetTixBookings_V_1_0_0_0 fills the result dataset directly. GetTixBookings
 * stages its rows in i_tixBookingsDataSet_V_1_1_0_0 and then rebuilds them in the result. Both
 * methods clear and return the same i_TixBookingsDataSet field, so a returned result stays valid
 * only until the next call to either one.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Xml.Schema;
using System.Xml.XPath;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace AlleLio.Tix
{
	/// <summary>
	/// Fills typed datasets with an account's Payments and TixProtocol rows. GetTixBookings reads
	/// the newer schema, where times are DateTime columns, and copies the rows into the older
	/// TixBookingsDataSet shape, which stores TimeTicks.
	/// </summary>
	public class TixDataAdapter : System.ComponentModel.Component
    {
        #region own attributes

        OleDbConnection oleDbConnection;
        OleDbDataAdapter PaymentsOleDbDataAdapter;
        OleDbDataAdapter TixProtocolOleDbDataAdapter;
        OleDbCommand oleDbSelectCommand2;
        OleDbCommand oleDbSelectCommand1;
        /// <summary>
        /// Result object for both lookup methods. Each method clears it on entry, so it holds the
        /// rows of the latest call only.
        /// </summary>
        TixBookingsDataSet i_TixBookingsDataSet;

        OleDbDataAdapter PaymentsOleDbDataAdapter_V_1_1_0_0;
        OleDbDataAdapter TixProtocolOleDbDataAdapter_V_1_1_0_0;
        OleDbCommand oleDbSelectCommand3;
        OleDbConnection oleDbConnection1;
        OleDbCommand oleDbSelectCommand4;
        /// <summary>
        /// Staging dataset that GetTixBookings fills before copying. Its tables carry a Time column
        /// where the result tables carry TimeTicks.
        /// </summary>
        TixBookingsDataSet_V_1_1_0_0 i_tixBookingsDataSet_V_1_1_0_0;

        System.ComponentModel.Container components;

        #endregion

        #region constructors

        /// <summary>
        /// Adds this instance to the given container, which then disposes it along with its other
        /// components. A null container throws here, before any initialization runs.
        /// </summary>
        public TixDataAdapter( System.ComponentModel.IContainer container )
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///

            container.Add( this );

            this.InitializeComponent();
            // Must run after InitializeComponent, which first sets the connection string from
            // resources. Reversing the order would let the resource value win.
            this.InitializeManually();
        }


        public TixDataAdapter()
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //

            this.InitializeComponent();
            this.InitializeManually();
        }


        #endregion

        #region get object TixBookingsDataSet( AccountID )

        /// <summary>
        /// Fills the shared instance dataset and returns that same object, not a copy.
        /// </summary>
        public TixBookingsDataSet GetTixBookings_V_1_0_0_0(string l_AccountID)
        {
            // Fill adds to the rows the tables already hold, so without this clear the previous
            // account's rows would stay in the result.
            this.i_TixBookingsDataSet.Clear();
            // OLE DB binds "?" placeholders by position, so the name "AccountID" is only used to
            // find the parameter in the collection.
            this.TixProtocolOleDbDataAdapter.SelectCommand.Parameters["AccountID"].Value = l_AccountID;
            // Fill opens and closes the connection itself when it is closed.
            this.TixProtocolOleDbDataAdapter.Fill(this.i_TixBookingsDataSet);

            // The Payments query runs after the TixProtocol fill, on the same connection. Each
            // adapter picks its target table through its own "Table" mapping.
            this.PaymentsOleDbDataAdapter.SelectCommand.Parameters["AccountID"].Value = l_AccountID;
            this.PaymentsOleDbDataAdapter.Fill(this.i_TixBookingsDataSet);

            return this.i_TixBookingsDataSet;
        }

        public TixBookingsDataSet GetTixBookings(string l_AccountID)
        {
            #region load farten DataSet

            // The staging dataset is emptied as well, or its rows from the last call would be
            // copied into the result again.
            this.i_tixBookingsDataSet_V_1_1_0_0.Clear();
            this.TixProtocolOleDbDataAdapter_V_1_1_0_0.SelectCommand.Parameters["AccountID"].Value = l_AccountID;
            this.TixProtocolOleDbDataAdapter_V_1_1_0_0.Fill(this.i_tixBookingsDataSet_V_1_1_0_0);

            this.PaymentsOleDbDataAdapter_V_1_1_0_0.SelectCommand.Parameters["AccountID"].Value = l_AccountID;
            this.PaymentsOleDbDataAdapter_V_1_1_0_0.Fill(this.i_tixBookingsDataSet_V_1_1_0_0);

            #endregion

            #region clear normal dataset

            // Clears every table, so the result holds only the rows copied in this call.
            this.i_TixBookingsDataSet.Clear();

            #endregion

            #region set tables

            // The names must match the TableMappings, or the lookup returns null and the loop
            // throws.
            System.Data.DataTable l_PaymentsTable_V_1_1_0_0 = this.i_tixBookingsDataSet_V_1_1_0_0.Tables["Payments"];
            System.Data.DataTable l_PaymentsTable = this.i_TixBookingsDataSet.Tables["Payments"];

            // Each column name copied below must exist in both tables' schemas, or the DataRow
            // indexer throws ArgumentException. An account with no rows leaves the result table
            // empty.
            for ( int i = 0; i < l_PaymentsTable_V_1_1_0_0.Rows.Count; i++ )
            {
                DataRow l_Row_V_1_1_0_0 = l_PaymentsTable_V_1_1_0_0.Rows[i];

                // NewRow returns a detached row that has the target table's schema. It joins the
                // table only at Rows.Add.
                DataRow l_Row = l_PaymentsTable.NewRow();
                l_Row["Amount"] = l_Row_V_1_1_0_0["Amount"];
                l_Row["Tix"] = l_Row_V_1_1_0_0["Tix"];
                
                l_Row["referencenum"] = l_Row_V_1_1_0_0["referencenum"];
                l_Row["transactionnr"] = l_Row_V_1_1_0_0["transactionnr"];
                l_Row["aid"] = l_Row_V_1_1_0_0["aid"];
                l_Row["transref"] = l_Row_V_1_1_0_0["transref"];
                l_Row["avs_result"] = l_Row_V_1_1_0_0["avs_result"];
                l_Row["rc"] = l_Row_V_1_1_0_0["rc"];
                l_Row["rc_str"] = l_Row_V_1_1_0_0["rc_str"];

                // DBNull.Value marks a database NULL, which the DateTime cast below cannot take.
                if ( l_Row_V_1_1_0_0["Time"] != null && l_Row_V_1_1_0_0["Time"] != DBNull.Value )
                {
                    // One tick is 100 nanoseconds, so two rows one second apart differ by
                    // 10000000. The cast throws if Time holds anything but a DateTime.
                    l_Row["TimeTicks"] = ( ( DateTime )l_Row_V_1_1_0_0["Time"] ).Ticks;
                }
                else
                {
                    // Zero ticks equals DateTime.MinValue, so a missing time cannot be told apart
                    // from that value.
                    l_Row["TimeTicks"] = 0;
                }

                // Add checks the target table's constraints. A row that breaks one throws, and the
                // rows already copied in this call stay in place.
                l_PaymentsTable.Rows.Add( l_Row );
            }


            System.Data.DataTable l_TixProtocolTable_V_1_1_0_0 = this.i_tixBookingsDataSet_V_1_1_0_0.Tables["TixProtocol"];
            System.Data.DataTable l_TixProtocolTable = this.i_TixBookingsDataSet.Tables["TixProtocol"];

            // Same copy pattern as the Payments loop, for the three TixProtocol columns plus the
            // converted time.
            for ( int i = 0; i < l_TixProtocolTable_V_1_1_0_0.Rows.Count; i++ )
            {
                DataRow l_Row_V_1_1_0_0 = l_TixProtocolTable_V_1_1_0_0.Rows[i];

                DataRow l_Row = l_TixProtocolTable.NewRow();
                l_Row["AccountID"] = l_Row_V_1_1_0_0["AccountID"];
                l_Row["Tix"] = l_Row_V_1_1_0_0["Tix"];
                l_Row["IP"] = l_Row_V_1_1_0_0["IP"];

                // Same NULL handling as in Payments: a Time that is missing becomes 0 ticks.
                if ( l_Row_V_1_1_0_0["Time"] != null && l_Row_V_1_1_0_0["Time"] != DBNull.Value )
                {
                    l_Row["TimeTicks"] = ( ( DateTime )l_Row_V_1_1_0_0["Time"] ).Ticks;
                }
                else
                {
                    l_Row["TimeTicks"] = 0;
                }

                l_TixProtocolTable.Rows.Add( l_Row );
            }
            #endregion
            #region return normal dataset

            // The same instance is cleared on the next call, so a caller keeping this result sees
            // its rows replaced.
            return this.i_TixBookingsDataSet;

            #endregion
        }
        #endregion

        #region Dispose

        protected override void Dispose( bool disposing )
        {
            // Owned components are released only on an explicit Dispose call, not from a
            // finalizer.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }

            // The base Component removes this instance from its site's container when it has one.
            base.Dispose( disposing );

        }
        #endregion

        #region InitializeManually

        /// <summary>
        /// All four select commands share oleDbConnection, so this one assignment points every
        /// query at AppManager.ConnectionString.
        /// </summary>
        private void InitializeManually()
        {
            // Setting ConnectionString needs a closed connection. That holds here, because no
            // command has run on the connection yet.
            this.oleDbConnection.ConnectionString = AppManager.ConnectionString;
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TixDataAdapter));
            this.PaymentsOleDbDataAdapter = new System.Data.OleDb.OleDbDataAdapter();
            this.oleDbSelectCommand1 = new System.Data.OleDb.OleDbCommand();
            this.oleDbConnection = new System.Data.OleDb.OleDbConnection();
            this.TixProtocolOleDbDataAdapter = new System.Data.OleDb.OleDbDataAdapter();
            this.oleDbSelectCommand2 = new System.Data.OleDb.OleDbCommand();
            this.i_TixBookingsDataSet = new AlleLio.Tix.TixBookingsDataSet();
            this.PaymentsOleDbDataAdapter_V_1_1_0_0 = new System.Data.OleDb.OleDbDataAdapter();
            this.oleDbSelectCommand3 = new System.Data.OleDb.OleDbCommand();
            this.oleDbConnection1 = new System.Data.OleDb.OleDbConnection();
            this.TixProtocolOleDbDataAdapter_V_1_1_0_0 = new System.Data.OleDb.OleDbDataAdapter();
            this.oleDbSelectCommand4 = new System.Data.OleDb.OleDbCommand();
            this.i_tixBookingsDataSet_V_1_1_0_0 = new AlleLio.Tix.TixBookingsDataSet_V_1_1_0_0();
            ((System.ComponentModel.ISupportInitialize)(this.i_TixBookingsDataSet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.i_tixBookingsDataSet_V_1_1_0_0)).BeginInit();
            // 
            // PaymentsOleDbDataAdapter
            // 
            this.PaymentsOleDbDataAdapter.SelectCommand = this.oleDbSelectCommand1;
            this.PaymentsOleDbDataAdapter.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
            new System.Data.Common.DataTableMapping("Table", "Payments", new System.Data.Common.DataColumnMapping[] {
                                                                                                                            new System.Data.Common.DataColumnMapping("Amount", "Amount"),
                                                                                                                            new System.Data.Common.DataColumnMapping("Tix", "Tix"),
                                                                                                                            new System.Data.Common.DataColumnMapping("referencenum", "referencenum"),
                                                                                                                            new System.Data.Common.DataColumnMapping("transactionnr", "transactionnr"),
                                                                                                                            new System.Data.Common.DataColumnMapping("aid", "aid"),
                                                                                                                            new System.Data.Common.DataColumnMapping("transref", "transref"),
                                                                                                                            new System.Data.Common.DataColumnMapping("avs_result", "avs_result"),
                                                                                                                            new System.Data.Common.DataColumnMapping("rc", "rc"),
                                                                                                                            new System.Data.Common.DataColumnMapping("rc_str", "rc_str"),
                                                                                                                            new System.Data.Common.DataColumnMapping("TimeTicks", "TimeTicks")})});
            this.PaymentsOleDbDataAdapter.RowUpdated += new System.Data.OleDb.OleDbRowUpdatedEventHandler(this.oleDbDataAdapter_RowUpdated);
            // 
            // oleDbSelectCommand1
            // 
            this.oleDbSelectCommand1.CommandText = resources.GetString("oleDbSelectCommand1.CommandText");
            this.oleDbSelectCommand1.Connection = this.oleDbConnection;
            this.oleDbSelectCommand1.Parameters.AddRange(new System.Data.OleDb.OleDbParameter[] {
            new System.Data.OleDb.OleDbParameter("AccountID", System.Data.OleDb.OleDbType.VarWChar, 250, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "AccountID", System.Data.DataRowVersion.Current, "95944e0dc6")});
            // 
            // oleDbConnection
            // 
            this.oleDbConnection.ConnectionString = resources.GetString("oleDbConnection.ConnectionString");
            this.oleDbConnection.InfoMessage += new System.Data.OleDb.OleDbInfoMessageEventHandler(this.oleDbConnection_InfoMessage);
            // 
            // TixProtocolOleDbDataAdapter
            // 
            this.TixProtocolOleDbDataAdapter.SelectCommand = this.oleDbSelectCommand2;
            this.TixProtocolOleDbDataAdapter.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
            new System.Data.Common.DataTableMapping("Table", "TixProtocol", new System.Data.Common.DataColumnMapping[] {
                                                                                                                            new System.Data.Common.DataColumnMapping("TimeTicks", "TimeTicks"),
                                                                                                                            new System.Data.Common.DataColumnMapping("Tix", "Tix"),
                                                                                                                            new System.Data.Common.DataColumnMapping("AccountID", "AccountID"),
                                                                                                                            new System.Data.Common.DataColumnMapping("IP", "IP")})});
            // 
            // oleDbSelectCommand2
            // 
            this.oleDbSelectCommand2.CommandText = "SELECT TimeTicks, Tix, AccountID, IP FROM TixProtocol WHERE (AccountID = ?)";
            this.oleDbSelectCommand2.Connection = this.oleDbConnection;
            this.oleDbSelectCommand2.Parameters.AddRange(new System.Data.OleDb.OleDbParameter[] {
            new System.Data.OleDb.OleDbParameter("AccountID", System.Data.OleDb.OleDbType.VarWChar, 250, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "AccountID", System.Data.DataRowVersion.Current, "TEST")});
            // 
            // i_TixBookingsDataSet
            // 
            this.i_TixBookingsDataSet.DataSetName = "TixBookingsDataSet";
            this.i_TixBookingsDataSet.Locale = new System.Globalization.CultureInfo("de-DE");
            this.i_TixBookingsDataSet.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // PaymentsOleDbDataAdapter_V_1_1_0_0
            // 
            this.PaymentsOleDbDataAdapter_V_1_1_0_0.SelectCommand = this.oleDbSelectCommand3;
            this.PaymentsOleDbDataAdapter_V_1_1_0_0.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
            new System.Data.Common.DataTableMapping("Table", "Payments", new System.Data.Common.DataColumnMapping[] {
                                                                                                                            new System.Data.Common.DataColumnMapping("Amount", "Amount"),
                                                                                                                            new System.Data.Common.DataColumnMapping("Tix", "Tix"),
                                                                                                                            new System.Data.Common.DataColumnMapping("referencenum", "referencenum"),
                                                                                                                            new System.Data.Common.DataColumnMapping("transactionnr", "transactionnr"),
                                                                                                                            new System.Data.Common.DataColumnMapping("aid", "aid"),
                                                                                                                            new System.Data.Common.DataColumnMapping("transref", "transref"),
                                                                                                                            new System.Data.Common.DataColumnMapping("avs_result", "avs_result"),
                                                                                                                            new System.Data.Common.DataColumnMapping("rc", "rc"),
                                                                                                                            new System.Data.Common.DataColumnMapping("rc_str", "rc_str"),
                                                                                                                            new System.Data.Common.DataColumnMapping("Time", "Time")})});
            this.PaymentsOleDbDataAdapter_V_1_1_0_0.RowUpdated += new System.Data.OleDb.OleDbRowUpdatedEventHandler(this.PaymentsOleDbDataAdapter_V_1_1_0_0_RowUpdated);
            // 
            // oleDbSelectCommand3
            // 
            this.oleDbSelectCommand3.CommandText = resources.GetString("oleDbSelectCommand3.CommandText");
            this.oleDbSelectCommand3.Connection = this.oleDbConnection;
            this.oleDbSelectCommand3.Parameters.AddRange(new System.Data.OleDb.OleDbParameter[] {
            new System.Data.OleDb.OleDbParameter("AccountID", System.Data.OleDb.OleDbType.VarWChar, 250, "AccountID")});
            // 
            // oleDbConnection1
            // 
            this.oleDbConnection1.ConnectionString = resources.GetString("oleDbConnection1.ConnectionString");
            // 
            // TixProtocolOleDbDataAdapter_V_1_1_0_0
            // 
            this.TixProtocolOleDbDataAdapter_V_1_1_0_0.SelectCommand = this.oleDbSelectCommand4;
            this.TixProtocolOleDbDataAdapter_V_1_1_0_0.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
            new System.Data.Common.DataTableMapping("Table", "TixProtocol", new System.Data.Common.DataColumnMapping[] {
                                                                                                                            new System.Data.Common.DataColumnMapping("Time", "Time"),
                                                                                                                            new System.Data.Common.DataColumnMapping("Tix", "Tix"),
                                                                                                                            new System.Data.Common.DataColumnMapping("AccountID", "AccountID"),
                                                                                                                            new System.Data.Common.DataColumnMapping("IP", "IP")})});
            // 
            // oleDbSelectCommand4
            // 
            this.oleDbSelectCommand4.CommandText = "SELECT Time, Tix, AccountID, IP FROM TixProtocol WHERE (AccountID = ?)";
            this.oleDbSelectCommand4.Connection = this.oleDbConnection;
            this.oleDbSelectCommand4.Parameters.AddRange(new System.Data.OleDb.OleDbParameter[] {
            new System.Data.OleDb.OleDbParameter("AccountID", System.Data.OleDb.OleDbType.VarWChar, 250, "AccountID")});
            // 
            // i_tixBookingsDataSet_V_1_1_0_0
            // 
            this.i_tixBookingsDataSet_V_1_1_0_0.DataSetName = "TixBookingsDataSet_V_1_1_0_0";
            this.i_tixBookingsDataSet_V_1_1_0_0.Locale = new System.Globalization.CultureInfo("de-DE");
            this.i_tixBookingsDataSet_V_1_1_0_0.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            ((System.ComponentModel.ISupportInitialize)(this.i_TixBookingsDataSet)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.i_tixBookingsDataSet_V_1_1_0_0)).EndInit();

        }
        #endregion

        #region oleDbDataAdapter_RowUpdated

        /// <summary>
        /// The body is empty, but InitializeComponent subscribes this handler, so removing the
        /// method breaks the designer code.
        /// </summary>
        private void oleDbDataAdapter_RowUpdated(object sender, OleDbRowUpdatedEventArgs e)
        {

        }
        #endregion

        #region oleDbConnection_InfoMessage

        /// <summary>
        /// Subscribed to the connection's InfoMessage event. The empty body drops every provider
        /// warning and notice.
        /// </summary>
        private void oleDbConnection_InfoMessage(object sender, OleDbInfoMessageEventArgs e)
        {
            
        }
        #endregion

        #region dataView1_ListChanged

        private void dataView1_ListChanged(object sender, ListChangedEventArgs e)
        {

        }
        #endregion

        #region PaymentsOleDbDataAdapter_RowUpdated

        /// <summary>
        /// Subscribed to the staging Payments adapter's RowUpdated event. Update raises that event,
        /// and Fill does not.
        /// </summary>
        private void PaymentsOleDbDataAdapter_V_1_1_0_0_RowUpdated(object sender, OleDbRowUpdatedEventArgs e)
        {
            
        }
        #endregion
    }
}
