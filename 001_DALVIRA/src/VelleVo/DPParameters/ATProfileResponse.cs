/*
 * Plain property holders with no logic: a version string, and a response carrying a key, XML text
 * and two file records, each with a name, hash and content string.
 */
using System;

namespace VelleVo.DPParameters
{
   internal class ATProfileVersionResponse
   {
      public string Version { get; set; }
   }

   internal class ATProfileResponse
   {
      public string Key { get; set; }
      public string Xml { get; set; }
      public ATProfileFile IFFile { get; set; }
      public ATProfileFile PresFile { get; set; }
   }

   internal class ATProfileFile
   {
      public string Name { get; set; }
      public string Hash { get; set; }
      public string File { get; set; }
   }
}
