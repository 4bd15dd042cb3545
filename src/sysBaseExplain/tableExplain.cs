/*
 * Reads a form's field list (name, caption and lookup table) in iSerial order and returns it as
 * JSON inside a requestResult. result holds every field, and message holds only the fields that
 * name a lookup table. Any exception is caught instead, with its text put in message and success
 * left false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using sysBaseDAL.common;
using sysBaseRequestResult;

namespace sysBaseExplain
{
    public class tableExplain
    {
        private string connectionstr;

        public tableExplain(string connectionstr)
        {
            this.connectionstr = connectionstr;
        }

        //主表字段，message 为查找关联表的字段
        public requestResult doMainExplain(string iformid, string condition, string usetype)
        {
            requestResult result = new requestResult();
            try
            {
                DataTable dtfield = new sqlHelper(connectionstr).getTablesData(
                    "select sFieldName,sCaption,sLookupTable from bscDataBillField where iFormID=@iformid order by iSerial",
                    new SqlParameter("@iformid", iformid)).Tables[0];
                result.result = JsonConvert.SerializeObject(dtfield);
                // The DataView filter keeps rows whose sLookupTable differs from the empty string,
                // so message lists only the fields that point at another table.
                result.message = JsonConvert.SerializeObject(new DataView(dtfield, "sLookupTable<>''", "", DataViewRowState.CurrentRows).ToTable());
                result.success = true;
            }
            catch (Exception ex)
            {
                // message is reused for the error text, so callers must check success before
                // treating message as lookup-field JSON.
                result.message = ex.Message;
            }
            return result;
        }
    }
}
