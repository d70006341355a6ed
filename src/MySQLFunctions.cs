/*
 * Wraps a single ODBC connection to a MySQL database and turns query results into strings, string
 * arrays, integers or a grid. The constructor opens the connection. Each query method builds a
 * command on the static connection. When InvalidOperationException is thrown, most methods
 * reconnect through Connect and call themselves again with the same arguments. Most methods also
 * keep their command and reader in the shared static fields, so the latest query's reader replaces
 * any earlier one. Several methods log an OdbcException and return an empty value, while
 * RunSelectStatement, RunParameterQuery and CountRows let it reach the caller.
 */
using System;
using System.Collections;
using System.Data.Odbc;
using ALTEVEX.Debug;

namespace ALTEVEX
{
    class MySQLFunctions
    {
        /// <summary>Holds the current connection to the database.  For static useage</summary>
        public static OdbcConnection MySQL_Connector;
        /// <summary>
        /// Static, so every instance shares the latest command and reader; the finally blocks close
        /// whichever reader was stored last.
        /// </summary>
        public static OdbcCommand MySQL_Command;
        public static OdbcDataReader MySQL_Data_Reader;

        /// <summary>
        /// Read only by Connect, so a changed value takes effect on the next connect or reconnect.
        /// </summary>
        public string MySQL_IP = "localhost";
        public int MySQL_Port = 3306;
        public string MySQL_DB = "multiuserserverdb";
        public string MySQL_Username = "root";
        public string MySQL_Password = "YOUR_PASSWORD";

        /// <summary>
        /// Connect rethrows an OdbcException from Open, so a failed connection makes this
        /// constructor throw.
        /// </summary>
        public MySQLFunctions()
        {
            Connect();	
        }

        private void Connect()
        {
            try
            {
                // The empty catch covers the first call, when the static field is still null and
                // Close throws a NullReferenceException.
                MySQL_Connector.Close();
            }
            catch
            {
            }
           
            // The driver is named as the MySQL ODBC 5.1 Driver, so a driver registered under that
            // exact name must exist for Open to succeed.
            MySQL_Connector = new OdbcConnection("DRIVER={MySQL ODBC 5.1 Driver};SERVER=" + MySQL_IP + ";PORT=" + MySQL_Port + ";DATABASE=" + MySQL_DB + ";UID=" + MySQL_Username + ";PWD=" + MySQL_Password + ";OPTION=3");
            try
            {
                MySQL_Connector.Open();
                Log.ConsoleWriteLine("MySQL Connected successfully", LogImportanceFlags.Important, ConsoleColor.Green);
            }
            catch (OdbcException Ex)
            {
                Log.ConsoleWriteLine("MySQL Has not connected successfully", LogImportanceFlags.Important, ConsoleColor.Red);
                Log.Error(Ex);
                // Rethrows after logging, so both the constructor and every reconnect path fail
                // instead of going on without a connection.
                throw Ex;
            }
        }

        /// <summary>
        /// Runs a mySQL query that returns a list of results
        /// </summary>
        internal string[] RunMySQLQuery(string TheQuery, string ColumnName)
        {
            // Reads the named column of each row as text, so rows with values a, b and c give
            // {"a","b","c"}, and no rows give an empty array. ExecuteReader throws
            // InvalidOperationException when the connection is not open; that case reconnects and
            // retries. A column name that does not exist falls into the general catch and gives an
            // empty array.
            try
            {
                ArrayList List = new ArrayList();
                MySQL_Command = new OdbcCommand(TheQuery, MySQL_Connector);
                MySQL_Data_Reader = MySQL_Command.ExecuteReader();

                while (MySQL_Data_Reader.Read())
                    List.Add(MySQL_Data_Reader[ColumnName].ToString());

                MySQL_Data_Reader.Close();

                return (string[])List.ToArray(typeof(string));
            }
            catch (InvalidOperationException)
            {
                Connect();
                return RunMySQLQuery(TheQuery, ColumnName);
            }
            catch (OdbcException e)
            {
                Log.Error(e);
                return new String[0];
            }
            catch (Exception e)
            {
                Log.Error(e);
                return new String[0];
            }
            finally
            {
                // Runs on every path, including after a retry, so the shared reader is closed
                // before the next query uses the connection.
                if (MySQL_Data_Reader != null)
                    MySQL_Data_Reader.Close();
            }
        }

