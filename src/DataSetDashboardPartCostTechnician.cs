using System;
using System.Data;

namespace ClassLibraryMSDasboard
{
    /// <summary>
    /// Typed data set with the parts cost of each technician, as DataSetDashboardPartCostTechnician.xsd would generate it
    /// </summary>
    public class DataSetDashboardPartCostTechnician : DataSet
    {
        // the one table of the data set
        public tblPartCostTechnicianDataTable tblPartCostTechnician { get; } = new tblPartCostTechnicianDataTable();

        public DataSetDashboardPartCostTechnician()
        {
            DataSetName = "DataSetDashboardPartCostTechnician";
            // Adding the table to Tables makes it part of this data set. Without this, the table
            // would stand alone.
            Tables.Add(tblPartCostTechnician);
        }

        /// <summary>
        /// Table with the technician name and the total price of parts
        /// </summary>
        public class tblPartCostTechnicianDataTable : DataTable
        {
            public tblPartCostTechnicianDataTable() : base("tblPartCostTechnician")
            {
                // technician name and parts cost columns
                Columns.Add("Technician", typeof(string));
                Columns.Add("PartCost", typeof(double));
            }

            public tblPartCostTechnicianRow NewtblPartCostTechnicianRow()
            {
                // This cast holds only because NewRowFromBuilder below returns the typed row.
                return (tblPartCostTechnicianRow)NewRow();
            }

            /// <summary>
            /// DataTable calls this for every new row, so all rows of this table are
            /// tblPartCostTechnicianRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new tblPartCostTechnicianRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(tblPartCostTechnicianRow);
            }
        }

        /// <summary>
        /// Row with one technician and the total price of parts
        /// </summary>
        public class tblPartCostTechnicianRow : DataRow
        {
            internal tblPartCostTechnicianRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Technician
            {
                // A DBNull value here throws InvalidCastException, because the column allows
                // nulls.
                get { return (string)this["Technician"]; }
                set { this["Technician"] = value; }
            }

            public double PartCost
            {
                // A DBNull value throws InvalidCastException here as well.
                get { return (double)this["PartCost"]; }
                set { this["PartCost"] = value; }
            }
        }
    }
}
