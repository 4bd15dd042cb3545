<%@ Page Language="C#" MasterPageFile="~/basepage.master" %>
<%@ MasterType VirtualPath="~/basepage.master" %>
<script runat="server">void Page_Load(object s, EventArgs e) { Master.NoForm.Value = "1"; }</script>