        /// <summary>
        /// Runs a query whose values are ODBC ? placeholders, filled in order from Values; returns
        /// each row as the text of its columns.
        /// </summary>
        internal string[][] RunParameterQuery(string TheQuery, params object[] Values)
        {
            // AddWithValue with an empty name binds the values by position to the ? marks in
            // order. For "... WHERE id = ? AND name = ?" with (5, "a"), 5 fills the first marker
            // and "a" the second.
            OdbcCommand Command = new OdbcCommand(TheQuery, MySQL_Connector);
            foreach (object Value in Values)
                Command.Parameters.AddWithValue("", Value);

            ArrayList Rows = new ArrayList();
            try
            {
                // Uses a local command and reader, unlike the other methods, and the using block
                // closes the reader even if reading throws. An OdbcException is not caught here
                // and reaches the caller.
                using (OdbcDataReader Reader = Command.ExecuteReader())
                {
                    while (Reader.Read())
                    {
                        // Each row keeps every column as text, so a query for two columns over
                        // three rows gives three arrays of length two.
                        string[] Row = new string[Reader.FieldCount];
                        for (int i = 0; i < Reader.FieldCount; i++)
                            Row[i] = Reader[i].ToString();
                        Rows.Add(Row);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                Connect();
                // The retry builds a new command, because Connect has replaced the connection
                // object the first command was bound to.
                return RunParameterQuery(TheQuery, Values);
            }
            return (string[][])Rows.ToArray(typeof(string[]));
        }

        internal string[,] RunSelectStatement(string[] Columns, string Table, string WhereData)
        {
            // Builds a SELECT with backquoted names. For Columns {"ID","Username"}, Table "users"
            // and WhereData "`x` = 1" it gives SELECT `ID`, `Username` FROM `users` WHERE `x` = 1.
            // An empty WhereData leaves out the WHERE.
            string TheQuery = "SELECT ";

            for (int i = 0; i < Columns.Length; i++)
            {
                if (i != 0)
                    TheQuery += ", ";

                TheQuery += "`" + Columns[i] + "`";
            }

            TheQuery += " FROM `" + Table + "`";

            int rows = 0;
            if (WhereData != "")
            {
                TheQuery += " WHERE " + WhereData;
                // The grid is sized from a separate COUNT query run through
                // ServerEnvironment.MySQL, so that static field must already be set before this
                // method is called.
                rows = ServerEnvironment.MySQL.CountRows("*", Table, WhereData);
            }
            else
            {
                rows = ServerEnvironment.MySQL.CountRows("*", Table);
            }
                       
            // Has no catch or reconnect, so any database error propagates to the caller.
            MySQL_Command = new OdbcCommand(TheQuery, MySQL_Connector);
            MySQL_Data_Reader = MySQL_Command.ExecuteReader();

            string[,] Results = new string[rows, Columns.Length];

            int RowID = 0;

            // Stops at the counted row total so the fixed grid cannot overflow. If fewer rows are
            // read, the remaining cells stay null.
            while (RowID < rows && MySQL_Data_Reader.Read())
            {
                // FieldCount equals Columns.Length here because the query selects exactly those
                // columns.
                for (int i = 0; i < MySQL_Data_Reader.FieldCount; i++)
                {
                    Results[RowID, i] = MySQL_Data_Reader[i].ToString();
                }
                RowID++;
            }           
            MySQL_Data_Reader.Close();

            return Results;
        }

        /// <summary>
        /// Parses each value of the named column with int.Parse, so "42" becomes 42. Only
        /// OdbcException is caught, returning an empty array without logging. A non-numeric value
        /// or NULL (whose text is "") throws FormatException, and a closed connection throws
        /// InvalidOperationException, both to the caller.
        /// </summary>
        internal int[] RunMySQLQuery(string TheQuery, string ColumnName, int whateva)
        {
            try
            {
                ArrayList List = new ArrayList();
                MySQL_Command = new OdbcCommand(TheQuery, MySQL_Connector);
                MySQL_Data_Reader = MySQL_Command.ExecuteReader();

                while (MySQL_Data_Reader.Read())
                    List.Add(int.Parse(MySQL_Data_Reader[ColumnName].ToString()));

                MySQL_Data_Reader.Close();

                return (int[])List.ToArray(typeof(int));
            }
            catch (OdbcException)
            {
                return new Int32[0];
            }
            finally
            {
                if (MySQL_Data_Reader != null)
                    MySQL_Data_Reader.Close();
            }

        }

        /// <summary>
        /// TheQuery must accept a trailing " LIMIT 1", so it cannot end in a semicolon or already
        /// contain a LIMIT. ExecuteScalar gives the first column of the first row, whatever
        /// ColumnName says. With no row it returns null, and ToString then throws
        /// NullReferenceException, which is caught and gives "".
        /// </summary>
        internal string RunMySQLQueryFirstResult(string TheQuery, string ColumnName)
        {
            try
            {
                MySQL_Command = new OdbcCommand(TheQuery + " LIMIT 1", MySQL_Connector);
                return MySQL_Command.ExecuteScalar().ToString();
            }
            catch (InvalidOperationException)
            {
                Connect();
                return RunMySQLQueryFirstResult(TheQuery, ColumnName);
            }
            catch (OdbcException e)
            {
                Log.Error(e);
                return "";
            }
            catch (NullReferenceException)
            {
                return "";
            }
        }
        /// <summary>
        /// Runs the query for its effect only and discards the scalar. An OdbcException is logged
        /// rather than thrown.
        /// </summary>
        internal void RunMySQLQueryFirstResult(string TheQuery)
        {
            try
            {
                MySQL_Command = new OdbcCommand(TheQuery + " LIMIT 1", MySQL_Connector);
                MySQL_Command.ExecuteScalar();
            }
            catch (InvalidOperationException)
            {
                Connect();
                RunMySQLQueryFirstResult(TheQuery);
            }
            catch (OdbcException e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so "it's" becomes "it\'s" and "a\b"
        /// becomes "a\\b". The other order would double the backslash just added to the quote,
        /// leaving it\\'s, where the quote ends the string.
        /// </summary>
        internal string MySQLProof(string Data)
        {
            string FinalString = Data;

            FinalString = FinalString.Replace("\\", "\\\\");
            FinalString = FinalString.Replace("'", "\\'");

            return FinalString;
        }

        /// <summary>
        /// Gives true only when the first column of the first row has non-empty text. No row, a
        /// NULL value or an empty string all give false. ColumnName is only passed on to the retry.
        /// </summary>
        internal bool QueryExists(string TheQuery, string ColumnName)
        {

            string Result = "";

            try
            {
                MySQL_Command = new OdbcCommand(TheQuery + " LIMIT 1", MySQL_Connector);
                try
                {
                    Result = MySQL_Command.ExecuteScalar().ToString();
                }
                catch (InvalidOperationException)
                {
                    Connect();
                    return QueryExists(TheQuery, ColumnName);
                }
                catch
                {
                    return false;
                }
                
                if (Result == "")
                    Result = null;

                if (Result == null)
                    return false;
                else
                    return true;
            }
            catch (OdbcException e)
            {
                Log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// The field is inserted as given, so "*" counts every row while a column name counts only
        /// its non-NULL values. Only the query and Read are guarded; when a retry happens, its
        /// result is returned before the parse below runs.
        /// </summary>
        internal int CountRows(string field, string table)
        {
            try
            {
                MySQL_Command = new OdbcCommand("SELECT Count(" + field + ") FROM `" + table + "` LIMIT 1", MySQL_Connector);
                MySQL_Data_Reader = MySQL_Command.ExecuteReader();

                MySQL_Data_Reader.Read();
            }
            catch (InvalidOperationException)
            {
                Connect();
                return CountRows(field, table);
            }
          
            // A COUNT query always returns exactly one row, so column 0 is present after Read.
            int Count = int.Parse(MySQL_Data_Reader[0].ToString());
            MySQL_Data_Reader.Close();
            return Count;
        }
        /// <summary>
        /// Same as the two-argument overload but appends a raw WHERE clause; RunSelectStatement
        /// passes its WhereData here.
        /// </summary>
        internal int CountRows(string field, string table, string Where)
        {
            try
            {
                MySQL_Command = new OdbcCommand("SELECT Count(" + field + ") FROM `" + table + "` WHERE " + Where + " LIMIT 1", MySQL_Connector);
                MySQL_Data_Reader = MySQL_Command.ExecuteReader();

                MySQL_Data_Reader.Read();
            }
            catch (InvalidOperationException)
            {
                Connect();
                return CountRows(field, table, Where);
            }

            int Count = int.Parse(MySQL_Data_Reader[0].ToString());
            MySQL_Data_Reader.Close();
            return Count;
        }
        
        /// <summary>
        /// Adds the separator after every value, so values a and b with ',' give "a,b," and no rows
        /// give "".
        /// </summary>
        internal string RunMySQLQuery(string TheQuery, string ColumnName, char ChrBetweenResults)
        {
            try
            {
                string List = "";
                MySQL_Command = new OdbcCommand(TheQuery, MySQL_Connector);
                MySQL_Data_Reader = MySQL_Command.ExecuteReader();

                while (MySQL_Data_Reader.Read())
                    List += MySQL_Data_Reader[ColumnName].ToString() + ChrBetweenResults;

                MySQL_Data_Reader.Close();
                return List;
            }
            catch (InvalidOperationException)
            {
                Connect();
                return RunMySQLQuery(TheQuery, ColumnName, ChrBetweenResults);
            }
            catch (OdbcException e)
            {
                Log.Error(e);
                return "";
            }
            finally
            {
                if (MySQL_Data_Reader != null)
                    MySQL_Data_Reader.Close();
            }
        }
    }
}
