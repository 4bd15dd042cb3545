<%@ Page Language="C#" MasterPageFile="~/basepage.master" %>
