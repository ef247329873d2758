using System;
using Membersystem.Controller;

namespace Membersystem
{
    // Stand-in for the sign-in: it sets the session values that the pages read.
    public partial class _Default : System.Web.UI.Page
    {
        private static readonly MemberController _memberController = new MemberController();

        protected void SignIn_Click(object sender, EventArgs e)
        {
            Session["Email"] = Email.Text;
            Session["MemberType"] = _memberController.GetMemberType(Email.Text);
            SignedIn.Text = "Logget ind som " + Email.Text + " (" + Session["MemberType"] + ")";
        }
    }
}
