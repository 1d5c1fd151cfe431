/*
 * Resets and reseeds the tracking rows for one workflow in an Oracle database. Main checks the
 * arguments, builds the object from them (login, data source, workflow name, then task names) and
 * calls Initialize. Initialize reads a password from an XML file beside the executable. Inside one
 * transaction it deletes the workflow's old rows in batch_proctrack and batch_tasktrack, records
 * the parent process, and inserts one NOT_STARTED row per task. Main prints the outcome with the
 * workflow name in brackets and returns the code as the exit code.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Diagnostics;

using Oracle.ManagedDataAccess.Client;
using ElredorEPLibrary;

namespace QuavoVel
{
   class BatchInitialize
   {
      private readonly string configurationPath = string.Empty;
      private readonly string dataSource = string.Empty;
      private readonly string login = string.Empty;
      private readonly List<string> taskNames = new List<string>();

      /// <summary>
      /// Static so Main can still print it after construction fails; if the argument check fails
      /// first, it stays empty and the message shows "[]".
      /// </summary>
      private static string workflowName = string.Empty;

      /// <summary>
      /// These values become the process exit code; Main's switch treats any value other than the
      /// two negative codes as success.
      /// </summary>
      private enum ReturnCode
      {
         ARGUMENT_MISSING  = -9002,
         CANNOT_INITIALIZE = -9001, 
         BATCH_INITIALIZED = 9000
      }

      //
      // -- Constructor
      //
      private BatchInitialize(string[] args)
      {
         // Main only constructs the object with at least four arguments, so indexes 0 to 2 exist;
         // for example "scott db1 NIGHTLY load report" yields the tasks load and report.
         this.login        = args[0].Trim();
         this.dataSource   = args[1].Trim();
         workflowName      = args[2].Trim();

         for (int i=3; i<args.Length; i++)
         {
            this.taskNames.Add(args[i].Trim());
         }

        //
        // -- get the path the current .exe: xxx\Directory
        //
        FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
        string   directory = fileInfo.Directory.ToString();

        // The configuration file is looked up in the executable's own directory, not the current
        // working directory.
        this.configurationPath = Path.Combine(directory, "EPBatchFacility.xml");

        // This runs in the constructor, so an exception here is caught in Main and reported as
        // CANNOT_INITIALIZE.
        BatchTrackManager.Instance.Initialize(this.login, this.dataSource);
    }

    //
    // -- Main
    //
    static int Main(string[] args)
      {
         // Starts as failure, so only a successful Initialize changes the reported outcome.
         int result = (int) ReturnCode.CANNOT_INITIALIZE;

         // Fewer than four arguments means no task name was given, and the constructor is never
         // run.
         if (args.Length < 4)
         {
            result = (int)ReturnCode.ARGUMENT_MISSING;
         }
         else
         {
            try
            {
               BatchInitialize batchInitialize = new BatchInitialize(args);

               result = batchInitialize.Initialize();
            }
            catch (Exception ex)
            {
               Console.WriteLine(ex.Message);

               result = (int) ReturnCode.CANNOT_INITIALIZE;
            }
         }

         //
         // -- bracket name for easy DOS SET processing
         //
         string workflowNameInBrackets = "[" + workflowName + "]";

         // Initialize catches its own errors and returns CANNOT_INITIALIZE, so both failure paths
         // reach the same message here.
         switch (result)
         {
            case (int) ReturnCode.ARGUMENT_MISSING:
               Console.WriteLine("Usage: [user] [data source] [workflow name] [task name]...");
               break;
            case (int) ReturnCode.CANNOT_INITIALIZE:
               Console.WriteLine("Cannot initialize batch " + workflowNameInBrackets);
               break;
            default:
               Console.WriteLine("Batch initialized "       + workflowNameInBrackets);
               break;
         }

         return result;
      }//[Main]

      //
      // -- Initialize
      //
      private int Initialize()
      {
         int result = (int) ReturnCode.CANNOT_INITIALIZE;

         ConfigurationManager configurationManager = ConfigurationManager.Instance;

         configurationManager.Initialize(this.configurationPath);

         // The login is passed as both arguments of the password lookup.
         string password = configurationManager.PasswordForKey(this.login, this.login);

         string connectInformation = string.Format("Data Source={0};" +
                                                   "User ID={1};"     +
                                                   "Password={2}",
                                                   this.dataSource,
                                                   this.login,
                                                   password);

         OracleConnection    connection     = new OracleConnection(connectInformation);
         OracleTransaction   transaction    = null;

         try
         {
            connection.Open();

            // The deletes and inserts share this ReadCommitted transaction, so a failure part way
            // rolls back and leaves the old tracking rows in place.
            transaction = connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
  
            OracleCommand command = connection.CreateCommand();

            command.Transaction = transaction;
            // With BindByName the parameters are matched to the :names in the SQL rather than by
            // the order they were added.
            command.BindByName  = true;

            //
            // -- delete any old track data
            //
            command.CommandText = 
               "DELETE FROM batch_proctrack WHERE       workflow_name = :workflow_name";
            // The same command object is reused for every statement, so old parameters must be
            // cleared before new ones are added.
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("workflow_name", workflowName));
            command.ExecuteNonQuery();

            command.CommandText = 
               "DELETE FROM batch_tasktrack WHERE       workflow_name = :workflow_name";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("workflow_name", workflowName));
            command.ExecuteNonQuery();

            //
            // -- get the parent process ID for this process
            //
            Process process = Process.GetCurrentProcess();
            // The WMI query selects the parent process id of the current process, identified by
            // its integer id.
            string   managementCommand = 
               "SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = " + process.Id.ToString();

            ManagementObjectSearcher searcher = 
               new ManagementObjectSearcher("root\\CIMV2", managementCommand);

            ManagementObjectCollection         objects = searcher.Get();
            ManagementObjectCollection.ManagementObjectEnumerator enumerator = objects.GetEnumerator();
            // Moves to the first result of the query, which is the row for the current process.
            enumerator.MoveNext();

            // The parent's id, not this program's own, is what gets stored as proc_id.
            Process parentProcess = Process.GetProcessById(Convert.ToInt32(enumerator.Current["ParentProcessId"]));

            command.CommandText =
               "INSERT INTO batch_proctrack " +
               "(proc_id, host_name, user_name, workflow_name, current_task_name) VALUES " +
               "(:proc_id, :host_name, :user_name, :workflow_name, :current_task_name)";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("proc_id",           parentProcess.Id));
            command.Parameters.Add(new OracleParameter("host_name",         Environment.MachineName));
            command.Parameters.Add(new OracleParameter("user_name",         Environment.UserName));
            command.Parameters.Add(new OracleParameter("workflow_name",     workflowName));
            // No task is running yet, so the current task name starts empty.
            command.Parameters.Add(new OracleParameter("current_task_name", string.Empty));

            command.ExecuteNonQuery();

            //
            // -- add new track data
            //
            int taskID = 1;
            foreach (string name in this.taskNames)
            {
               command.CommandText =
                  "INSERT INTO batch_tasktrack " +
                  "(task_id, task_name, workflow_name, status, start_time, end_time) VALUES " +
                  "(:task_id, :task_name, :workflow_name, :status, :start_time, :end_time)";
               command.Parameters.Clear();
               command.Parameters.Add(new OracleParameter("task_id",       taskID++));
               command.Parameters.Add(new OracleParameter("task_name",     name));
               command.Parameters.Add(new OracleParameter("workflow_name", workflowName));
               command.Parameters.Add(new OracleParameter("status",        "NOT_STARTED"));
               // Start and end times are set to empty strings because the task has not started.
               command.Parameters.Add(new OracleParameter("start_time",    string.Empty));
               command.Parameters.Add(new OracleParameter("end_time",      string.Empty));

               command.ExecuteNonQuery();
            }//[foreach]

            // Committed only after every delete and insert has succeeded.
            transaction.Commit();

            result = (int) ReturnCode.BATCH_INITIALIZED;
         }
         catch (Exception ex)
         {
            // The transaction is still null if Open or BeginTransaction threw, and then there is
            // nothing to roll back.
            if (transaction != null)
            {
               transaction.Rollback();
            }

            Console.WriteLine(ex.Message);

            result = (int) ReturnCode.CANNOT_INITIALIZE;
         }
         finally
         {  
            // Runs on both success and failure, so the connection is closed whatever the outcome.
            connection.Close();
         }

         return result;
      } //[Initialize]

   }//[BatchInitialize]

}//[namespace]
