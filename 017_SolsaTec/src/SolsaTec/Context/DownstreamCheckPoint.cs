/*
 * Immutable result of a checkpoint query. Safe is true only when the object is built with an event
 * id; the parameterless form means no id may be recorded, and CheckPointEventId then stays 0.
 */
namespace SolsaTec.Context {
    public class DownstreamCheckPoint {
        private readonly bool safe;
        private readonly long checkPointEventId;

        public DownstreamCheckPoint()
        {
            safe = false;
            checkPointEventId = 0;
        }

        public DownstreamCheckPoint(long checkPointEventId)
        {
            this.safe = true;
            this.checkPointEventId = checkPointEventId;
        }

        public bool Safe => this.safe;

        public long CheckPointEventId => this.checkPointEventId;
    }
}
