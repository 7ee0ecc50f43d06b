using System;
using System.IO;
using System.Linq;
using System.Threading;
using Renlenia.StorageProvider;
using Xunit;
using static Renlenia.StorageProvider.CfApi;

namespace Shell.Tests
{
    [Collection("cloud files")]
    public class StorageProviderTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "shell-sr-" + Guid.NewGuid().ToString("N"));
        private long connectionKey;

        public StorageProviderTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            CloudSyncRootService.DisconnectSyncRoot(connectionKey);
            Directory.Delete(root, true);
        }

        private void Connect(CF_CALLBACK fetchData)
        {
            var table = new[]
            {
                new CF_CALLBACK_REGISTRATION { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA, Callback = fetchData },
                new CF_CALLBACK_REGISTRATION { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NONE }
            };
            connectionKey = CloudSyncRootService.ConnectSyncRootCallbacks(root, 1, table);
        }

        [Fact]
        public void PlaceholderIsHydratedThroughTheProviderCallback()
        {
            var content = Enumerable.Range(0, 300 * 1024).Select(i => (byte)(i * 7)).ToArray();
            Connect((ref CF_CALLBACK_INFO info, ref CF_CALLBACK_PARAMETERS parameters) =>
            {
                using (var source = new MemoryStream(content))
                {
                    DataTransferService.CopyStreamWithProgress(source, 0, content.Length, info.VolumeDosName + info.NormalizedPath,
                        info.ConnectionKey, info.TransferKey, CancellationToken.None);
                }
            });
            var path = Path.Combine(root, "report.bin");
            CloudFileService.Create(path, false, DateTime.Now, DateTime.Now, content.Length, 77, true);

            Assert.Equal(77, CloudFileService.GetPlaceholderFileId(path));
            Assert.True(CloudFileService.HydratePlaceholder(path, out var error), error);
            Assert.Equal(content, File.ReadAllBytes(path));
        }

        [Fact]
        public void FailedFetchFailsTheHydration()
        {
            Connect((ref CF_CALLBACK_INFO info, ref CF_CALLBACK_PARAMETERS parameters) =>
                DataTransferService.TransferData(info.ConnectionKey, info.TransferKey, null, 0, parameters.Union.FetchData.RequiredLength,
                    unchecked((int)0xC000CF12), CancellationToken.None));
            var path = Path.Combine(root, "offline.bin");
            CloudFileService.Create(path, false, DateTime.Now, DateTime.Now, 10, 5, true);

            Assert.False(CloudFileService.HydratePlaceholder(path, out var error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void MetadataUpdateKeepsThePlaceholderId()
        {
            var path = Path.Combine(root, "notes.txt");
            CloudFileService.Create(path, false, DateTime.Now, DateTime.Now, 3, 77, true);

            CloudFileService.UpdatePlaceholderInfo(path, new CF_FS_METADATA());

            Assert.Equal(77, CloudFileService.GetPlaceholderFileId(path));
        }

        [Fact]
        public void PinStateRecursesAndSkipsWhenUnchanged()
        {
            var folder = Path.Combine(root, "folder");
            CloudFileService.Create(folder, true, DateTime.Now, DateTime.Now, 0, 1, true);
            CloudFileService.Create(Path.Combine(folder, "child.txt"), false, DateTime.Now, DateTime.Now, 3, 2, true);

            Assert.True(CloudFileService.TrySetPinState(folder, CF_PIN_STATE.Pinned));
            Assert.Equal(CF_PIN_STATE.Pinned, CloudFileService.GetPlaceholderBasicInfo(Path.Combine(folder, "child.txt")).PinState);
            Assert.False(CloudFileService.TrySetPinState(folder, CF_PIN_STATE.Pinned));

            var plain = Path.Combine(root, "plain.txt");
            File.WriteAllText(plain, "x");
            Assert.False(CloudFileService.TrySetPinState(plain, CF_PIN_STATE.Pinned));
        }
    }
}
