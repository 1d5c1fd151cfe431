/*
 * Keeps one shared BatchTrackManager, reached through Instance, that records a login and a data
 * source; both stay empty strings until Initialize is called, and each later call overwrites them.
 */
namespace ElredorEPLibrary
{
   public class BatchTrackManager
   {
      private static readonly BatchTrackManager instance = new BatchTrackManager();

      private string login      = string.Empty;
      private string dataSource = string.Empty;

      private BatchTrackManager()
      {
      }

      public static BatchTrackManager Instance
      {
         get
         {
            return instance;
         }
      }

      //
      // -- Initialize: the login and data source of the batch tracking
      //
      public void Initialize(string login, string dataSource)
      {
         this.login      = login;
         this.dataSource = dataSource;
      }//[Initialize]

   }//[BatchTrackManager]

}//[namespace]
