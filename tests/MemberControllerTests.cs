/*
 * Calls the shared MemberController directly and checks its return strings against the rows read
 * back through Site.Scalar. Each test makes its own members with fresh emails, so data from
 * earlier runs does not disturb it. Between them the tests cover lookups, profile edits,
 * validation messages, archiving, search, accepting and declining pending members, invoices,
 * invoice details, verification codes and error logging.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Membersystem.Tests.Site;

namespace Membersystem.Tests
{
    public class MemberControllerTests
    {
        [Fact]
        public void AddedMemberIsStoredWithASubscription()
        {
            var email = AddMember("Lene Opslag");
            var member = Members.GetMemberObject(email);

            Assert.Equal("Lene Opslag", Members.GetMemberObject(member.Id).Name);
            // Twenty concurrent lookups through the one static controller must all find the type.
            Parallel.For(0, 20, i => Assert.Equal("Medlem", Members.GetMemberType(email)));
            Assert.Equal("Vej 1", Members.GetMember(email)["Address"]);
            Assert.Equal("Medlem", Members.GetMemberType(email));
            // An unknown email gives the text "User not found", not null or an exception.
            Assert.Equal("User not found", Members.GetMemberType(NewEmail()));
            Assert.Equal(BoardMember, member.ApprovedBy);
            Assert.Equal(DateTime.Now.AddYears(1).Date,
                ((DateTime) Scalar("SELECT Date FROM Subscibtion WHERE MemberId = @p0", member.Id)).Date);
        }

        [Fact]
        public void EditProfileStoresTheFieldsWithTheCityOfTheZipCode()
        {
            var email = AddMember("Erik Gammel");
            var id = Members.GetMemberObject(email).Id.ToString();

            // The city argument is ignored: zip 9000 stores Aalborg, as the next assertions show.
            Assert.Equal("accepted", Members.EditProfile(id, "Erik Ny", email, "1991-02-03", "11223344", "Ny Vej 2",
                "forkert by", "9000", "Medlem", null));

            var member = Members.GetMemberObject(email);
            Assert.Equal(new[] {"Erik Ny", "Ny Vej 2", "Aalborg", "9000", "11223344"},
                new[] {member.Name, member.Address, member.City, member.ZipCode, member.Phone});
            Assert.Equal(new DateTime(1991, 2, 3), member.Birthday);
            // Passing null as the last argument leaves Role as SQL NULL, which Npgsql reads back
            // as DBNull.Value.
            Assert.Equal(DBNull.Value, Scalar("SELECT Role FROM Member WHERE Id = @p0", member.Id));
        }

        [Fact]
        public void BadInputIsRefusedWithItsMessagesAndChangesNothing()
        {
            var email = AddMember("Ulla Uændret");
            var id = Members.GetMemberObject(email).Id.ToString();

            // Three failures at once: a blank name, a bad email and the zip 123.
            var edit = Members.EditProfile(id, " ", "ikke-en-mail", "1990-05-01", "1", "Vej", "By", "123", "Medlem", "");
            var add = Members.AddMember("Navn", NewEmail(), "1990-05-01", "1", "Vej", "By", "80a0", "Medlem", BoardMember, null);

            // The messages are concatenated in field order, each ended by <br />, and the member's
            // name stays unchanged.
            Assert.Equal("Navn må ikke være tomt<br />E-mail er ikke godkendt<br />Postnummer skal have 4 tal<br />", edit);
            // 80a0 has four characters, so it passes the length check and fails only the
            // digits-only check.
            Assert.Equal("Postnummer skal kun indeholde nummer<br />", add);
            Assert.Equal("Ulla Uændret", Members.GetMemberObject(email).Name);
            // ArchiveUser validates the email before touching the database.
            Assert.Equal("Email er ikke godkendt<br />", Members.ArchiveUser("ikke-en-mail"));
        }

        [Fact]
        public void ArchiveUserTogglesBetweenArkiveretAndMedlem()
        {
            var email = AddMember("Arne Arkiv");

            // Each call flips the type, Medlem to Arkiveret and back, with the same success text
            // both times.
            Assert.Equal("Brugeren blev ændret", Members.ArchiveUser(email));
            Assert.Equal("Arkiveret", Members.GetMemberType(email));
            Assert.Equal("Brugeren blev ændret", Members.ArchiveUser(email));
            Assert.Equal("Medlem", Members.GetMemberType(email));
            Assert.Equal("Bruger er ikke fundet i databasen", Members.ArchiveUser(NewEmail()));
        }

        [Fact]
        public void SearchMemberFindsTheNamesThatHoldTheText()
        {
            // Eight hex characters from a new GUID make a name fragment that no other member
            // should hold, so the search must return exactly this one email.
            var text = Guid.NewGuid().ToString("N").Substring(0, 8);
            var email = AddMember("Søren " + text + "sen");

            Assert.Equal(new[] {email}, Members.SearchMember(text).Select(m => m.Email));
        }

        [Fact]
        public void OnlyTheBoardAcceptsOrDeclinesPendingMembers()
        {
            // Members added as Deaktiveret count as pending, which GetNonActivatedMembers lists.
            var accepted = Members.GetMemberObject(AddMember("Pia Ventende", "Deaktiveret")).Id;
            var declined = Members.GetMemberObject(AddMember("Per Ventende", "Deaktiveret")).Id;
            var member = AddMember("Mads Medlem");

            Assert.Contains(accepted, Members.GetNonActivatedMembers().Select(m => m.Id));
            // An ordinary member's accept and decline are refused with messages, and both rows
            // stay as they were.
            Assert.Equal("du må ikke godkende bruger", Members.AcceptUser(accepted, member));
            Assert.Equal("Du må ikke afvise bruger", Members.DeclineUser(declined, member));
            Assert.Equal("Deaktiveret", Members.GetMemberObject(accepted).MemberType);
            Assert.NotNull(Members.GetMemberObject(declined));

            Assert.Equal("Godkendt", Members.AcceptUser(accepted, BoardMember));
            Assert.Equal("Afvist", Members.DeclineUser(declined, BoardMember));
            Assert.Equal("Medlem", Members.GetMemberObject(accepted).MemberType);
            Assert.Equal(BoardMember, Members.GetMemberObject(accepted).ApprovedBy);
            // Accepting makes the member Medlem with the board member as approver; declining
            // deletes the row, so the lookup gives null.
            Assert.Null(Members.GetMemberObject(declined));
        }

        [Fact]
        public void AnInvoiceIsMadePaidAndDeleted()
        {
            var memberId = Members.GetMemberObject(AddMember("Ida Faktura")).Id;
            var subscription = Scalar("SELECT Id FROM Subscibtion WHERE MemberId = @p0", memberId).ToString();
            var date = (DateTime) Scalar("SELECT Date FROM Subscibtion WHERE Id = @p0", int.Parse(subscription));

            // CreateInvoice returns the new invoice's id as text; the Medlem price is 300.0.
            var invoice = Members.CreateInvoice(memberId.ToString(), Members.GetPrice("Medlem"));
            Assert.Equal("N", Scalar("SELECT Paid FROM Invoice WHERE Id = @p0 AND SubscibtionId = @p1",
                int.Parse(invoice), int.Parse(subscription)).ToString());
            Assert.Equal(300.0, Scalar("SELECT Price FROM Invoice WHERE Id = @p0", int.Parse(invoice)));
            // GetUnPaidInvoices returns one invoice id as text, and that invoice must be unpaid.
            Assert.Equal("N", Scalar("SELECT Paid FROM Invoice WHERE Id = @p0", int.Parse(DAO.Instance.GetUnPaidInvoices())).ToString());
            Assert.Equal(memberId.ToString(), Members.GetMemberIdBySubNr(subscription));

            Assert.True(Members.PayInvoice(invoice, subscription));
            Assert.Equal("Y", Scalar("SELECT Paid FROM Invoice WHERE Id = @p0", int.Parse(invoice)).ToString());
            // Paying marks the invoice Y and moves the subscription date one year past its
            // previous value.
            Assert.Equal(date.AddYears(1).Date,
                ((DateTime) Scalar("SELECT Date FROM Subscibtion WHERE Id = @p0", int.Parse(subscription))).Date);

            Assert.Equal("accepted", Members.DeleteInvoice(invoice));
            // A second delete of the same id finds nothing.
            Assert.Equal("invoice not found", Members.DeleteInvoice(invoice));
        }

        [Fact]
        public void EditInvoiceInfoStoresThePaymentDetails()
        {
            // Invoice details are shared by every test, so the old values are put back in finally,
            // even when an assertion fails.
            var before = Members.GetInvoiceInfo();
            try
            {
                Assert.True(Members.EditInvoiceInfo("Nybank", "4321", "99887766", "87654321", "Havnevej 3", "5000",
                    "Odense C", "Tak for betalingen"));
                var info = Members.GetInvoiceInfo();
                Assert.Equal(new[] {"Nybank", "4321", "99887766", "87654321", "Havnevej 3", "5000", "Odense C", "Tak for betalingen"},
                    new[] {"BankName", "RegNr", "KontoNr", "Phone", "Address", "ZipCode", "City", "Message"}.Select(k => info[k]));
            }
            finally
            {
                Members.EditInvoiceInfo(before["BankName"], before["RegNr"], before["KontoNr"], before["Phone"],
                    before["Address"], before["ZipCode"], before["City"], before["Message"]);
            }
        }

        [Fact]
        public void DeleteAllVerificationCodesEmptiesTheTable()
        {
            // Scalar runs the insert outside the controller; any result is ignored.
            Scalar("INSERT INTO VerificationCode VALUES (@p0, 'abc123')", NewEmail());

            Members.DeleteAllVerificationCodes();

            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM VerificationCode"));
        }

        [Fact]
        public void ADatabaseErrorIsLoggedAndReturned()
        {
            var email = AddMember("Fie Fejl");
            var id = Members.GetMemberObject(email).Id.ToString();

            // Appending x to the id makes the update fail in the database rather than in
            // validation.
            var result = Members.EditProfile(id + "x", "Fie Fejl", email, "1990-05-01", "1", "Vej", "By", "8000", "Medlem", "");

            Assert.NotEqual("accepted", result);
            // The returned error text must also appear in the log that ExceptionUtility writes
            // under the test process's base directory.
            Assert.Contains(result, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "ErrorLog.txt")));
        }
    }
}
