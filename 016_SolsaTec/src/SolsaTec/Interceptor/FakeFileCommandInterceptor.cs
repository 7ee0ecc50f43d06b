/*
 * Drops upstream file-change commands whose path exists on disk as a directory and passes every
 * other command through unchanged. Returning null marks a command as filtered out.
 */
using SolsaTec.Commands;
using System;
using System.IO;
using log4net;
using SolsaTec.Context;

namespace SolsaTec.Interceptor
{
  class FakeFileCommandInterceptor : IInterceptor<ICommand>
  {
    public ICommand Process(ICommand command)
    {
      if (!(command is UpstreamCommand)) return command;

      UpstreamCommand upstreamCommand = (UpstreamCommand) command;
      // The check reads the disk when the command is processed, not when the event happened, so
      // the outcome depends on the path's current state.
      if (upstreamCommand.Type == UpstreamCommandType.FileChange &&
          Directory.Exists(upstreamCommand.RenleniaPath.ToAbsolutePath()))
      {
        // this maybe a fake file change event, we double check
        if (log.IsDebugEnabled)
        {
          log.Debug(upstreamCommand.RenleniaPath + " is a directory. So we filter out these file change events against it");
        }
        return null;
      }

      return upstreamCommand;
    }
    

    private static readonly ILog log = LogManager.GetLogger(typeof(FakeFileCommandInterceptor));
  }
}
