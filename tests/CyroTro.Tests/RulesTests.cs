/*
 * Unit checks of the display rules in the models, the request view model and the value converters,
 * run without driving any page.
 */
using Xamarin.Forms;
using Xunit;

namespace CyroTro.Tests
{
    [Collection("app")]
    public class RulesTests
    {
        [Fact]
        public void ArtistDisplayValues()
        {
            // The description has its tags stripped, its entities decoded and its <br /> turned
            // into a newline; an email on this domain formats as empty.
            var artist = new Artist { description = "<p>Uno&nbsp;&egrave;<br />due</p>", email = "a@gallery-mail.example" };
            Assert.Equal("Uno è" + System.Environment.NewLine + "due", artist.Description);
            Assert.Equal("", artist.FormattedEmail);
            // With no rating set, Rating is "0", and a missing avatar falls back to avatar.png.
            Assert.Equal("0", artist.Rating);
            Assert.Equal("avatar.png", ((FileImageSource)artist.AvatarUriImageSource).File);
            Assert.Null(new Artist().Description);
        }

        [Fact]
        public void EvaluationDisplayValues()
        {
            var evaluation = new Evaluation { base_artwork = "50.7", height_artwork = "70", depth_artwork = "5", status_txt = "In attesa", cataloged_txt = "Catalogata" };
            // The decimal base 50.7 is shown as 50, so the whole part is kept rather than rounded
            // to 51; with no values at all, only two sides appear, as "0x0cm".
            Assert.Equal("50x70x5cm", evaluation.Dimensioni);
            Assert.Equal("In attesa", evaluation.Rating);
            // The status text "In attesa" selects notvalidated.png, and the cataloged text is
            // lower-cased.
            Assert.Equal("notvalidated.png", evaluation.RatingImage);
            Assert.Equal("catalogata", evaluation.Cataloged_Txt);
            Assert.Equal("0x0cm", new Evaluation().Dimensioni);
            Assert.Null(new Evaluation().avatar);
        }

        [Fact]
        public void RequestFormRules()
        {
            var request = new EvaluationViewModel { Base_Artwork = "abc", Height_Artwork = "40", Depth_Artwork = "", Technique = 4, Tipo = 1 };
            // The non-numeric base "abc" and the empty depth both show as 0; technique 4 with type
            // 1 counts as sculpture with a print run.
            Assert.Equal("0x40x0cm", request.Dimensioni);
            Assert.True(request.IsScultura() && request.HasTiratura());
            Assert.Equal("artista sconosciuto", request.Artist);
            Assert.Equal("photo_back.jpg", request.Photo_Back_Name);
        }

        [Fact]
        public void ConvertersMapIndexesAndTexts()
        {
            // Converters map the index -1 to "-", and they map indexes and texts to labels or to
            // visibility flags.
            Assert.Equal("-", new TecnicaConverter().Convert(-1, null, null, null));
            Assert.Equal("da ritoccare", new CondizioniConverter().Convert(1, null, null, null));
            Assert.Equal("più di 100", new TiraturaConverter().Convert(3, null, null, null));
            Assert.Equal(false, new ShowTiraturaConverter().Convert(0, null, null, null));
            Assert.Equal(true, new AnnoConverter().Convert(-1, null, null, null));
            Assert.Equal(false, new StringToBoolConverter().Convert("  ", null, null, null));
            Assert.Equal(false, new EmailStringToBoolConverter().Convert("x@mailhost.example", null, null, null));
            Assert.Equal("\uf096", new BoolConverter().Convert(false, null, null, null));
        }
    }
}
