//
// -- Stand-in for Oracle's client and database, handed on to Microsoft.Data.Sqlite:
//    Data Source names the database file; SQLite has no accounts to check.
//
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
   public class OracleConnection
   {
      private readonly SqliteConnection connection;

      public OracleConnection(string connectString)
      {
         DbConnectionStringBuilder     oracleBuilder = new DbConnectionStringBuilder();
         SqliteConnectionStringBuilder sqliteBuilder = new SqliteConnectionStringBuilder();

         oracleBuilder.ConnectionString = connectString;
         sqliteBuilder.DataSource       = (string) oracleBuilder["Data Source"];
         // ReadWrite mode makes Open fail when the database file does not exist, instead of
         // letting SQLite create an empty one.
         sqliteBuilder.Mode             = SqliteOpenMode.ReadWrite;

         this.connection = new SqliteConnection(sqliteBuilder.ToString());
      }

      public void Open()
      {
         this.connection.Open();
      }

      public void Close()
      {
         this.connection.Close();
      }

      public OracleTransaction BeginTransaction(IsolationLevel isolationLevel)
      {
         return new OracleTransaction(this.connection.BeginTransaction(isolationLevel));
      }

      public OracleCommand CreateCommand()
      {
         return new OracleCommand(this.connection.CreateCommand());
      }

   }//[OracleConnection]

   public class OracleTransaction
   {
      internal readonly SqliteTransaction transaction;

      internal OracleTransaction(SqliteTransaction transaction)
      {
         this.transaction = transaction;
      }

      public void Commit()
      {
         this.transaction.Commit();
      }

      public void Rollback()
      {
         this.transaction.Rollback();
      }

   }//[OracleTransaction]

   public class OracleCommand
   {
      private readonly SqliteCommand command;

      internal OracleCommand(SqliteCommand command)
      {
         this.command = command;
      }

      /// <summary>
      /// Only a setter exists, so reading Transaction back, which the real OracleCommand allows,
      /// does not compile against this stub.
      /// </summary>
      public OracleTransaction Transaction
      {
         set
         {
            this.command.Transaction = value.transaction;
         }
      }

      //
      // -- SQLite binds the :name placeholders by name as they stand
      //
      public bool BindByName { get; set; }

      public string CommandText
      {
         set
         {
            this.command.CommandText = value;
         }
      }

      public SqliteParameterCollection Parameters
      {
         get
         {
            return this.command.Parameters;
         }
      }

      public int ExecuteNonQuery()
      {
         return this.command.ExecuteNonQuery();
      }

   }//[OracleCommand]

   public class OracleParameter : SqliteParameter
   {
      public OracleParameter(string name, object value) : base(name, value)
      {
      }

   }//[OracleParameter]

}//[namespace]
