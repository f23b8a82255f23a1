/*
 * Stores a temporary file through CFilesStoreMongo and reads it back by guid; each test works
 * under its own temporary directory, which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using DorsaLix;
using Xunit;

namespace TWS.Tests.DorsaLix
{
    public class CFilesStoreMongoTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tws_files_" + Guid.NewGuid().ToString("N"));
        private readonly IFilesStore _store;

        public CFilesStoreMongoTests()
        {
            Directory.CreateDirectory(_root);
            // The cache lies under the test's root, so Dispose removes it too, and the store gets
            // a database of its own.
            _store = new CFilesStoreMongo(Path.Combine(_root, "cache"), "http://localhost/tws/TWS_Data/Files", CDorsaLixStore.Open());
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void Store_ThenGet_GivesTheFileBack()
        {
            // in capitals: the file's record is kept in lower case
            string guid = Guid.NewGuid().ToString().ToUpper();
            string path = Path.Combine(_root, "report.txt");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4 });

            CResult result = _store.Store(guid, path);

            Assert.True(result.Ok, result.ErrorMessage);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, _store.Get(guid));
        }

        [Fact]
        public void Get_OfAnUnknownGuidGivesNull()
        {
            // A guid that was never stored is expected to give null rather than throw.
            Assert.Null(_store.Get(Guid.NewGuid().ToString()));
        }
    }
}
