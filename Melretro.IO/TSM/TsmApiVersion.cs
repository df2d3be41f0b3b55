using System.Runtime.InteropServices;

namespace Melretro.IO.TSM
{
   /// <summary>
   /// TapeAPIversion struct contains information about the TSM API.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 8)]
   internal struct TsmApiVersion
   {
      // The version of this structure. This parameter must be set to sDefaultStructureCodeVersion.
      internal short stVersion;

      /// <summary>
      /// Specifies the version of the API (for example, if this parameter is 5.2.0.0, the version is 5).
      /// </summary>
      internal short version;

      /// <summary>
      /// Specifies the release of the API (for example, if this parameter is 5.2.0.0, the release is 2).
      /// </summary>
      internal short release;

      /// <summary>
      /// Specifies the level of the API (for example, if this parameter is 5.2.0.0, the level is 0).
      /// </summary>
      internal short level;

      /// <summary>
      /// Specifies the sublevel of the API (for example, if this parameter is 5.2.0.0, the sublevel is 0).
      /// </summary>
      internal short subLevel;

      /// <summary>
      /// Specifies if this is a Unicode enabled API (0 for false, non-zero for true)
      /// This can be determined programmatically by checking the UnicodeEnabled member.
      /// </summary>
      internal int unicode;
   }
}
