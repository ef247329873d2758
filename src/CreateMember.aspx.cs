/*
 * Board-only page for registering a new member. It gathers the form fields and passes them to
 * MemberController.AddMember, with the logged-in user's email as approver. On success it emails
 * the new member a welcome message made of the text extracted from a PDF in the site root plus an
 * inline logo. Changing the member type toggles the Position box and also refreshes the city from
 * a four-digit zip code, using the same lookup that client script can call as a page method.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Web.UI.HtmlControls;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using Membersystem.Controller;

namespace Membersystem
{
    public partial class CreateMember : System.Web.UI.Page
    {
        private static readonly MemberController _memberController = new MemberController();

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

        protected void Submit_Click(object sender, EventArgs e)
        {
            var name = Name.Text;
            var email = Email.Text;
            var birthday = Birthday.Text;
            var phone = Phone.Text;
            var zipCode = ZipCode.Text;
            var address = Address.Text;
            var city = City2.Text;
            var membertype = MemberType.SelectedItem.Text;
            // Position is read only for types other than "Medlem"; for plain members it stays
            // null.
            string position = null;
            // The logged-in user's email becomes the approver, and AddMember rejects it when it is
            // blank.
            var approvedBy = (string) Session["Email"];
            if (membertype != "Medlem")
            {
                position = Position.Text;
            }
            try
            {
                var stringResult = _memberController.AddMember(name, email, birthday, phone, address, city, zipCode,
                    membertype, approvedBy, position);
                // AddMember returns either one of two status words or validation text that already
                // contains <br /> breaks for the label.
                if (stringResult.Equals("approved"))
                {
                    SendEmail(email);
                    Response.Write("Success");
                }
                else if (stringResult.Equals("email already used"))
                {
                    errorlabel.Text = "E-mail er allerede brugt";
                    errorlabel.Visible = true;
                }
                else
                {
                    errorlabel.Text = stringResult;
                    errorlabel.Visible = true;
                }
            }
            catch (Exception ex)
            {
                Response.Write(ex.Message);
                ExceptionUtility.LogException(ex, Request.RawUrl);
            }
        }

        protected void Cancel_Click(object sender, EventArgs e)
        {
            Response.Redirect("Default.aspx");
        }

        /// <summary>
        /// Static page method that client script can call. It uses the static controller because no
        /// page instance exists. TrimEnd drops trailing padding from the stored city.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string ZipCode_OnTextChanged(string zipCode)
        {
            var city = _memberController.GetCity(zipCode);
            return city.TrimEnd();
        }

        protected void MemberType_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the only choice that leaves Position editable; switching to any other
            // choice also clears it.
            if (MemberType.SelectedIndex == 0)
            {
                Position.ReadOnly = false;
            }
            else
            {
                Position.ReadOnly = true;
                Position.Text = "";
            }

            if (ZipCode.Text.Length == 4)
            {
                var city = ZipCode_OnTextChanged(ZipCode.Text);
                // Compares against the lookup's "City not found" result. In that case only City
                // shows the message, and City2 keeps its previous value.
                if (city == "City not found")
                {
                    City.Text = "By ikke fundet";
                }
                else
                {
                    City.Text = city;
                    City2.Text = city;
                }
            }
        }

        private void SendEmail(string email)
        {
            var filePdf = Server.MapPath("Velkommen-som-medlem-af-K19s-Venner-1.pdf");
            var logoPath = Server.MapPath("images/logo.png");

            try
            {
                var sb = new StringBuilder();
                // A missing PDF is not an error; the body then holds only the logo. Pages are
                // numbered from 1, and their text is joined without separators.
                if (File.Exists(filePdf))
                {
                    var pdfReader = new PdfReader(filePdf);
                    for (var page = 1; page <= pdfReader.NumberOfPages; page++)
                    {
                        ITextExtractionStrategy strategy = new SimpleTextExtractionStrategy();
                        var currentText = PdfTextExtractor.GetTextFromPage(pdfReader, page, strategy);
                            sb.Append(currentText);
                        }
                        pdfReader.Close();
                    }


                    var attachment = new Attachment(logoPath);
                    // This ContentId matches the cid: reference in the HTML body, so the logo is
                    // shown inline.
                    attachment.ContentId = "Logo.png";

                using (var msg = new MailMessage("admin@friendsclub.example", email))
                using (var client = new SmtpClient
                    {
                        DeliveryMethod = SmtpDeliveryMethod.Network
                    })
                {
                    msg.Subject = "K19s Venner - Velkommen";
                    msg.IsBodyHtml = true;
                    msg.Body = $"<img src=\"cid:Logo.png\" /><br />{sb}";
                    msg.Attachments.Add(attachment);
                    client.Send(msg);
                    Response.Write("Info er sendt til brugeren");
                    attachment.Dispose();
                }
            }
        catch (Exception ex)
            {
                Response.Write(ex.Message);
            }
        }
    }
}
