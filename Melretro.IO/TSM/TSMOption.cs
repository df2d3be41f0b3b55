namespace Melretro.IO.TSM
{
   /// <summary>
   /// Enumerated type that defines what options to set for TSM.
   /// </summary>
   public enum TSMOption
   {
      /// <summary>
      /// Option that specifies the node name of the node that owns data when backup and restore operations
      /// are performed. When you use the asnodename option with the host option, you can back up,
      /// archive, restore, and retrieve data on a remote workstation.
      /// </summary>
      AsNodeName,

      /// <summary>
      /// Option that specifies your client node name.
      /// </summary>
      ClientNode,

      /// <summary>
      /// Option that specifies the client owner password.
      /// </summary>
      ClientOwnerPassword,

      /// <summary>
      /// Option that specifies what file system to use. If you use the filesystem option to specify a file space
      /// that supports file systems, restore file systems at or before point in time and the file system is deleted 
      /// or renamed at the point in time, these file systems are inactive.
      /// </summary>
      Filespace,

      /// <summary>
      /// Option that specifies the high-level name of the object to act on, when specifying an object name.
      /// Typically, the high-level value is used to specify the file system where a file resides or the directory path 
      /// to the object that is being acted on
      /// </summary>
      HighLevel,

      /// <summary>
      /// Option that specifies the low-level name of the object to act on, when specifying an object name.
      /// Typically, the low-level value is used to specify the file name or the rest of the directory path to the object
      /// that is being acted on.
      /// </summary>
      LowLevel,

      /// <summary>
      /// Option that designates the path to find the dsm.opt file. Note that this is where the directory is
      /// found, not just the full path to the dsm.opt file.
      /// </summary>
      ConfigFile,

      /// <summary>
      /// Option that includes both active and inactive objects for processing.
      /// </summary>
      IncludeInactive,

      /// <summary>
      /// Option to act on a single backup object instead of the most current copy.
      /// </summary>
      Id,

      /// <summary>
      /// Option that specifies the management class of one or more objects that are selected for processing 
      /// that supports management classes in operations outside the Tivoli Storage Manager client.
      /// </summary>
      ManagementClass,

      /// <summary>
      /// Option that specifies the management class of one or more objects that are selected for processing 
      /// that supports management classes in operations outside the Tivoli Storage Manager client.
      /// </summary>
      CopyGroup,

      /// <summary>
      /// Option that specifies the estimated objectsize that Tivoli Storage Manager uses to determine 
      /// if data is stored on the tape, the tape device buffer, it is spooled to a disk, or it is sent directly 
      /// to a disk storage pool.
      /// </summary>
      EstimatedObjectSize,

      /// <summary>
      /// Option to force a new password to be generated.
      /// </summary>
      PasswordGenerate,

      /// <summary>
      /// Option that specifies the server hostname or IP address to connect to.
      /// </summary>
      TcpServerAddress,

      /// <summary>
      /// Option that specifies the Tivoli Storage Manager server TCP/IP port.
      /// </summary>
      TcpPort,

      /// <summary>
      /// Option that specifies the Tivoli Storage Manager admin user ID.
      /// </summary>
      TsmAdminUser,

      /// <summary>
      /// Option that specifies the Tivoli Storage Manager user's ID password.
      /// </summary>
      TsmAdminPassword
   }
}
