namespace Membersystem
{
    public partial class CreateInvoice
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox Email;

        protected global::System.Web.UI.WebControls.TextBox Price;

        protected global::System.Web.UI.WebControls.Button Submit;

        protected global::System.Web.UI.WebControls.Button Cancel;

        protected global::System.Web.UI.WebControls.Label errorlabel;
    }
}
