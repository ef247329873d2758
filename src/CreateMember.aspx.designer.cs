namespace Membersystem
{
    public partial class CreateMember
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.TextBox Name;

        protected global::System.Web.UI.WebControls.TextBox Email;

        protected global::System.Web.UI.WebControls.TextBox Birthday;

        protected global::System.Web.UI.WebControls.TextBox Phone;

        protected global::System.Web.UI.WebControls.TextBox Address;

        protected global::System.Web.UI.WebControls.TextBox ZipCode;

        protected global::System.Web.UI.WebControls.TextBox City2;

        protected global::System.Web.UI.WebControls.TextBox City;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Member;

        protected global::System.Web.UI.WebControls.Label MemberTypeText;

        protected global::System.Web.UI.WebControls.DropDownList MemberType;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl PositionLabel;

        protected global::System.Web.UI.WebControls.TextBox Position;

        protected global::System.Web.UI.WebControls.Button Submit;

        protected global::System.Web.UI.WebControls.Button Cancel;

        protected global::System.Web.UI.WebControls.Label errorlabel;
    }
}
