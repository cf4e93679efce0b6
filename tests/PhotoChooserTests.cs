using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs that take a photo through the phone's chooser, in the start program: the chooser leaves the program
    /// and comes back with the first picture of the phone's pictures folder (put there in the run's isolated storage).
    /// </summary>
    [Collection("IsolatedStorage")]
    public class PhotoChooserTests
    {
        /// <summary>A folder for a run whose phone holds one picture (120×90 PNG) at c:\data\users\public\pictures\camera roll.</summary>
        private static (string folder, byte[] picture) PhoneWithAPicture()
        {
            var folder = Path.Combine(Path.GetTempPath(), "servers-" + Guid.NewGuid().ToString("N"));
            var pictures = Directory.CreateDirectory(Path.Combine(folder, "IsolatedStorage", "c", "data", "users", "public", "pictures", "camera roll"));
            var picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAHgAAABaCAAAAABWa80zAAAAIUlEQVR42u3BMQEAAADCoPVPbQdvoAAAAAAAAAAAAADgMSqKAAFo7agbAAAAAElFTkSuQmCC");
            File.WriteAllBytes(Path.Combine(pictures.FullName, "WP_20261214_001.png"), picture);
            return (folder, picture);
        }

        [Fact]
        public void PhotoChosenForAPlaceIsShownThenUploaded()
        {
            var (folder, _) = PhoneWithAPicture();

            var output = ServersTests.Run("CydeNo.App", ServersTests.Concat(ServersTests.MapsSignedUp, new[]
                {
                    "nav /PlaceDetails?placeId=2", "until Place pivot photos addyourown", "tap Place pivot photos addyourown",
                    "until ConfirmPhotoUploadPage", "until ok 30000", "show", "tap ok", "until PlaceDetails", "until ImageSource 30000", "show"
                }), folder: folder);

            var shows = Regex.Split(output, "(?=page: )");
            Assert.Contains("task: PhotoChooserTask", output);
            // Back from the chooser with the picture, the page offers to send it; sent, the place shows it among its photos.
            Assert.Contains("page: CydeNo.UIProcess.ConfirmPhotoUploadPage", shows[1]);
            Assert.Contains("text: ok", shows[1]);
            Assert.Contains("page: CydeNo.UIProcess.PlaceDetails", shows[2]);
            Assert.Contains("named: ImageSource (Image)", shows[2]);
            Assert.DoesNotContain("message:", output);
        }

        [Fact]
        public void CarPhotoTakenIsKeptWithTheCarsDetails()
        {
            var (folder, picture) = PhoneWithAPicture();

            // The car page opens only with a position fix, which the receiver reports a second after the map page starts
            // positioning; no element shows it.
            var output = ServersTests.Run(null, ServersTests.Concat(ServersTests.SkipFirstUse, new[]
            {
                "wait 3000", "tap MyCarLocationTile", "until OkButton 30000", "tap OkButton", "until DetailsItem 30000", "tap DetailsItem",
                "until tap to take a photo 30000", "tap tap to take a photo", "until delete photo 30000", "show"
            }), folder: folder);

            Assert.Contains("task: CameraCaptureTask", output);
            Assert.Contains("page: Drive.Pages.MyCarLocationDetailsPage", output);
            Assert.Contains("text: delete photo", output);
            Assert.Equal(picture, File.ReadAllBytes(Path.Combine(folder, "IsolatedStorage", "CarLocation.Image.jpg")));
        }
    }
}
