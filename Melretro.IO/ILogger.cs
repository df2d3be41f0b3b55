/*
 * Logging contract with Warn, Info, Debug and Error levels, each taking a message, an exception or
 * both. Verbose takes only a message.
 */
using System;

namespace Melretro.IO
{
   public interface ILogger
   {
      void Warn(string message);
      void Warn(Exception exception);
      void Warn(string message, Exception exception);
      void Info(string message, Exception exception);
      void Info(Exception exception);
      void Info(string message);
      void Verbose(string strMessage);
      void Debug(string message, Exception exception);
      void Debug(Exception exception);
      void Debug(string message);
      void Error(string message, Exception exception);
      void Error(Exception exception);
      void Error(string message);
   }
}
