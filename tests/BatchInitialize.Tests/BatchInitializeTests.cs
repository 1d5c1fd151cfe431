/*
 * Drives the BatchInitialize program end to end. Each test builds a SQLite database from
 * BatchTrack.sql in a fresh temporary folder, runs the built program under dotnet, and then checks
 * what it printed and what the tables now hold. Sql both seeds and reads databases, returning each
 * row as comma-joined values, and Run returns only standard output. One test calls
 * ConfigurationManager directly to check the password lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

using ElredorEPLibrary;

namespace QuavoVel.Tests
{
   public class BatchInitializeTests
   {
      /// <summary>
      /// xUnit builds a new instance for each test, so every test gets its own temporary folder.
      /// </summary>
      private readonly string folder = Directory.CreateTempSubdirectory().FullName;
      private readonly string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "BatchTrack.sql"));

      //
      // -- Sql: run the statements, return the rows as "column,column,..."
      //
      private static List<string> Sql(string database, string statements)
      {
         List<string> rows = new List<string>();

         // No Mode is given, so opening creates the file when it is missing; that is how the tests
         // make track.db.
         using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
         {
            connection.Open();

            SqliteCommand command = connection.CreateCommand();
            command.CommandText   = statements;

            using (SqliteDataReader reader = command.ExecuteReader())
            {
               while (reader.Read())
               {
                  // GetValue gives DBNull for NULL columns, and DBNull joins as an empty string,
                  // so the row (8, NULL, 'WEEKLY', NULL) reads "8,,WEEKLY,".
                  rows.Add(string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
               }
            }
         }

         return rows;
      }//[Sql]

      //
      // -- Run: start the built program as a user would, return what it prints
      //
      private static string Run(params string[] args)
      {
         string           program   = Path.Combine(AppContext.BaseDirectory, "BatchInitialize.dll");
         // The arguments follow the dll path, giving "dotnet BatchInitialize.dll batch track.db
         // NIGHTLY ...".
         ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", args.Prepend(program));

         startInfo.RedirectStandardOutput = true;

         using (Process process = Process.Start(startInfo))
         {
            // Only standard output is redirected and read to its end.
            return process.StandardOutput.ReadToEnd();
         }
      }//[Run]

      [Fact]
      public void InitializeReplacesTheWorkflowsTrackRows()
      {
         string database = Path.Combine(this.folder, "track.db");

         Sql(database, this.schema +
            "INSERT INTO batch_proctrack (proc_id, workflow_name) VALUES (1, 'NIGHTLY'), (2, 'WEEKLY');" +
            "INSERT INTO batch_tasktrack (task_id, workflow_name) VALUES (7, 'NIGHTLY'), (8, 'WEEKLY');");

         Assert.Contains("Batch initialized [NIGHTLY]", Run("batch", database, "NIGHTLY", "extract", "load"));
         // The NIGHTLY task 7 is replaced by tasks 1 and 2, named after the arguments in order,
         // while WEEKLY task 8 is untouched; ordering by workflow and then id puts NIGHTLY first.
         Assert.Equal(new[] { "1,extract,NIGHTLY,NOT_STARTED", "2,load,NIGHTLY,NOT_STARTED", "8,,WEEKLY," },
            Sql(database, "SELECT task_id, task_name, workflow_name, status FROM batch_tasktrack ORDER BY 3, 1"));
         // The expected proc_id is this test's own process id, the process that started the
         // program, not the program's own id.
         Assert.Equal(new[] { Environment.ProcessId + "," + Environment.MachineName + "," + Environment.UserName + ",NIGHTLY", "2,,,WEEKLY" },
            Sql(database, "SELECT proc_id, host_name, user_name, workflow_name FROM batch_proctrack ORDER BY 4"));
      }

      [Fact]
      public void FewerThanFourArgumentsPrintTheUsage()
      {
         // Only three arguments are given, one short of the four that the usage line names.
         Assert.Contains("Usage: [user] [data source] [workflow name] [task name]...", Run("batch", "track.db", "NIGHTLY"));
      }

      [Fact]
      public void AFailedStatementRollsBackTheDelete()
      {
         string database = Path.Combine(this.folder, "track.db");

         // Only the schema's first statement runs, and it must create batch_proctrack for this
         // insert to work; a later statement of the program then fails, so row 1 surviving shows
         // the delete was rolled back.
         Sql(database, this.schema.Split(';')[0] + ";INSERT INTO batch_proctrack (proc_id, workflow_name) VALUES (1, 'NIGHTLY');");

         Assert.Contains("Cannot initialize batch [NIGHTLY]", Run("batch", database, "NIGHTLY", "extract"));
         Assert.Equal(new[] { "1" }, Sql(database, "SELECT proc_id FROM batch_proctrack"));
      }

      [Fact]
      public void PasswordForKeyFallsBackToTheDefault()
      {
         string path = Path.Combine(this.folder, "EPBatchFacility.xml");
         File.WriteAllText(path, "<EPBatchFacility><Password key=\"batch\">trackpw</Password></EPBatchFacility>");

         ConfigurationManager.Instance.Initialize(path);

         Assert.Equal("trackpw", ConfigurationManager.Instance.PasswordForKey("batch", "batch"));
         // There is no "nightly" key, so the default comes back; this singleton keeps the loaded
         // file for any later test in the same run.
         Assert.Equal("nightly", ConfigurationManager.Instance.PasswordForKey("nightly", "nightly"));
      }

   }//[BatchInitializeTests]

}//[namespace]
