#!/usr/bin/env bash
# End-to-end tests: starts the site through start.sh with tests/data.sql, signs in with curl, checks the pages.
cd "$(dirname "$0")/.."
bash start.sh tests/data.sql > /dev/null || exit 1
trap 'kill $(cat run/pids)' EXIT
url=http://127.0.0.1:8088
for i in $(seq 60); do curl -sf -o /dev/null $url/login.aspx && break; sleep 1; done
for u in u01 u02; do curl -s -c run/$u -d "user=$u&password=p${u#u}" $url/login.aspx > /dev/null; done
pass=0 fail=0
# check <case> <cookie jar> <page> <text>...: the page holds every text
check() {
  page=$(curl -s -b run/$2 "$url/$3")
  for t in "${@:4}"; do
    [[ $page == *"$t"* ]] || { echo "FAIL $1: no $t"; ((fail++)); return; }
  done
  ((pass++))
}
filled='$TableName" value="SaleOrder"' empty='$TableName" />' refused="alert('"
check view u01 "form.aspx?iformid=1" "$filled" '$FieldKey" value="SORDERNO"' "销售订单-浏览" 'lblTitle">销售订单<' \
  '$UserName" value="张三"' '$DeptID" value="D01"' '$HidBscDataBillDCount" value="2"' '&quot;sValue&quot;:&quot;示例公司&quot;' \
  '$HidFieldRight" value="fview,fadd"' '&quot;sCaption&quot;:&quot;单号&quot;' \
  '$HidMainLookupDefined" value="[{&quot;sFieldName&quot;:&quot;sCustomer&quot;,&quot;sCaption&quot;:&quot;客户&quot;,&quot;sLookupTable&quot;:&quot;bscCustomer&quot;}]"'
check add u02 "form.aspx?iformid=1&usetype=add" "$filled" "销售订单-增加"
check modify u02 "form.aspx?iformid=1&usetype=modify" "$filled" "销售订单-修改"
check "modify without fmodify" u01 "form.aspx?iformid=1&usetype=modify" "$refused" "$empty"
check "view without fview" u02 "form.aspx?iformid=1" "$refused" "$empty"
check "no iformid" u01 form.aspx "$refused" "$empty"
check "no rights on the form" u01 "form.aspx?iformid=2" "$refused" "$empty"
check "unknown use type" u01 "form.aspx?iformid=1&usetype=x" "$refused" "$empty"
check "from other than proc" u01 "form.aspx?iformid=1&from=x" "$refused" "$empty"
check "from=proc" u02 "form.aspx?iformid=1&from=proc" "$filled" '$HidFieldRight" value="fmodify,fadd"'
check "no form" u02 noform.aspx "$empty" '$UserName" value="李四"' '$HidBscDataBillDCount" value="0"' "示例公司"
check anonymous none "form.aspx?iformid=1" "/login.aspx?ReturnUrl="
echo "$pass passed, $fail failed"
[ $fail = 0 ]
