namespace Membersystem
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox Email;

        protected global::System.Web.UI.WebControls.Button SignIn;

        protected global::System.Web.UI.WebControls.Label SignedIn;
    }
}
