/*
 * Drives the invoice page through a signed-in browser and checks the outcome in the database and
 * in the delivered mail. SendInvoice posts the form, expects the success text and takes the newest
 * invoice id, which is the one just made because the tests run one at a time. AssertStored then
 * checks that row. The three tests cover the PDF attachment's text, the default price for an empty
 * field, and refusal of members outside the board and of unknown emails.
 */
using System;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using Xunit;
using static Membersystem.Tests.Site;

namespace Membersystem.Tests
{
    public class CreateInvoiceTests
    {
        private static string SendInvoice(string email, string price)
        {
            var page = new Browser().SignIn(BoardMember).Get("CreateInvoice.aspx")
                .Post("Email", email, "Price", price, "Submit", "Send faktura").Page;
            Assert.StartsWith("Fakturaen blev sendt!", page);
            // MAX(Id) is the new invoice only while nothing else inserts invoices during the test.
            return Scalar("SELECT MAX(Id) FROM Invoice").ToString();
        }

        /// <summary>
        /// Checks that the invoice is unpaid and has the price, and that its subscription leads
        /// back to the member's id.
        /// </summary>
        private static void AssertStored(string invoice, string email, double price)
        {
            var member = Members.GetMemberObject(email);
            Assert.Equal("N", Scalar("SELECT Paid FROM Invoice WHERE Id = @p0", int.Parse(invoice)).ToString());
            // The expected double and the value read are compared as boxed objects, so this passes
            // only when the column comes back as a double equal to price.
            Assert.Equal(price, Scalar("SELECT Price FROM Invoice WHERE Id = @p0", int.Parse(invoice)));
            Assert.Equal(member.Id.ToString(), Members.GetMemberIdBySubNr(
                Scalar("SELECT SubscibtionId FROM Invoice WHERE Id = @p0", int.Parse(invoice)).ToString()));
        }

        [Fact]
        public void TheBoardMailsAnInvoiceAsAPdf()
        {
            var email = AddMember("Karl Kontingent");
            var member = Members.GetMemberObject(email);

            var invoice = SendInvoice(email, "123");

            AssertStored(invoice, email, 123);
            // Mail keys its parts by their headers, so Single picks the one attachment whose
            // headers name this PDF.
            var pdf = Mail(email, "K19s Venner - Faktura").Single(part => part.Key.Contains("Faktura for Karl Kontingent.pdf")).Value;
            var reader = new PdfReader(pdf);
            // Pages are numbered from 1, so the range covers every page and the lines may sit on
            // any of them.
            var text = string.Concat(Enumerable.Range(1, reader.NumberOfPages)
                .Select(page => PdfTextExtractor.GetTextFromPage(reader, page, new SimpleTextExtractionStrategy())));
            var info = Members.GetInvoiceInfo();
            foreach (var line in new[]
            {
                "Medlems nr: " + member.Id, "Karl Kontingent", "Vej 1", "8000 Aarhus C", email,
                "Addresse: " + info["Address"], "Telefon: +45 " + info["Phone"], "Bank: " + info["BankName"],
                "Reg. nr: " + info["RegNr"], "Konto nr: " + info["KontoNr"], "Faktura nummer: " + invoice,
                "Dato: " + DateTime.Today.ToShortDateString(), "123", info["Message"]
            })
            {
                Assert.Contains(line, text);
            }
            // The PDF directory must hold no .pdf files once the mail has gone.
            Assert.Empty(Directory.GetFiles(Path.Combine(Root, "src", "PDF"), "*.pdf"));
        }

        [Fact]
        public void AnEmptyPriceIsThePriceOfTheMembersType()
        {
            var email = AddMember("Bodil Bestyrelse", "Bestyrelse");

            // An empty price field leads to 150 being stored for a member of type Bestyrelse.
            AssertStored(SendInvoice(email, ""), email, 150);
        }

        [Fact]
        public void UnknownEmailsAndOthersThanTheBoardGetNoInvoice()
        {
            var email = AddMember("Mette Medlem");
            var invoices = Scalar("SELECT COUNT(*) FROM Invoice");
            var board = new Browser().SignIn(BoardMember).Get("CreateInvoice.aspx");
            // The member's browser takes the board's page, hidden fields included, so the post
            // below is the board's form sent under the member's own session.
            var member = new Browser().SignIn(email);
            member.Url = board.Url;
            member.Page = board.Page;

            // Url is the path after redirects, so this checks that the post ended on the start
            // page.
            Assert.Equal("/Default.aspx", member.Post("Email", email, "Price", "100", "Submit", "Send faktura").Url);
            board.Post("Email", NewEmail(), "Price", "100", "Submit", "Send faktura");

            Assert.Contains("<span id=\"errorlabel\">Bruger er ikke fundet i databasen</span>", board.Page);
            // Neither refused post may add an invoice row.
            Assert.Equal(invoices, Scalar("SELECT COUNT(*) FROM Invoice"));
        }
    }
}
