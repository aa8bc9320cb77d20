/*
 * Runs create, edit, list and remove round trips through SettingsManager against the shared
 * database fixture, one for camera feeds and one for preset messages. Each test tags its row with
 * a fresh Guid, so it finds that row by value among rows that other tests or runs may leave
 * behind. Later steps then use the id the database assigned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ConciergeDatabase.v2;
using ConciergeDatabase.v2.Settings;
using Xunit;

namespace Concierge.Tests.ConciergeDatabase
{
    [Collection("ConciergeDatabase")]
    public class SettingsTests
    {
        /// <summary>
        /// No field is kept here. The constructor only checks that the shared server came up, so
        /// every test fails early if it did not.
        /// </summary>
        public SettingsTests(ServerFixture server)
        {
            Assert.Equal(Global.Status.Success, server.Status);
        }

        [Fact]
        public async Task ACameraFeed_IsAddedEditedListedAndRemoved()
        {
            string uri = "rtsp://127.0.0.1/" + Guid.NewGuid();
            Assert.True(await SettingsManager.AddCameraFeed(new CameraFeed { Uri = uri, Description = "Front door", isDoor = true, DoorIpAddress = "127.0.0.1", DoorPort = 80, DoorNumber = 1 }));
            CameraFeed feed = (await SettingsManager.ListCameraFeeds()).Single(c => c.Uri == uri);

            feed.Description = "Car park";
            // Setting nullable fields to null checks that an edit writes nulls through. DoorNumber
            // is left alone and must keep its value of 1.
            feed.isDoor = null;
            feed.DoorPort = null;
            Assert.True(await SettingsManager.EditCameraFeed(feed));
            CameraFeed edited = (await SettingsManager.ListCameraFeeds()).Single(c => c.CameraId == feed.CameraId);
            Assert.Equal("Car park", edited.Description);
            Assert.Null(edited.isDoor);
            Assert.Null(edited.DoorPort);
            Assert.Equal(1, edited.DoorNumber);

            Assert.True(await SettingsManager.RemoveCameraFeed(feed.CameraId));
            // A second remove of the same id returns false, so the result tells whether a row was
            // actually deleted.
            Assert.False(await SettingsManager.RemoveCameraFeed(feed.CameraId));
            Assert.DoesNotContain(await SettingsManager.ListCameraFeeds(), c => c.CameraId == feed.CameraId);
        }

        [Fact]
        public async Task APresetMessage_GetsItsIdAddedToTheTitle_AndIsEditedAndRemoved()
        {
            string content = "Parcel " + Guid.NewGuid();
            Assert.True(await SettingsManager.AddPresetMessage("Parcel", content));
            PresetMessage message = (await SettingsManager.ListPresetMessages()).Single(m => m.MessageContent == content);
            // The stored title is the given title with the new id appended: title "Parcel" with id
            // 12 is stored as "Parcel12".
            Assert.Equal("Parcel" + message.PresetMessageId, message.Title);

            message.MessageContent = content + " edited";
            Assert.True(await SettingsManager.EditPresetMessage(message));
            Assert.Contains(await SettingsManager.ListPresetMessages(), m => m.PresetMessageId == message.PresetMessageId && m.MessageContent == content + " edited");

            Assert.True(await SettingsManager.RemovePresetMessage(message.PresetMessageId));
            Assert.DoesNotContain(await SettingsManager.ListPresetMessages(), m => m.PresetMessageId == message.PresetMessageId);
        }
    }
}
