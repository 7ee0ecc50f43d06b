/*
 * Supplies a FileUpdater whose streams are wrapped first by ApiEndpoints.WrapInputStream and then
 * by ProgressStream, so the given callback receives the byte count of every read.
 */
using System;
using System.IO;
using SolsaTec.Common;
using SolsaTec.Helpers;

namespace
    Downstream {
internal class
    ProgressStreamProvider
    : FileUpdater {
    private readonly Action<long>
        progressCallback;

    internal ProgressStreamProvider(Action<long>
        callback) {
        progressCallback = callback;
    }

    protected override Stream
        WrapStream(RenleniaPath path, Stream
            stream) {
        return new ProgressStream(
            ApiEndpoints.WrapInputStream(stream),
            progressCallback);
    }
}
}
