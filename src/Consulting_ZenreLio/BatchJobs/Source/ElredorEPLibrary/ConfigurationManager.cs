/*
 * Loads an XML settings file into one shared document and looks up passwords in it by key.
 * Initialize must run first; until then PasswordForKey searches an empty document and returns the
 * default.
 */
using System.Xml;

namespace ElredorEPLibrary
{
   public class ConfigurationManager
   {
      private static readonly ConfigurationManager instance = new ConfigurationManager();

      private readonly XmlDocument document = new XmlDocument();

      private ConfigurationManager()
      {
      }

      public static ConfigurationManager Instance
      {
         get
         {
            return instance;
         }
      }

      //
      // -- Initialize: load the XML settings file
      //
      public void Initialize(string path)
      {
         // Load replaces whatever an earlier call loaded, and it throws on a missing or malformed
         // file.
         this.document.Load(path);
      }//[Initialize]

      //
      // -- PasswordForKey: <Password key="...">...</Password>
      //
      public string PasswordForKey(string key, string defaultPassword)
      {
         // Password elements match at any depth in document order, so with duplicate keys the
         // first wins, and an empty element gives an empty string rather than the default.
         foreach (XmlElement password in this.document.GetElementsByTagName("Password"))
         {
            if (password.GetAttribute("key") == key)
            {
               return password.InnerText;
            }
         }

         return defaultPassword;
      }//[PasswordForKey]

   }//[ConfigurationManager]

}//[namespace]
