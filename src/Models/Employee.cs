using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ALTALIX.Models
{
    /// <summary>
    /// Employee Class: an operator who logs in with a user code and password.
    /// </summary>
    /// <seealso cref="ALTALIX.Models.General" />
    public class Employee : General
    {
        /// <summary>
        /// Gets or sets the employee identifier.
        /// </summary>
        public Guid EmployeeID { get; set; }
        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        public string EmployeeFirstName { get; set; }
        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        public string EmployeeLastName { get; set; }
        /// <summary>
        /// Gets or sets the operator code used to log in.
        /// </summary>
        public string EmployeeUserCode { get; set; }
        /// <summary>
        /// Gets or sets the password used to log in.
        /// </summary>
        public string EmployeePassword { get; set; }

        /// <summary>
        /// Loads the Employees from Server to device.
        /// </summary>
        /// <param name="scConnection">The SQL database connection.</param>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="upbProgress">The UpdateProgressBar event.</param>
        /// <param name="urResult">The UpdateResult event.</param>
        /// <param name="eError">The Error event.</param>
        public static async Task<int> Load(SqlConnection scConnection, SQLiteAsyncConnection sacConnection, UpdateProgressBar upbProgress, UpdateResult urResult, Error eError)
        {
            await sacConnection.CreateTableAsync<Employee>();
            List<Employee> lstEmployees = new List<Employee>();

            string strSQL = "SELECT EmployeeID, EmployeeFirstName, EmployeeLastName, EmployeeUserCode, EmployeePassword FROM [Employee];";
            try
            {
                DataTable dtEmployees = GetDataTable(scConnection, strSQL);

                int intTotalRecords = dtEmployees.Rows.Count;

                await RemoveAll(sacConnection);
                for (int i = 0; i < intTotalRecords; i++)
                {
                    lstEmployees.Add(FromDataRow(dtEmployees.Rows[i]));
                    upbProgress(i + 1, intTotalRecords, "Employee");
                }
            }
            catch (Exception e)
            {
                eError("Employee", e);
            }
            finally
            {
                urResult("Employee");
            }

            return await sacConnection.InsertAllAsync(lstEmployees, true);
        }

        /// <summary>
        /// Gets the Employee with the code from the local database; an empty password matches any.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        /// <param name="strUserCode">The operator code.</param>
        /// <param name="strPassword">The password, or empty.</param>
        public static async Task<Employee> GetEmployee(SQLiteAsyncConnection sacConnection, string strUserCode, string strPassword)
        {
            await sacConnection.CreateTableAsync<Employee>();

            if (string.IsNullOrEmpty(strPassword))
            {
                return await sacConnection.Table<Employee>().FirstOrDefaultAsync(o => o.EmployeeUserCode == strUserCode);
            }

            return await sacConnection.Table<Employee>().FirstOrDefaultAsync(o => o.EmployeeUserCode == strUserCode && o.EmployeePassword == strPassword);
        }

        /// <summary>
        /// Removes all Employees from the local database.
        /// </summary>
        /// <param name="sacConnection">The SQLite database connection.</param>
        public static async Task<int> RemoveAll(SQLiteAsyncConnection sacConnection)
        {
            await sacConnection.CreateTableAsync<Employee>();
            return await sacConnection.ExecuteAsync("DELETE FROM Employee");
        }

        /// <summary>
        /// Creates the Employee object from the given data row.
        /// </summary>
        /// <param name="drRow">The Data Row.</param>
        public static Employee FromDataRow(DataRow drRow)
        {
            Employee eEmployee = new Employee();

            if (CheckColumn(drRow, "EmployeeID")) { eEmployee.EmployeeID = Guid.Parse(drRow["EmployeeID"].ToString()); }
            if (CheckColumn(drRow, "EmployeeFirstName")) { eEmployee.EmployeeFirstName = drRow["EmployeeFirstName"].ToString(); }
            if (CheckColumn(drRow, "EmployeeLastName")) { eEmployee.EmployeeLastName = drRow["EmployeeLastName"].ToString(); }
            if (CheckColumn(drRow, "EmployeeUserCode")) { eEmployee.EmployeeUserCode = drRow["EmployeeUserCode"].ToString(); }
            if (CheckColumn(drRow, "EmployeePassword")) { eEmployee.EmployeePassword = drRow["EmployeePassword"].ToString(); }

            return eEmployee;
        }

        /// <summary>
        /// Creates the Employee object from the given data reader.
        /// </summary>
        /// <param name="drRow">The Data Reader.</param>
        public static Employee FromDataReader(SqlDataReader drRow)
        {
            Employee eEmployee = new Employee();

            if (CheckColumn(drRow, "EmployeeID")) { eEmployee.EmployeeID = Guid.Parse(drRow["EmployeeID"].ToString()); }
            if (CheckColumn(drRow, "EmployeeFirstName")) { eEmployee.EmployeeFirstName = drRow["EmployeeFirstName"].ToString(); }
            if (CheckColumn(drRow, "EmployeeLastName")) { eEmployee.EmployeeLastName = drRow["EmployeeLastName"].ToString(); }
            if (CheckColumn(drRow, "EmployeeUserCode")) { eEmployee.EmployeeUserCode = drRow["EmployeeUserCode"].ToString(); }
            if (CheckColumn(drRow, "EmployeePassword")) { eEmployee.EmployeePassword = drRow["EmployeePassword"].ToString(); }

            return eEmployee;
        }
    }
}
