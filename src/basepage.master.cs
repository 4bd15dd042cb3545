/*
 * On the first request, this master page checks the signed-in user's rights for the form named in
 * the query string. It then fills hidden fields that describe that form for the client. Page_Load
 * gets the rights through User.getUserFormRight and stores their names in HidFieldRight. Using
 * "from" and "usetype", it either calls getFormInfo or writes a script that shows an alert and
 * closes the top window. getFormInfo runs one batch of four queries, copies the results into
 * hidden fields and the title, then stores the main table header from tableExplain.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Configuration;
using sysBaseDAL;
using sysBaseDAL.common;

public class Base_BasePage : System.Web.UI.MasterPage
{
    protected ContentPlaceHolder head;
    protected Label lblTitle;
    protected HiddenField TableName;
    protected HiddenField SerialTableName;
    protected HiddenField FieldKey;
    protected HiddenField FieldKeyValue;
    protected HiddenField UserID;
    protected HiddenField UserName;
    protected HiddenField DeptID;
    protected HiddenField HidNoForm;
    protected HiddenField HidFieldRight;
    protected HiddenField HidSysParam;
    protected HiddenField HidBscDataBillDCount;
    protected HiddenField HidTableMainExplainStr;
    protected HiddenField HidMainLookupDefined;
    protected ContentPlaceHolder ContentPlaceHolder1;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Postbacks skip all of this, so rights and form data are only loaded on the first
        // request.
        if (!IsPostBack)
        {
            // A non-empty HidNoForm, which can be set through NoForm, bypasses the rights check
            // and loads form info with id "-1".
            if (HidNoForm.Value == "")
            {
                // Without iformid there is nothing to check rights against, so the alert script is
                // written and no field is filled.
                if (Request["iformid"] == null)
                {
                    Response.Write("<script language='javascript'>alert('对不起，您没有权限访问此页面！');top.close();</script>");
                    return;
                }

                string iformid = Request["iformid"].ToString();

                string userid = System.Web.HttpContext.Current.User.Identity.Name;

                User userinfo = new User(ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString);
                DataTable dtFormRight = userinfo.getUserFormRight(iformid, userid);

                // Rows fview and fadd give "fview,fadd," here, which the trim below turns into
                // "fview,fadd".
                for (int i = 0; i < dtFormRight.Rows.Count; i++)
                {
                    HidFieldRight.Value = HidFieldRight.Value + dtFormRight.Rows[i]["sRightName"].ToString() + ",";
                }

                // The guard is needed because, with no rights, Substring would get length -1 and
                // throw.
                if (HidFieldRight.Value != "")
                {
                    HidFieldRight.Value = HidFieldRight.Value.Substring(0, HidFieldRight.Value.Length - 1);
                }

                // An empty "from" checks rights by usetype, "proc" loads the form without that
                // check, and any other value is denied.
                string fromstr = Request["from"] == null ? "" : Request["from"].ToString();
                if (fromstr == "")
                {
                    if (dtFormRight.Rows.Count > 0)
                    {
                        // A missing usetype counts as view. Each mode needs its own right name:
                        // view needs fview, add needs fadd, modify needs fmodify.
                        if (Request["usetype"] == null || Request["usetype"].ToString() == "view")
                        {
                            DataRow[] viewrow = dtFormRight.Select("sRightName='fview'");
                            if (viewrow.Length == 0)
                            {
                                Response.Write("<script language='javascript'>alert('对不起，您没有权限访问此页面！');top.close()</script>");
                                return;
                            }
                            else
                            {
                                this.getFormInfo(iformid);
                                return;
                            }
                        }
                        else if (Request["usetype"].ToString() == "add")
                        {
                            DataRow[] addrow = dtFormRight.Select("sRightName='fadd'");
                            if (addrow.Length == 0)
                            {
                                Response.Write("<script language='javascript'>alert('对不起，您没有权限访问此页面！');top.close()</script>");
                                return;
                            }
                            else
                            {
                                this.getFormInfo(iformid);
                                return;
                            }
                        }
                        else if (Request["usetype"].ToString() == "modify")
                        {
                            DataRow[] modifyrow = dtFormRight.Select("sRightName='fmodify'");
                            if (modifyrow.Length == 0)
                            {
                                Response.Write("<script language='javascript'>alert('对不起，您没有权限访问此页面！');top.close()</script>");
                                return;
                            }
                            else
                            {
                                this.getFormInfo(iformid);
                                return;
                            }
                        }

                        // Any other usetype value reaches this point and is denied.
                        Response.Write("<script language='javascript'>alert('对不起，您没有权限访问此页面！');top.close()</script>");
                        return;
                    }
                    else
                    {
                        Response.Write("<script language='javascript'>alert('对不起，您没有权限访问此页面！');top.close()</script>");
                        return;
                    }    
                }
                else if (fromstr == "proc")
                {
                    this.getFormInfo(iformid);
                    return;
                }
                else
                {
                    Response.Write("<script language='javascript'>alert('对不起，您没有权限访问此页面！');top.close()</script>");
                    return;
                }
            }
            else
            {
                this.getFormInfo("-1");
            }
        }
    }

    /// <summary>
    /// Builds one SQL batch from the form id and the current user name, then spreads its four
    /// result tables over hidden fields, the label and the page title.
    /// </summary>
    public void getFormInfo(string iformid)
    {
        string connectionstr = ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString;

        // Single quotes are doubled so each value fits inside a single-quoted SQL literal, so a'b
        // becomes a''b.
        string safeFormId = (iformid ?? "").Replace("'", "''");
        string safeUserId = (System.Web.HttpContext.Current.User.Identity.Name ?? "").Replace("'", "''");

        //获取主表,从表,表头
        StringBuilder sqlstr = new StringBuilder();

        // The four selects run as one batch, and the DataSet tables are read by position 0 to 3 in
        // this order, so reordering them changes which table each index points to.
        sqlstr.Append("select sSerialTableName,sTableName,sDetailTableName,sFieldKey,sDeitailFieldKey,"
                     + "sPerAdd,sPerEdit,sBillType,sLinkField "
                     + "from bscDataBill where iFormID='" + safeFormId + "' ");

        //获取用户信息
        sqlstr.Append("select sName,sClassID from bscdataperson where scode='" + safeUserId + "' ");

        //明细数量
        sqlstr.Append("select count(*) as c from bscDataBillD where iformid='" + safeFormId + "' ");

        //系统参数
        sqlstr.Append("select top 1 * from SysParam ");

        sqlHelper sqlhelper = new sqlHelper(connectionstr);
        DataSet dtset = sqlhelper.getTablesData(sqlstr.ToString());

        //dtformInfo
        DataTable dtformInfo = dtset.Tables[0];
        
        // If no bscDataBill row matches, the table names, key, title and label keep their previous
        // values.
        if (dtformInfo.Rows.Count > 0)
        {
            TableName.Value = dtformInfo.Rows[0]["sTableName"].ToString();
            this.SerialTableName.Value = dtformInfo.Rows[0]["sSerialTableName"].ToString();
            this.FieldKey.Value = dtformInfo.Rows[0]["sFieldKey"].ToString().ToUpper();

            // A missing or "view" usetype gets the first label, "add" the second, and any other
            // value the third. For example, bill type X with add gives the title
            // X-plus-the-second-label.
            string usetype = this.Request["usetype"] == null || this.Request["usetype"].ToString() == "view" ? "浏览" : this.Request["usetype"].ToString() == "add" ? "增加" : "修改";
            Page.Title = dtformInfo.Rows[0]["sBillType"].ToString() + "-" + usetype;

            lblTitle.Text = dtformInfo.Rows[0]["sBillType"].ToString();
        }

        //userInfo
        UserID.Value = System.Web.HttpContext.Current.User.Identity.Name;

        DataTable dtuserInfo = dtset.Tables[1];

        if (dtuserInfo.Rows.Count > 0)
        {
            UserName.Value = dtuserInfo.Rows[0]["sName"].ToString();
            DeptID.Value = dtuserInfo.Rows[0]["sClassID"].ToString();
        }

        //从表数量
        DataTable dtbdet = dtset.Tables[2];
        if (dtbdet.Rows.Count > 0)
        {
            // count(*) yields one row, holding the number of bscDataBillD rows for this form as
            // text, for example "3".
            HidBscDataBillDCount.Value = dtbdet.Rows[0][0].ToString();
        }

        //系统参数
        DataTable dtsysparam = dtset.Tables[3];
        if (dtsysparam.Rows.Count > 0)
        {
            // Because of top 1, the JSON holds at most one row, serialized as an array of
            // column-name/value objects.
            HidSysParam.Value = Newtonsoft.Json.JsonConvert.SerializeObject(dtsysparam);
        }

        //主表表头，查找关联表
        sysBaseExplain.tableExplain explain = new sysBaseExplain.tableExplain(connectionstr);

        // This defaults to "view" when usetype is absent, matching how Page_Load treats a missing
        // usetype.
        string explainUseType = this.Request["usetype"] == null ? "view" : this.Request["usetype"].ToString();
        sysBaseRequestResult.requestResult result = explain.doMainExplain(iformid, "", explainUseType);

        // On failure both explain fields keep their previous values. On success, result.result
        // holds the header text and result.message holds the lookup definitions.
        if (result.success)
        {
            HidTableMainExplainStr.Value = result.result;
            HidMainLookupDefined.Value = result.message;
        }
    }

    /// <summary>
    /// This gives content pages the hidden field itself, so they can read or set the value that
    /// Page_Load checks.
    /// </summary>
    public HiddenField NoForm
    {
        get { return HidNoForm; }
    }
}
