/*
 * Board-only page that creates a membership invoice for a member found by email, renders it as a
 * PDF with iTextSharp and emails it as an attachment. Submit finds the member and uses the price
 * for the member's type when the price box is empty. It then records the invoice through the
 * controller to get its number, builds the PDF on disk under PDF/ and hands the path to
 * SendInvoice. SendInvoice deletes the file in a finally block, so the PDF exists only while it is
 * being sent. Club address and bank details come from the controller's invoice-info dictionary.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using Membersystem.Controller;
using Document = iTextSharp.text.Document;


namespace Membersystem
{
    public partial class CreateInvoice : System.Web.UI.Page
    {
        /// <summary>
        /// Static, so one controller is shared by every request to this page.
        /// </summary>
        private static readonly MemberController _memberController = new MemberController();

        /// <summary>
        /// Runs before event handling, so sessions that are not board members, including those with
        /// no MemberType at all, are redirected before Submit can run.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            var loggedInType = (string) Session["MemberType"];
            if (loggedInType != "Bestyrelse")
            {
                Response.Redirect("Default.aspx");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void Submit_OnClick(object sender, EventArgs e)
        {
            //Get input from textboxes
            var email = Email.Text;
            // Null means no member has this email; in that case nothing is written and no invoice
            // is created.
            var member = _memberController.GetMemberObject(email);
            if (member == null)
            {
                errorlabel.Text = "Bruger er ikke fundet i databasen";
                errorlabel.Visible = true;
                return;
            }

            // Only an empty box triggers the lookup. Any typed text is used unchanged as the price
            // on both the invoice record and the PDF.
            var price = Price.Text;
            if (price == "")
            {
                price = _memberController.GetPrice(member.MemberType);
            }

            //create invoice in db
            var invNr = _memberController.CreateInvoice(member.Id.ToString(), price);

            //Create invoice as PDF
            CreateInvoicePDF(email, price, invNr);
        }

        protected void Cancel_OnClick(object sender, EventArgs e)
        {
            Response.Redirect("Default.aspx");
        }

        /// <summary>
        /// Fetches the member again by email rather than receiving it, then writes the PDF and
        /// sends it. Every invoiceInfo key read below must be present, or the dictionary indexer
        /// throws.
        /// </summary>
        public void CreateInvoicePDF(string mail, string price, string invoiceId)
        {
            var member = _memberController.GetMemberObject(mail);
            var invoiceInfo = _memberController.GetInvoiceInfo();
            try
            {
                //Create path
                var path = Server.MapPath("PDF/"+"Faktura for " + ToFileName(member.Name) + ".pdf");
                // The file name is the member's name with invalid characters replaced; for
                // example, "A/B" gives "Faktura for A_B.pdf". FileMode.Create overwrites an
                // existing file for a member with the same name. The using blocks dispose in
                // reverse order, so writer and document close before the stream.
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var document = new Document())
                using (var writer = PdfWriter.GetInstance(document, fs))
                {
                    // HtmlWorker writes parsed HTML straight into the same document, so its tables
                    // land between the paragraphs added before and after the Parse calls.
                    var htmlparser = new HtmlWorker(document);
                    document.Open();
                    htmlparser.StartDocument();
                    var para5 = new Paragraph("K19s Venner") {Font = {Size = 25}};
                    var para6 = new Paragraph("Medlems nr: " + member.Id);
                    var para7 = new Paragraph(member.Name);
                    var para8 = new Paragraph(member.Address);
                    var para9 = new Paragraph(member.ZipCode + " " + member.City);
                    var para10 = new Paragraph(member.Email);

                    var img = Image.GetInstance(Server.MapPath("images/logo.png"));
                    // The position is absolute, in points from the page's bottom-left corner, so
                    // the logo does not flow with the paragraphs.
                    img.SetAbsolutePosition(450, 720);

                    var info1 = new Paragraph("K19s Venner");
                    // TrimEnd strips trailing spaces from the stored values before printing.
                    var info2 = new Paragraph("Addresse: " + invoiceInfo["Address"].TrimEnd());
                    var info3 = new Paragraph("By: " + invoiceInfo["ZipCode"] + " " + invoiceInfo["City"].TrimEnd());
                    var info4 = new Paragraph("Telefon: +45 " + invoiceInfo["Phone"].TrimEnd());
                    info1.Alignment = Element.ALIGN_RIGHT;
                    info2.Alignment = Element.ALIGN_RIGHT;
                    info3.Alignment = Element.ALIGN_RIGHT;
                    info4.Alignment = Element.ALIGN_RIGHT;

                    // A full-width line drawn in white, so it acts as vertical spacing rather than
                    // a visible rule.
                    var separator = new Paragraph(new Chunk(new LineSeparator(0, 100, BaseColor.White, Element.ALIGN_LEFT, 1f)));

                    var para1 = new Paragraph("Faktura nummer: " + invoiceId);
                    var para2 = new Paragraph("Dato: " + DateTime.Today.ToShortDateString());
                    var para3 = new Paragraph("Bank: " + invoiceInfo["BankName"].TrimEnd());
                    var para4 = new Paragraph("Reg. nr: " + invoiceInfo["RegNr"].TrimEnd());
                    var para12 = new Paragraph("Konto nr: " + invoiceInfo["KontoNr"].TrimEnd());
                    para2.Alignment = Element.ALIGN_RIGHT;
                    para1.Alignment = Element.ALIGN_RIGHT;
                    para3.Alignment = Element.ALIGN_RIGHT;
                    para4.Alignment = Element.ALIGN_RIGHT;
                    para12.Alignment = Element.ALIGN_RIGHT;

                    var para11 = new Paragraph("Faktura");
                    para11.Font.Size = 25;

                    // There is a single line item, so the same price string fills both this row
                    // and the total in html2.
                    var html =
                        "<br/><table border='1'><tr><td width=\"80%\" style=\"text-align:center\"><b>Betegnelse</b></td><td width=\"20%\" style=\"text-align:center\"><b>Beløb</b></td></tr><tr><td width=\"80%\" style=\"padding-left:10px;padding-bottom:5px\">Medlemsskab</td><td width=\"20%\" style=\"text-align:right\">" +
                        price + "</td></tr></table><br/>";

                    TextReader htmlReader = new StringReader(html);

                    var html2 =
                        "<br/><table border='0'><tr><td width=\"80%\" style=\"text-align:right\"><b>Total DKK</b></td><td width=\"20%\" style=\"text-align:right\">" +
                        price + "</td></tr></table><br/>";

                    TextReader htmlReader2 = new StringReader(html2);

                    var info = new Paragraph(invoiceInfo["Message"].TrimEnd());

                    // The Add order is the page layout: header, logo, member block, right-aligned
                    // club block, spacer, invoice details, title, the two HTML tables and finally
                    // the message.
                    document.Add(para5);
                    document.Add(new Paragraph("\n"));
                    document.Add(img);
                    document.Add(para6);
                    document.Add(para7);
                    document.Add(para8);
                    document.Add(para9);
                    document.Add(para10);
                    document.Add(info1);
                    document.Add(info2);
                    document.Add(info3);
                    document.Add(info4);
                    document.Add(separator);
                    document.Add(para1);
                    document.Add(para2);
                    document.Add(para3);
                    document.Add(para4);
                    document.Add(para12);
                    document.Add(para11);
                    htmlparser.Parse(htmlReader);
                    htmlparser.Parse(htmlReader2);
                    document.Add(info);
                    htmlparser.Close();
                    document.Close();
                }
                // Called after the using blocks have closed, so the file is complete and no longer
                // held open when it is attached.
                SendInvoice(mail, path);
            }
            catch (DocumentException dex)
            {
                throw dex;
            }
            catch (IOException ioex)
            {
                throw ioex;
            }
        }

        /// <summary>
        /// On success it sends the PDF, clears the inputs and writes a confirmation; any failure is
        /// written to the response instead of thrown. The SmtpClient sets no host here, so its
        /// server settings come from configuration.
        /// </summary>
        private void SendInvoice(string email, string filePath)
        {
            try
            {
                using (var msg = new MailMessage("admin@friendsclub.example", email))
                using (var client = new SmtpClient
                {
                    DeliveryMethod = SmtpDeliveryMethod.Network
                })
                {
                    var file = new Attachment(filePath);
                    msg.Attachments.Add(file);
                    msg.Subject = "K19s Venner - Faktura";
                    msg.Body = "Kære medlem" + Environment.NewLine + Environment.NewLine +
                               "Din faktura er vedhæftet" + Environment.NewLine + Environment.NewLine +
                               "Med venlig hilsen" + Environment.NewLine +
                               "K19s Venner";
                    client.Send(msg);
                    file.Dispose();
                    Email.Text = "";
                    Price.Text = "";
                    Response.Write("Fakturaen blev sendt!");
                }
            }
            catch (Exception ex)
            {
                Response.Write(ex.Message);
            }
            finally
            {
                // Runs whether sending succeeded or not. By then the MailMessage has been
                // disposed, which also disposes its attachments, so the file is no longer held
                // open.
                DeleteFile(filePath);
            }
        }

        private void DeleteFile(string filePath)
        {
            System.IO.File.Delete(filePath);
        }

        /// <summary>
        /// Replaces each character listed by Path.GetInvalidFileNameChars with '_'; null becomes an
        /// empty name.
        /// </summary>
        private static string ToFileName(string name)
        {
            var chars = (name ?? "").ToCharArray();
            var invalid = Path.GetInvalidFileNameChars();
            for (var i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }
    }
}
