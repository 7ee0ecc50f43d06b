using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SyvoNor.DataStructure;
using SyvoNor.Utils;
using Xunit;

namespace SyvoNor.Tests
{
    public class CipherTests
    {
        [Fact]
        public void Aes128RoundTripAndWrongKey()
        {
            byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef");
            // A fixed IV, for which the wrong key below gives bad padding (with a random one it can pass by chance).
            byte[] iv = Encoding.ASCII.GetBytes("fixed IV for AES");
            byte[] plain = Encoding.UTF8.GetBytes("LAN sync header");

            byte[] cipher = CipherUtils.AES128Encrypt(plain, key, iv);
            Assert.NotEqual(plain, cipher);
            Assert.Equal(plain, CipherUtils.AES128Decrypt(cipher, key, iv));

            // The stream transform used for file bodies agrees with the block calls.
            using (var decrypt = new CryptoStream(new MemoryStream(cipher), CipherUtils.CreateAES128Transform(key, iv, false), CryptoStreamMode.Read))
            using (var result = new MemoryStream())
            {
                decrypt.CopyTo(result);
                Assert.Equal(plain, result.ToArray());
            }

            byte[] wrongKey = Encoding.ASCII.GetBytes("fedcba9876543210");
            Assert.ThrowsAny<CryptographicException>(() => CipherUtils.AES128Decrypt(cipher, wrongKey, iv));
        }

        [Fact]
        public void HmacSha256IsLowerCaseHex()
        {
            // RFC 4231, test case 2.
            string mac = StringUtils.ToHMACSHA256(Encoding.ASCII.GetBytes("what do ya want for nothing?"), Encoding.ASCII.GetBytes("Jefe"));
            Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843", mac);
        }
    }

    public class CollectionTests
    {
        [Fact]
        public void BlockingQueueWaitsForItemsAndForRoom()
        {
            var queue = new BlockingQueue(1);
            object taken = null;
            var consumer = new Thread(() => taken = queue.Dequeue());
            consumer.Start();
            Assert.False(consumer.Join(200));
            queue.Enqueue("a");
            Assert.True(consumer.Join(2000));
            Assert.Equal("a", taken);

            queue.Enqueue("b");
            var producer = new Thread(() => queue.Enqueue("c"));
            producer.Start();
            Assert.False(producer.Join(200));
            Assert.Equal("b", queue.Dequeue());
            Assert.True(producer.Join(2000));
            Assert.Equal("c", queue.Dequeue());
        }

        [Fact]
        public void LruMapDropsTheLeastRecentlyUsedEntry()
        {
            var map = new LRUMap<string, int>(2);
            map.Put("a", 1);
            map.Put("b", 2);
            Assert.Equal(1, map.Get("a"));
            map.Put("c", 3);

            Assert.Equal(0, map.Get("b"));
            var values = new List<int>();
            map.CopyValuesTo(values);
            Assert.Equal(new[] { 3, 1 }, values);
        }

        [Fact]
        public void PathTrieMatchesAncestorsAndDescendants()
        {
            var trie = new PathTrie<object>();
            trie.Put(@"C:\Sync\Docs", new object());

            Assert.True(trie.PrefixMatch(@"c:\sync\docs\a.txt"));
            Assert.False(trie.PrefixMatch(@"C:\Sync\Docs2"));
            Assert.False(trie.PrefixMatch(@"C:\Sync"));
            Assert.True(trie.FullyAssociateMatch(@"C:\Sync"));
            Assert.True(trie.Remove(@"C:\Sync\Docs"));
            Assert.False(trie.FullyAssociateMatch(@"C:\Sync"));
        }

        [Fact]
        public void DequeFileKeepsOrderAcrossItsDiskSegment()
        {
            // Two items fit in memory; the rest go to the SQLite file between head and tail.
            var deque = new DequeFile<string>(2, Path.GetTempPath());
            for (int i = 1; i <= 6; i++)
            {
                deque.AddLast("item" + i);
            }
            deque.AddFirst("item0");

            var taken = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                taken.Add(deque.RemoveFirst());
            }
            taken.Add(deque.RemoveLast());
            Assert.Equal(new[] { "item0", "item1", "item2", "item3", "item6" }, taken);
            Assert.Equal("item4", deque.RemoveFirst());
            Assert.Equal("item5", deque.RemoveFirst());
        }

        [Fact]
        public void VarIntRoundTrip()
        {
            var buffer = new byte[VarInt.VarIntSize(300) + VarInt.VarIntSize(1)];
            int end = VarInt.PutVarInt(1, buffer, VarInt.PutVarInt(300, buffer, 0));
            Assert.Equal(buffer.Length, end);

            var values = new int[2];
            VarInt.GetVarInt(buffer, VarInt.GetVarInt(buffer, 0, values, 0), values, 1);
            Assert.Equal(new[] { 300, 1 }, values);
        }
    }

    public class PathRuleTests
    {
        [Fact]
        public void IsDescendantComparesWholeSegments()
        {
            Assert.True(DirectoryUtils.IsDescendant(@"C:\Sync", @"c:\sync\a\b", false));
            Assert.False(DirectoryUtils.IsDescendant(@"C:\Sync", @"C:\Sync2\a", false));
            Assert.True(DirectoryUtils.IsDescendant(@"C:\Sync\", @"C:\Sync", true));
            Assert.False(DirectoryUtils.IsDescendant(@"C:\Sync", @"C:\Sync", false));
        }

        [Fact]
        public void NormalizedPathsIncludeTheRootOnly()
        {
            Assert.True(DirectoryUtils.IsNormalized("/", '/'));
            Assert.True(DirectoryUtils.IsNormalized("/a/b", '/'));
            Assert.True(DirectoryUtils.IsNormalized(@"C:\Sync\a", '\\'));
            Assert.False(DirectoryUtils.IsNormalized("/a/", '/'));
            Assert.False(DirectoryUtils.IsNormalized("/a//b", '/'));
            Assert.False(DirectoryUtils.IsNormalized("/a/../b", '/'));
            Assert.False(DirectoryUtils.IsNormalized(@"\\server\share", '\\'));
        }

        [Fact]
        public void HResultOfWin32ErrorConvertsBack()
        {
            int hr = HResultUtils.GetHRFromWin32Error(376);
            Assert.Equal(unchecked((int)0x80070178), hr);
            Assert.True(HResultUtils.TryConvertToWin32ErrorCode(hr, out int error));
            Assert.Equal(376, error);
            Assert.False(HResultUtils.TryConvertToWin32ErrorCode(unchecked((int)0x8000FFFF), out _));
        }

        [Fact]
        public void AtomicWriteReplacesTheWholeFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "config.json");
            var atomic = new Atomic();
            atomic.Write(path, s => s.Write(new byte[] { 1, 2, 3 }, 0, 3), true);
            atomic.Write(path, s => s.WriteByte(9), true);

            byte[] read = null;
            atomic.Read(path, s => { var m = new MemoryStream(); s.CopyTo(m); read = m.ToArray(); });
            Assert.Equal(new byte[] { 9 }, read);
            Assert.False(File.Exists(path + ".tmp"));
            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }
}
