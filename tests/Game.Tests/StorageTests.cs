using Xunit;

namespace GameTests
{
    public class StorageTests : EngineTest
    {
        [Fact]
        public void SavedDataClassReadsBackEqual()
        {
            // Round-trips the object through bytes. Each field, including the AssetId compared by
            // value, must come back unchanged.
            var progress = new PlayerProfile.QuestProgressData { CompletedAttempts = 3, FailedAttempts = 2, Asset_Id = new AssetId(77) };
            byte[] bytes = new AbstractStorage(progress).ConvertDataStorageObjectToBytes();

            var back = (PlayerProfile.QuestProgressData)AbstractStorage.Load(bytes);

            Assert.Equal(3, back.CompletedAttempts);
            Assert.Equal(2, back.FailedAttempts);
            Assert.Equal(new AssetId(77), back.Asset_Id);
        }
    }
}
