/*
 * Packages an AccessMode and optional payload bytes as a driver command for the client library.
 */
namespace Core {
    internal class DriverCommand : DriverClientLibrary.IDriverCommand {
        private readonly int type;
        private readonly byte[] data;

        public DriverCommand(AccessMode mode, byte[] data = null) {
            // Stored as the integer value; ToString casts it back to AccessMode.
            type = (int) mode;
            this.data = data;
        }

        public int Type {
            get { return type; }
        }

        public byte[] Data {
            get { return data; }
        }

        public override string ToString() {
            return string.Format("Message: {0}", (AccessMode) Type);
        }
    }
}
