using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   using TSMOBJNAME = ObjectName;

   /// <summary>
   /// ObjectName structure holds the file space, high level, low level, object type and directory 
   /// delimiter information that makes up a Tivoli Storage Manager object name structure. 
   /// This information uniquely identifies a   Tivoli Storage Manager object.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
   [System.Serializable]
   public struct ObjectName
   {
      // Specifies the file space where the object is stored on Tivoli Storage Manager. The file space should not
      // include the path.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 1024)]
      public string fs;

      // Specifies partial path and directory information for the object being queried or deleted. In Windows,
      // if the file is C:\Temp\test.txt, the highLevel would be c:\ and the lowLevel would be Temp.
      // In UNIX, if the file is Users/tester/1/data, the highLevel would be Users and the lowLevel would 
      // be /tester/1/data. At any rate, the directory delimiter must match the 'bslash' option.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 1024)]
      public string hl;

      // Specifies partial path and directory information for the object being queried or deleted. In Windows,
      // if the file is C:\Temp\test.txt, the highLevel would be c:\ and the lowLevel would be Temp.
      // In UNIX, if the file is Users/tester/1/data, the highLevel would be Users and the lowLevel would 
      // be /tester/1/data. At any rate, the directory delimiter must match the 'bslash' option.
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1 + 256)]
      public string ll;

      // Specifies the type of the object. An object of type file has a valid directory delimiter to fill up the hl
      // parameter. An object of type directory has null in its hl parameter.
      public byte objType;

      // Specifies the directory delimiter for the object. For example, use this delimiter to search an object
      // with a TSM dsmQuery call.
      public char dirDelimiter;
   }
}
