/*
 * Checks that AbstractStorage round-trips data classes to bytes. The first test restores a single
 * object through the static Load. The second writes a Box holding a char, a list with a null
 * string and a list of nested data classes. It then damages one stored type name and reads the
 * bytes back with Reader, so that elements after an unresolvable entry still load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace GameTests
{
    public class StorageTests : EngineTest
    {
        public class Box : IAbstractStorageDataClass
        {
            [AbstractStorageField] public char Letter;
            [AbstractStorageField] public List<string> Names;
            [AbstractStorageField] public List<PlayerProfile.QuestProgressData> Quests;
            /// <summary>
            /// Initialised, so the nested field always holds an object with no stored fields.
            /// </summary>
            [AbstractStorageField] public Empty Nothing = new Empty();
        }

        public class Empty : IAbstractStorageDataClass
        {
        }

        /// <summary>Reads the key block into an object of this assembly, whose type name the game's Load can't resolve.</summary>
        private class Reader : AbstractStorage
        {
            public Reader(object target) : base(target) { }

            public void Read(byte[] bytes)
            {
                // The stream starts with an int length followed by that many bytes; if the first
                // int is 20, reading starts at byte 24.
                int index = sizeof(int) + BitConverter.ToInt32(bytes, 0);
                Load(bytes, ref index);
            }
        }

        [Fact]
        public void SavedDataClassReadsBackEqual()
        {
            var progress = new PlayerProfile.QuestProgressData { CompletedAttempts = 3, FailedAttempts = 2, Asset_Id = new AssetId(77) };
            byte[] bytes = new AbstractStorage(progress).ConvertDataStorageObjectToBytes();

            var back = (PlayerProfile.QuestProgressData)AbstractStorage.Load(bytes);

            Assert.Equal(3, back.CompletedAttempts);
            Assert.Equal(2, back.FailedAttempts);
            Assert.Equal(new AssetId(77), back.Asset_Id);
        }

        [Fact]
        public void CharsNullElementsAndUnknownNestedTypesKeepTheElementsAfterThem()
        {
            var box = new Box
            {
                Letter = 'Ж',
                Names = new List<string> { "a", null, "b" },
                Quests = new List<PlayerProfile.QuestProgressData> { new PlayerProfile.QuestProgressData { CompletedAttempts = 1 }, new PlayerProfile.QuestProgressData { CompletedAttempts = 2 } },
            };
            byte[] bytes = new AbstractStorage(box).ConvertDataStorageObjectToBytes();
            // The first quest's stored type name no longer resolves.
            string text = Encoding.Latin1.GetString(bytes);
            int at = text.IndexOf("QuestProgressData", StringComparison.Ordinal);
            bytes[at] = (byte)'X';

            var back = new Box();
            new Reader(back).Read(bytes);

            Assert.Equal('Ж', back.Letter);
            Assert.Equal(new[] { "a", null, "b" }, back.Names);
            // Only the entry whose type no longer resolves comes back null; the following quest
            // still reads with its own values.
            Assert.Null(back.Quests[0]);
            Assert.Equal(2, back.Quests[1].CompletedAttempts);
        }
    }
}
