/*
 * Drives the member-creation page over HTTP as the board, as an ordinary member and signed out,
 * then checks the stored rows, the subscription and the welcome mail. Submit fills every form
 * field, fixing the birthday, phone and address, so each test varies only name, email, zip code,
 * city, type and position.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;
using static Membersystem.Tests.Site;

namespace Membersystem.Tests
{
    public class CreateMemberTests
    {
        private static Browser Submit(Browser browser, string name, string email, string zipCode, string city,
            string memberType, string position)
        {
            return browser.Post("Name", name, "Email", email, "Birthday", "1990-05-01", "Phone", "22334455",
                "Address", "Vej 1", "ZipCode", zipCode, "City2", city, "MemberType", memberType, "Position", position,
                "Submit", "Opret");
        }

        [Fact]
        public void TheBoardCreatesMembersWhoGetAWelcomeMail()
        {
            var browser = new Browser().SignIn(BoardMember).Get("CreateMember.aspx");
            // The zip-code lookup is called as a JSON page method; the reply wraps the city in a
            // "d" member.
            var city = browser.Call("CreateMember.aspx/ZipCode_OnTextChanged", "{\"zipCode\":\"8000\"}");
            Assert.Equal("{\"d\":\"Aarhus C\"}", city);
            var member = NewEmail();
            var board = NewEmail();

            // Setting __EVENTTARGET to MemberType posts back as though the type list had changed,
            // without creating anyone.
            browser.Post("MemberType", "Medlem", "Position", "Kasserer", "__EVENTTARGET", "MemberType");
            // After the type Medlem is chosen, the position field comes back read-only.
            Assert.Contains("<input type=\"text\" readonly=\"ReadOnly\" name=\"Position\" id=\"Position\" />", browser.Page);
            Assert.StartsWith("Info er sendt til brugerenSuccess", Submit(browser, "Mona Medlem", member, "8000", "Aarhus C", "Medlem", "").Page);
            // The second member gets a freshly loaded form, since the first browser now holds the
            // success page rather than the form.
            Assert.StartsWith("Info er sendt til brugerenSuccess",
                Submit(new Browser().SignIn(BoardMember).Get("CreateMember.aspx"), "Bo Bestyrelse", board, "8000", "Aarhus C", "Bestyrelse", "Kasserer").Page);

            foreach (var email in new[] {member, board})
            {
                var stored = Members.GetMemberObject(email);
                Assert.Equal(BoardMember, stored.ApprovedBy);
                Assert.Equal("Aarhus C", stored.City);
                // The subscription runs one year from today; only the date part is compared.
                Assert.Equal(DateTime.Now.AddYears(1).Date,
                    ((DateTime) Scalar("SELECT Date FROM Subscibtion WHERE MemberId = @p0", stored.Id)).Date);
                var mail = Mail(email, "K19s Venner - Velkommen");
                // One part's headers name logo.png, so the logo travels as an attachment.
                Assert.Contains(mail.Keys, headers => headers.Contains("filename=logo.png"));
                Assert.Contains("Velkommen som medlem af K19s Venner", Encoding.UTF8.GetString(mail.First().Value));
            }
            // The member posted with an empty position is stored with "", and the board member
            // keeps Kasserer.
            Assert.Equal("", Members.GetMemberObject(member).Position);
            Assert.Equal("Kasserer", Members.GetMemberObject(board).Position);
        }

        [Fact]
        public void BadFormsUsedEmailsAndOthersThanTheBoardAreTurnedAway()
        {
            var browser = new Browser().SignIn(BoardMember).Get("CreateMember.aspx");
            var email = NewEmail();
            // An empty name and the three-digit zip 800 give both messages in that order, each
            // ended by <br />, and nobody is stored.
            Submit(browser, "", email, "800", "Aarhus C", "Medlem", "");
            Assert.Contains("<span id=\"errorlabel\">Navn må ikke være tomt<br />Postnummer skal have 4 tal<br /></span>", browser.Page);
            Assert.Equal("User not found", Members.GetMemberType(email));

            // BoardMember's email already exists, so the form is refused with the reused-email
            // message.
            Submit(browser, "Bente Igen", BoardMember, "8000", "Aarhus C", "Medlem", "");
            Assert.Contains("<span id=\"errorlabel\">E-mail er allerede brugt</span>", browser.Page);

            var member = new Browser().SignIn(AddMember("Mie Medlem"));
            // A browser that never signed in and an ordinary member are both sent to
            // /Default.aspx.
            Assert.Equal("/Default.aspx", new Browser().Get("CreateMember.aspx").Url);
            Assert.Equal("/Default.aspx", member.Get("CreateMember.aspx").Url);
            browser.Get("CreateMember.aspx");
            member.Url = browser.Url;
            // The member's browser posts the board's loaded form under its own session; the post
            // is redirected and the email stays unknown.
            member.Page = browser.Page;
            Assert.Equal("/Default.aspx", Submit(member, "Mads Medlem", email, "8000", "Aarhus C", "Medlem", "").Url);
            Assert.Equal("User not found", Members.GetMemberType(email));
            // Cancel leaves the form for the start page.
            Assert.Equal("/Default.aspx", browser.Get("CreateMember.aspx").Post("Cancel", "Annuller").Url);
        }
    }
}
