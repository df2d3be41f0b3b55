/*
 * Direction of a copy; CloudCopier uses it to choose reader and writer.
 */
namespace Melretro.IO.Compression
{
   public enum CompressorMode
   {
      Compress = 0,
      Decompress = 1
   }
}
