/*
 * Pairs a deleted command with the command that follows it, forming one event with a source path
 * and a destination path. A first command that is not deleted becomes a finished Create event. A
 * deleted first command becomes a Delete event that stays open for exactly one more command.
 * _hasDestObject marks the handler as closed, and after that every command is refused.
 */
namespace Downstream
{
    using SolsaTec.Commands;
    using SolsaTec.Event;
    using SolsaTec.Event.Handler;
    using log4net;
    using SyvoNor.Utils;
    using OperationType = SolsaTec.Common.OperationType;
    using System.Collections.Generic;

    /// <summary>
    /// 用作监控 MOVE 操作的状态机
    /// </summary>
    internal class OperationSequenceEventHandler : IEventHandler
    {
        private DownstreamEvent _theEvent;
        private bool _hasDestObject = false;
        private OperationType _prevOperationType;

        public OperationSequenceEventHandler()
        {
        }

        private static readonly ILog _log = LogManager.GetLogger(typeof(OperationSequenceEventHandler));

        public bool HandleEvent(ServerAppCommand curCmd)
        {
            if (_theEvent == null)
            {
                // The first command's type is kept so that the pairing command can be required to
                // match it.
                _prevOperationType = curCmd.OpType;
                _theEvent = new DownstreamEvent(curCmd);
                if (!curCmd.Deleted)
                {
                    _theEvent.Type = OperationType.Create;
                    _hasDestObject = true;
                    return true;
                }
                else
                {
                    _theEvent.Type = OperationType.Delete;
                }

                return true;
            }

            if (_hasDestObject)
            {
                return false;
            }

            switch (curCmd.OpType)
            {
                case OperationType.Rename:
                case OperationType.Move:
                    break;
                default:
                    _hasDestObject = true;
                    break;
            }

            // The pairing command's EventID must be one less than the first command's, for example
            // 9 after 10. Any other ID closes the handler and refuses the command.
            if (_theEvent.EventId - curCmd.EventID != 1L)
            {
                _hasDestObject = true;
                return false;
            }

            Preconditions.CheckArgument(!curCmd.Deleted, StringPool.GetString(160243));
            // NOTE: 对于DELETE类型的事件和第一个事件构成一次操作, 从第二个事件
            // 获取操作的类型
            Preconditions.CheckArgument(curCmd.OpType == _prevOperationType, StringPool.GetString(160322), curCmd.OpType, _prevOperationType);
            // For example, a deleted Move at /a with ID 10 followed by a non-deleted Move at /b
            // with ID 9 gives one Move event from /a to /b.
            _theEvent.DestPath = curCmd.RenleniaPath;
            _theEvent.Type = curCmd.OpType;
            _hasDestObject = true;
            return true;
        }

        public List<DownstreamEvent> Export()
        {
            var e = Preconditions.CheckNotNull(_theEvent, StringPool.GetString(160391));
            return new List<DownstreamEvent>(1) {_theEvent};
        }
    }
}
