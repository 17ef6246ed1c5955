/*
 * Reads an email address saved under the current user's registry key and, when one is found, runs
 * a SQL Server stored procedure that deactivates it. Main fetches the value and passes it to
 * DeactivateRegistration, which uses the static connection and command fields.
 */
namespace EmailDeactivate
{
    using System;
    using Microsoft.Win32;
    using System.Data.SqlClient;
    using System.Data;
    static class Program
    {
        #region "Local Variables"
        private static SqlConnection sqlConn=null; 
        /// <summary>
        /// The EMAILDEACTIVATE_DB environment variable takes precedence over the inline connection
        /// string.
        /// </summary>
        private static string ConnectionString=Environment.GetEnvironmentVariable("EMAILDEACTIVATE_DB") ?? "Data Source=203.0.113.10;" + "Initial Catalog=dvdshrink;" + "User ID=YOUR_DB_USER;pwd=YOUR_DB_PASSWORD";
        private static SqlCommand sqlCmd = null;
        #endregion

        [STAThread]
        static void Main()
        {            
            RegistryKey key;
            key = Registry.CurrentUser;
            key = key.OpenSubKey(@"Software\DvdShrink\email\");
            // A missing subkey means nothing to deactivate, so the program ends quietly.
            if (key == null)
            {
                return;
            }
            object value = key.GetValue("DvdShrinkEmailAddress");
            // A missing value comes back null and converts to an empty string, so the check below
            // skips it.
            string vs =Convert.ToString(value);
            if (vs != "")
            {
                DeactivateRegistration(vs);
            }
        }
        private static void DeactivateRegistration(string EmailAdd)
        {
           sqlConn = new System.Data.SqlClient.SqlConnection(ConnectionString);
           sqlConn.Open();    //Open Connection
           sqlCmd = new System.Data.SqlClient.SqlCommand("sp_Deactivate_Email_Id", sqlConn);
           sqlCmd.CommandType =System.Data.CommandType.StoredProcedure;
           // The address is sent as a parameter, not spliced into SQL text.
           sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@pEmailAddress",EmailAdd));
           sqlCmd.ExecuteNonQuery();    //Excute Command
           sqlCmd.Dispose();
           sqlConn.Close();
        }
    }
}
