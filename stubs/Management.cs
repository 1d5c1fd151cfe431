//
// -- Stand-in for WMI (System.Management), which only Windows has: it answers
//    "SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = <id>"
//    from the PPid line of /proc/<id>/status.
//
using System.Collections.Generic;
using System.IO;
using ManagementBaseObject = System.Collections.Generic.Dictionary<string, object>;

namespace System.Management
{
   public class ManagementObjectSearcher
   {
      private readonly string query;

      /// <summary>
      /// The scope argument is ignored here, whereas the real searcher connects to that WMI
      /// namespace.
      /// </summary>
      public ManagementObjectSearcher(string scope, string query)
      {
         this.query = query;
      }

      public ManagementObjectCollection Get()
      {
         // Only the text after the last '=' is taken as the process id; the real class evaluates
         // the whole query.
         string                     processId = this.query.Substring(this.query.LastIndexOf('=') + 1).Trim();
         List<ManagementBaseObject> objects   = new List<ManagementBaseObject>();

         foreach (string line in File.ReadLines("/proc/" + processId + "/status"))
         {
            if (line.StartsWith("PPid:"))
            {
               objects.Add(new ManagementBaseObject { { "ParentProcessId", uint.Parse(line.Substring(5)) } });
            }
         }

         return new ManagementObjectCollection(objects);
      }

   }//[ManagementObjectSearcher]

   public class ManagementObjectCollection
   {
      private readonly List<ManagementBaseObject> objects;

      internal ManagementObjectCollection(List<ManagementBaseObject> objects)
      {
         this.objects = objects;
      }

      public ManagementObjectEnumerator GetEnumerator()
      {
         return new ManagementObjectEnumerator(this.objects.GetEnumerator());
      }

      public class ManagementObjectEnumerator
      {
         private List<ManagementBaseObject>.Enumerator enumerator;

         internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator enumerator)
         {
            this.enumerator = enumerator;
         }

         public bool MoveNext()
         {
            return this.enumerator.MoveNext();
         }

         public ManagementBaseObject Current
         {
            get
            {
               return this.enumerator.Current;
            }
         }

      }//[ManagementObjectEnumerator]

   }//[ManagementObjectCollection]

}//[namespace]
