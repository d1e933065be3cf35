/*
 * Saves and loads a DataTable of job summary records as XML in a DemoTIME folder under the user's
 * application data folder. The schema goes to JobSummary.xml and the rows to JobSummary.sys.
 * Loading needs both files; otherwise it returns an empty table whose four column names also
 * appear as the constants.
 */
using System.Data;
using System;
using System.IO;
namespace SysLicensGeneration
{
    public class JobTable
    {
        public const string ID = "Id";
        public const string START_DATE = "StartDate";
        public const string END_DATE = "EndDate";
        public const string CURRENT_DATE = "Current_Date";

        private string m_JobSummaryPath = Path.Combine(System.Environment.
                                GetFolderPath(Environment.SpecialFolder.ApplicationData), "DemoTIME");

        public void SaveJobDetail(DataTable p_DT)
        {
            if (p_DT != null)
            {
                string filepath = m_JobSummaryPath + @"\JobSummary.sys";

                string schemaPath = m_JobSummaryPath + @"\JobSummary.xml";

                if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                }
                // This changes the caller's table: it is renamed, and AcceptChanges drops deleted
                // rows and marks the rest unchanged. The DiffGram therefore holds current values
                // with no pending edits.
                p_DT.TableName = "SummaryReport";
                p_DT.AcceptChanges();
                p_DT.WriteXmlSchema(schemaPath); // Save schema
                p_DT.WriteXml(filepath, XmlWriteMode.DiffGram); //Save data with original values
            }
        }
        public DataTable GetJobDetail()
        {
            DataTable p_DT = null;
            String filepath = m_JobSummaryPath + @"\JobSummary.sys";
            String schemaPath = m_JobSummaryPath + @"\JobSummary.xml";
            // Both files are required because the rows are read against the saved schema. If
            // either one is missing, any stored data is ignored.
            if ((System.IO.File.Exists(filepath) && System.IO.File.Exists(schemaPath)))
            {
                p_DT = new DataTable();
                p_DT.ReadXmlSchema(schemaPath); // Read Schema
                p_DT.ReadXml(filepath); // Load data
            }
            else
            {
                p_DT = GetEmptyJobSummaryDT();
            }
            return p_DT;
        }

        /// <summary>
        /// The columns are untyped strings and the table has no name, unlike a table that has gone
        /// through SaveJobDetail.
        /// </summary>
        public DataTable GetEmptyJobSummaryDT()
        {
            DataTable l_SummaryDataTable = new DataTable();
            l_SummaryDataTable.Columns.Add("Id");
            l_SummaryDataTable.Columns.Add("StartDate");
            l_SummaryDataTable.Columns.Add("EndDate");
            l_SummaryDataTable.Columns.Add("Current_Date");
            return l_SummaryDataTable;
        }
    }
}
