create table bscDataBill (iFormID int, sSerialTableName nvarchar(50), sTableName nvarchar(50), sDetailTableName nvarchar(50), sFieldKey nvarchar(50), sDeitailFieldKey nvarchar(50), sPerAdd nvarchar(50), sPerEdit nvarchar(50), sBillType nvarchar(50), sLinkField nvarchar(50));
create table bscdataperson (scode nvarchar(50), sName nvarchar(50), sClassID nvarchar(50));
create table bscDataBillD (iFormID int, sTableName nvarchar(50));
create table SysParam (sName nvarchar(50), sValue nvarchar(200));
create table bscDataFormRight (iFormID int, scode nvarchar(50), sRightName nvarchar(50));
create table bscDataBillField (iFormID int, iSerial int, sFieldName nvarchar(50), sCaption nvarchar(50), sLookupTable nvarchar(50));
